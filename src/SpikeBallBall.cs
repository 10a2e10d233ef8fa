/*
 * Drives a ball hanging from a rope inside a chunk. Start initializes the rope and puts a push
 * collider, marked as a ball source, on each of the chunk's shapes. FixedUpdate freezes the body
 * unless its chunk is the current one. Touching the player kills the character, and hitting a push
 * collider either launches the ball or shakes the screen and plays a crash sound, depending on the
 * current chunk's first shape's inflate timer.
 */
using UnityEngine;

public class SpikeBallBall : MonoBehaviour {

    public Chunk chunk;
    public LinkedChain rope;

    Rigidbody2D body;

    // Use this for initialization
    void Start () {
        rope.init(chunk, rope.transform.localPosition, null);

        for (int i = 0; i < chunk.shapes.Count;i++)
        {
            GameObject newPushColl = (GameObject)GameObject.Instantiate(GameController.instance.pushCollider_pref);
            PushCollider push = newPushColl.GetComponent<PushCollider>();

            push.transform.parent = chunk.shapes[i].transform;
            push.transform.localPosition = new Vector3(0, 0,-2);

            push.init(chunk.shapes[i], PushCollider.SOURCE.BALL,gameObject);
        }

        body = GetComponent<Rigidbody2D>();
    }

    void FixedUpdate()
    {
        // Kinematic bodies ignore forces, so the ball stays still while another chunk is active.
        body.isKinematic = chunk != GameController.instance.chunks[GameController.instance.currentChunk];
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        if (coll.gameObject.tag == "Player")
        {
            GameController.instance.character.die();
        }

        if (coll.gameObject.tag == "push collider")
        {
            // Contact counts as a push only while that inflate timer is between 1 and 6.
            if(GameController.instance.chunks[GameController.instance.currentChunk].shapes[0].inflateTimer > 0 && GameController.instance.chunks[GameController.instance.currentChunk].shapes[0].inflateTimer <= 6)
            {
                jump(coll);
            }
            else
            {
                // Impact strength scales with speed: at 25 units per second, v is 0.5, which gives
                // a shake of 0.5 and a sound volume of about 0.42.
                float v = GetComponent<Rigidbody2D>().velocity.magnitude / 50;
                GameController.instance.screenShake(v,v);
                SoundManager.instance.playSound("crusher", v/1.2f);
            } 
        }   
    }

    void jump(Collision2D coll)
    {
        PushCollider push = coll.gameObject.GetComponent<PushCollider>();
        // Converts the collider's z rotation to radians; (-sin, cos) is the up vector rotated by
        // that angle, so the ball is launched along the collider's facing at speed 30.
        float angle = push.transform.localRotation.eulerAngles.z * Mathf.PI / 180;
        Vector2 newVel = new Vector2(-Mathf.Sin(angle), Mathf.Cos(angle));
        GetComponent<Rigidbody2D>().velocity = newVel * 30;
    }
}
