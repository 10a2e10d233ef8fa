/*
 * Spike is a hazard attached to a level chunk: create instantiates the prefab, stores the chunk
 * and shape, and parents it to the chunk at a local position with a z rotation given in degrees,
 * and a collision with any object tagged Player kills the character.
 */
using UnityEngine;

public class Spike : AttachedItem {

    public static Spike create(float x,float y,float rotation, Chunk chunk,Shape shape,GameObject pref)
    {

        GameObject go = (GameObject)Instantiate(pref);
        go.GetComponent<Spike>().chunk = chunk;
        go.GetComponent<Spike>().shape = shape;

        go.transform.parent = chunk.gameObject.transform;
        go.transform.localPosition = new Vector3(x, y,0);

        go.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, rotation));
        return go.GetComponent<Spike>();
    }

    public override void Start()
    {
        base.Start();


    }

    void FixedUpdate()
    {
        base.FixedUpdate();
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        if(coll.gameObject.tag == "Player")
        {
            GameController.instance.character.die();
        }
    }
}
