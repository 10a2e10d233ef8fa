/*
 * Breaks a pot or chest and hands out its gem. Break scatters pooled debris with random upward
 * velocities and hides the sprite, and FixedUpdate then disables the collider and later returns
 * the debris to the pool. CollectGem plays a one-time gem animation while crediting the gem. Start
 * must run before Break, since it sizes the debris array.
 */
using UnityEngine;


 

public class Breakable : MonoBehaviour

{

    public Sprite[] gemSprites;

 

    public bool randomContent;

    public bool hasGem;

 

    private GameObject[] debris;

    private GameObject gemAnim;

    public int breakTimer;

    public int gemTimer;

 

    public int TOTAL_PARTICLES;

 

    public enum TYPE { POT, CHEST};

    public TYPE type;

 

    // Use this for initialization

    public void Start()

    {

        // The public value is overwritten here: pots use 6 debris pieces, chests 3.
        if (type == TYPE.POT) TOTAL_PARTICLES = 6;

        if (type == TYPE.CHEST) TOTAL_PARTICLES = 3;

        debris = new GameObject[TOTAL_PARTICLES];

    }

 

    // Update is called once per frame

    public void FixedUpdate()

    {

        // Once breakTimer is above zero it counts one per step; the collider goes off at 3 and the
        // debris returns at 100.
        if (breakTimer > 0)

        {

            breakTimer++;

            if (breakTimer == 3)

            {

                if (type == TYPE.POT) GetComponent<CircleCollider2D>().enabled = false;

                if (type == TYPE.CHEST) GetComponent<BoxCollider2D>().enabled = false;

            }

            if (breakTimer == 100)

            {

                for (int i = 0; i < TOTAL_PARTICLES; i++)

                {

                    if (debris[i] != null) Particles.instance.removeParticle(debris[i]);

                }

            }

        }

 

        if (gemAnim != null)

        {

            // gemTimer starts at 1, so sprites play from index 0, one per step; once past the
            // last, the object is destroyed and then compares equal to null, ending this block.
            gemAnim.GetComponent<SpriteRenderer>().sprite = gemSprites[(gemTimer-1)/1];

            gemTimer++;

            if (gemTimer == 20)

            {

                SoundManager.instance.playSound("gem", 0.8f);

            }

            if ((gemTimer-1)/1 >= gemSprites.Length)

            {

                Destroy(gemAnim);

            }

        }

    }

 

    public void Break(float force, GameObject[] pool)

    {

        for (int i = 0; i < TOTAL_PARTICLES; i++)

        {

            // Debris spawns within ±1.3 of the centre, with horizontal speed within ±force/2 and
            // upward speed from 10 to 10+0.8·force; e.g. force 10 gives ±5 and 10 to 18.
            debris[i] = Particles.instance.addParticle(pool, i, new Vector3(transform.position.x, transform.position.y, -4) + new Vector3(Random.Range(-1.3f, 1.3f), Random.Range(-1.3f, 1.3f), 0), null);

            if (debris[i] != null) debris[i].GetComponent<Rigidbody2D>().velocity = new Vector2(Random.Range(-force * 0.5f, force * 0.5f), Random.Range(10, 10 + force * 0.8f));

        }

        GetComponent<SpriteRenderer>().enabled = false;

        GameController.instance.screenShake(0.6f, 0.6f);

    }

 

    public void CollectGem()

    {

        // The gemTimer guard limits this to once per object; the equality checks report each
        // achievement when the run total reaches exactly 40 or 80.
        if (gemTimer == 0)

        {

            gemTimer = 1;

            gemAnim = new GameObject();

            gemAnim.transform.parent = transform.parent;

            gemAnim.AddComponent<SpriteRenderer>();

            gemAnim.transform.position = transform.position + new Vector3(0, 1, -3);

 

            GlobalSettings.getSharedInstance().addOrSpendGems(1);

            GameController.instance.gemText.setStringValue(GlobalSettings.instance.totalGems.ToString());

            GameController.instance.gemCounterFlashTimer = 1;

 

            GameController.instance.totalGemCollectedInRun++;

            if (GameController.instance.totalGemCollectedInRun == 40) Achievements.report(Achievements.ACHIEVEMENTS.GEM_HAPPY);

            if (GameController.instance.totalGemCollectedInRun == 80) Achievements.report(Achievements.ACHIEVEMENTS.GEM_MAD);

        }

    }

}
