/*
 * Moves a spike back and forth between two shapes. It sits attached to one shape, and when that
 * shape's inflate counter dips into its low window it slides horizontally to a paired end on
 * another shape at about the same height. There it re-attaches and flips side, so each trigger
 * sends it back the other way. Start pairs the spike with that end and spawns a torque and a shaft
 * midway between the two stops. FixedUpdate then advances two step counters, bounceTimer for the
 * slide and flashTimer for the landing flash, and rescales the shaft every step so it reaches from
 * the midpoint to the spike.
 */
using UnityEngine;


 

public class BouncingSpike : AttachedItem

{

    public Sprite[] topSprites;

    public Sprite[] flashSprites;

    public Transform detectLeft;

    public Transform detectRight;

    public LayerMask wallDetectMask;

    public bool leftSide = true;

    private GameObject torque;

    private GameObject shaft;

    private SpriteRenderer sr;

 

    private int bounceTimer = 0; // 0 - not in jump state, 1-6 in jump state

    private int flashTimer = 0;

    /// <summary>
    /// Horizontal speed per bounce step in tenths of a unit, indexed by bounceTimer-1 and held at
    /// the last entry after step six; e.g. step 5 moves 2.0 units and every step from 6 on moves
    /// 2.2.
    /// </summary>
    private float[] speedOnFrame = { 2, 4, 6, 8, 20, 22 };

 

    private Shape rightShape;

    /// <summary>
    /// Stops are world x values: the side the spike starts on keeps its own x, while the far stop
    /// is the paired end's x pulled one unit back toward the spike.
    /// </summary>
    private float rightPos;

    private Shape leftShape;

    private float leftPos;

 

 

    /// <summary>
    /// Chunk and shape are set straight after instantiation because Start reads both to find the
    /// paired end; position and rotation are local to the chunk.
    /// </summary>
    public static BouncingSpike create(float x, float y, float rotation, Chunk chunk, Shape shape, GameObject pref)

    {

        GameObject obj = GameObject.Instantiate(pref) as GameObject;

        obj.GetComponent<BouncingSpike>().chunk = chunk;

        obj.GetComponent<BouncingSpike>().shape = shape;

        obj.transform.parent = chunk.gameObject.transform;

        obj.transform.localPosition = new Vector3(x, y, 0);

        obj.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, rotation));

 

        return obj.GetComponent<BouncingSpike>();

    }

 

    public override void Start()

    {

        base.Start();

        sr = GetComponent<SpriteRenderer>();

        //find the two ends of the shape

        int nearest = 0;

        float nearestDist = 0.5f;

        float nearestDistTotal = 10000;

        // A candidate end must belong to a different shape and lie within 0.5 vertically; among
        // those, the one nearest horizontally wins, and if none qualifies nearest stays 0 and
        // entry 0 is used.
        for (int i = 0; i < chunk.bouncingSpikesEnds.Count; i++)

        {

            if (chunk.bouncingSpikesEnds[i].shape != shape)

            {

                float dist = Mathf.Abs(transform.position.y - (chunk.bouncingSpikesEnds[i].pos.y + chunk.transform.position.y));

                if (dist < nearestDist)

                {

                    dist = Mathf.Abs(transform.position.x - (chunk.bouncingSpikesEnds[i].pos.x + chunk.transform.position.x));

                    if (dist < nearestDistTotal)

                    {

                        nearestDistTotal = dist;

                        nearest = i;

                    }

                }

            }

        }

        // if the other end lies to the right, this spike starts on the left side

 

        if (chunk.bouncingSpikesEnds[nearest].pos.x + chunk.transform.position.x > transform.position.x)

        {

            leftSide = true;

            leftShape = shape;

            leftPos = transform.position.x;

            rightShape = chunk.bouncingSpikesEnds[nearest].shape;

            // Example: spike at x 2 and paired end at x 15 give leftPos 2 and rightPos 14.
            rightPos = chunk.bouncingSpikesEnds[nearest].pos.x + chunk.transform.position.x - 1;

            // A left-side start mirrors the top (negative x scale); the right-side branch leaves
            // the scale unchanged.
            scaleTop();

        }

        else

        {

            leftSide = false;

            rightShape = shape;

            rightPos = transform.position.x;

            leftShape = chunk.bouncingSpikesEnds[nearest].shape;

            leftPos = chunk.bouncingSpikesEnds[nearest].pos.x + chunk.transform.position.x + 1;

        }

        sr.sprite = topSprites[0];

 

        torque = GameObject.Instantiate(GameController.instance.torque_pref) as GameObject;

        // Torque and shaft both sit at the midpoint of the stops, the torque 0.8 higher, on z
        // layers 10 and 9 behind the spike.
        torque.transform.position = new Vector3((leftPos+rightPos)/2, transform.position.y + 0.8f ,10);

        torque.transform.parent = chunk.transform;

 

        shaft = GameObject.Instantiate(GameController.instance.shaft_pref) as GameObject;

        shaft.transform.position = new Vector3((leftPos+rightPos)/2, transform.position.y, 9);

        shaft.transform.parent = chunk.transform;

 

        // Stretch is the spike's horizontal distance from the shaft over 6.5; e.g. stops at 0 and
        // 13 put the shaft at 6.5 and give stretch 1.
        float distance = Mathf.Abs(shaft.transform.position.x - transform.position.x);

        float stretch = distance / 6.5f;

        scaleShaft(stretch);

    }

    public override void FixedUpdate()

    {

        base.FixedUpdate();

        // A bounce starts only from idle, while the host shape's inflateTimer is above 0 and at
        // most 3.
        if(bounceTimer == 0 && shape.inflateTimer <= 3 && shape.inflateTimer > 0)

        {

            bounce();

        }

        if (flashTimer > 0)

        {

            if (flashTimer == 1)

            {

                collideEffect();

            }

            // flashTimer counts up from 1 after each landing: p runs 5 down to 0 over steps 1 to
            // 6, and later steps leave the sprite alone while the counter keeps rising until the
            // next landing resets it.
            int p = 5-(flashTimer-1);

            if (p >= 0)

            {

                sr.sprite = flashSprites[p];

            }

            flashTimer++;

        }

 

 

        if (bounceTimer > 0)

        {

 

            // Sounds play only when this spike's chunk is the one GameController marks as current.
            if (bounceTimer == 2 && chunk == GameController.instance.chunks[GameController.instance.currentChunk])

            {

                SoundManager.getInstance().playSound("swish", 0.5f);

            }

            //top spikes stop gliding and start bouncing right away

            if (bounceTimer <= 4)

            {

                // Steps 1 to 4 swap the top sprite, so topSprites needs at least five entries,
                // index 0 being the resting one.
                sr.sprite = topSprites[bounceTimer];

            }

            else

            {

                // From step 5 the top stretches instead: 1.33, 1.67, 2.0, then held at 2.3.
                float topStretch = 1f + (bounceTimer-4)/3f;

                if (topStretch > 2.3f) topStretch = 2.3f;

                scaleTop(topStretch);

            }

 

            // detach runs on every bouncing step, not only the first.
            detach();

 

            //moving bouncing spike on each frame most of the time

            //there is one frame where it doesnt move (to elongate the spring wave)

            //there are also few frames where it moves super fast to quickly catch with its base and not stay free too long

           

            float speedAtFrame = speedOnFrame[bounceTimer-1 <= 5 ? bounceTimer-1 : 5];

 

            if (leftSide)

            {

                //go right

                transform.position += new Vector3(speedAtFrame / 10f, 0, 0);

            }

            else

            {

                //go left

                transform.position += new Vector3(-speedAtFrame / 10f, 0, 0);

            }

           

            bounceTimer++;

            //re-attach when it reaches or passes the other end

   

 

            if (leftSide)

            {

                //go right

                if (transform.position.x >= rightPos)

                {

                    // Arrival at the far stop: re-attach to that shape, reset the step counter,
                    // swap leftSide so the next bounce heads back, restore the top, and start the
                    // flash.
                    attach(rightShape);

                    bounceTimer = 0;

                    leftSide = false;

                    scaleTop(1f);

                    sr.sprite = topSprites[0];

                    flashTimer = 1;

 

                    if (chunk == GameController.instance.chunks[GameController.instance.currentChunk])

                    {

                        SoundManager.getInstance().playSound("bouncing spike", 0.5f);

                    }

                }

            }

            else

            {

                //go left

                if (transform.position.x <= leftPos)

                {

                    // Mirror of the right-hand arrival, landing on the left stop.
                    attach(leftShape);

                    bounceTimer = 0;

                    leftSide = true;

                    scaleTop(1f);

                    sr.sprite = topSprites[0];

                    flashTimer = 1;

 

                    if (chunk == GameController.instance.chunks[GameController.instance.currentChunk])

                    {

                        SoundManager.getInstance().playSound("bouncing spike", 0.5f);

                    }

                }

            }

        }

 

        // Recomputed every step, idle or not, so the shaft keeps reaching the spike while it
        // slides.
        float distance = Mathf.Abs(shaft.transform.position.x - transform.position.x);

        float stretch = distance / 6.5f;

        scaleShaft(stretch);

    }

 

 

    /// <summary>
    /// x scale becomes the stretch, negated on the left, and y its inverse, so the area is kept;
    /// e.g. 2.0 gives x ±2 and y 0.5.
    /// </summary>
    private void scaleTop(float stretch = 1f)

    {

        Vector3 scale = transform.localScale;

        if (leftSide)

        {

            scale.x = -1 * stretch;

            scale.y = 1f / stretch;

        }

        else

        {

            scale.x = 1 * stretch;

            scale.y = 1f / stretch;

        }

        transform.localScale = scale;

    }

 

    /// <summary>
    /// The sign follows which side of the torque the spike is on: starting left, a spike left of
    /// the torque gives a negative x scale; starting right, a spike right of it gives a positive
    /// one.
    /// </summary>
    private void scaleShaft(float stretch = 1f)

    {

        Vector3 scale = shaft.transform.localScale;

        if (leftSide)

        {

            if (transform.position.x < torque.transform.position.x)

            {

                scale.x = -1 * stretch;

            }

            else

            {

                scale.x = 1 * stretch;

            }

        }

        else

        {

            if (transform.position.x > torque.transform.position.x)

            {

                scale.x = 1 * stretch;

            }

            else

            {

                scale.x = -1 * stretch;

            }

        }

        shaft.transform.localScale = scale;

    }

 

    /// <summary>
    /// Shakes the screen and spawns four dust particles, two drifting up and two down, centred 1.7
    /// units toward the spike's new side, with ±0.6 horizontal and ±2 vertical scatter.
    /// </summary>
    private void collideEffect()

    {

        if (chunk != GameController.instance.chunks[GameController.instance.currentChunk]) return;

        GameController.instance.screenShake(0.7f, 0.25f);

 

        float xOffset = 0;

        if (leftSide)

        {

            xOffset = -1.7f;

        }

        else

        {

            xOffset = 1.7f;

        }

 

        for (int i = 0; i < 2; i++)

        {

            GameController.PARTICLE particle1 = GameController.instance.generateDustParticle(transform.position + new Vector3(Random.Range(-0.6f + xOffset, 0.6f + xOffset), 0, 0) + new Vector3(0, 1, 0) * Random.Range(-2f, 2f), new Vector2(0, 0.2f));

        }

        for (int i = 0; i < 2; i++)

        {

            GameController.PARTICLE particle1 = GameController.instance.generateDustParticle(transform.position + new Vector3(Random.Range(-0.6f + xOffset, 0.6f + xOffset), 0, 0) + new Vector3(0, 1, 0) * Random.Range(-2f, 2f), new Vector2(0, -0.2f));

        }

    }

 

    /// <summary>
    /// A bounce already running keeps its step count.
    /// </summary>
    private void bounce()

    {

        if (bounceTimer == 0)

        {

            bounceTimer = 1;

        }

    }

 

    private void OnCollisionEnter2D(Collision2D coll)

    {

        if (coll.gameObject.tag == "Player")

        {

            GameController.instance.character.die();

        }

    }

 

 

    /// <summary>
    /// Runs after the base attach, so inside ends false and distanceToEdge 1.5 whatever the base
    /// call set.
    /// </summary>
    public override void attach(Shape shape)

    {

        base.attach(shape);

        inside = false;

        distanceToEdge = 1.5f;

    }

}
