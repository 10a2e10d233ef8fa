/*
 * Opens the chunk's gate when the player touches the button: the first contact starts a
 * pressed-sprite sequence, and its end opens the gate with a screen shake.
 */
using UnityEngine;


 

public class Button : AttachedItem

{

 

    public Sprite offSprite;

    public Sprite[] pressedSprites;

    private bool pressed;

    private int pressTimer = 0;

 

    // Use this for initialization

    public override void Start()

    {

        base.Start();

    }

 

    public static Button create(float x, float y, float rotation, bool flipped, Chunk chunk, Shape shape)

    {

        GameObject obj = GameObject.Instantiate(GameController.instance.gateButton_pref) as GameObject;

        Button button = obj.GetComponent<Button>();

        button.chunk = chunk;

        button.shape = shape;

        button.depth = -3;

 

        obj.transform.parent = chunk.gameObject.transform;

        obj.transform.localPosition = new Vector3(x, y, 0);

 

        obj.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, rotation));

 

        if (flipped)

        {

            Vector3 scale = obj.transform.localScale;

            // Flipped buttons are mirrored by negating the x scale.
            scale.x *= -1;

            obj.transform.localScale = scale;

        }

        return button;

    }

 

    // Update is called once per frame

    private void FixedUpdate()

    {

        base.FixedUpdate();

        if (!pressed && pressTimer > 0)

        {

            GetComponent<SpriteRenderer>().sprite = pressedSprites[pressTimer-1];

            pressTimer++;

 

            // pressTimer is 1-based and advanced after each sprite, so it equals Length+1 right
            // after the last; pressed then stops the sequence, so the gate opens once.
            if (pressTimer-1 == pressedSprites.Length)

            {

                pressed = true;

                openGate();

            }

        }

    }

 

    private void OnCollisionEnter2D(Collision2D coll)

    {

        if (coll.gameObject.tag == "Player" && pressTimer == 0)

        {

            pressTimer = 1;

            // Disabling the collider stops further contacts once the press has started.
            GetComponent<BoxCollider2D>().enabled = false;

        }

    }

 

    private void openGate()

    {

        if (chunk.gate != null)

        {

            chunk.gate.open();

            GameController.instance.screenShake(0.5f, 0.5f);

        }

    }

}
