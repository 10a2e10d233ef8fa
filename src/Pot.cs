/*
 * Breakable pot with a random look, a base piece and random contents, which shatters and bounces
 * the character away when the player hits it.
 */
using UnityEngine;

public class Pot : Breakable
{

	public Sprite[] sprites;
	private int potType;
	// Use this for initialization
	void Start()
	{
		base.Start();
		// Type 0 to 2 picks both the sprite and which debris pool Break uses.
		potType = Random.Range(0, 3);
		GetComponent<SpriteRenderer>().sprite = sprites[potType];
		GameObject base_go = GameObject.Instantiate(GameController.instance.chest_base_pref);
		base_go.transform.parent = transform.parent;
		base_go.transform.position = transform.position + new Vector3(0, -1.85f, 3);
		if (randomContent)
		{
			// One roll in four puts a mine behind the pot, one in four gives it a gem, and the
			// rest leave it empty.
			int r = Random.Range(0, 4);
			if (r == 0)
			{
				GameObject mine = GameObject.Instantiate(GameController.instance.mine_pref);
				mine.transform.parent = transform.parent;
				mine.transform.position = transform.position + new Vector3(0, 0, 2);
			}
			else if (r == 1)
			{
				hasGem = true;
			}
		}
	}
	void FixedUpdate()
	{
		base.FixedUpdate();
	}
	void OnCollisionEnter2D(Collision2D coll)
	{
		if (coll.gameObject.tag == "Player" && breakTimer == 0)
		{
			breakTimer = 1;
			Vector2 disp = transform.position - GameController.instance.character.transform.position;
			disp.Normalize();
			// Rebound speed is 70% of the character's speed but at least 20: 10 becomes 20, and 40
			// becomes 28.
			float normalizeMag = GameController.instance.character.GetComponent<Rigidbody2D>().velocity.magnitude * 0.7f;
			if (normalizeMag < 20)
			{
				normalizeMag = 20f;
			}
			GameController.instance.character.GetComponent<Rigidbody2D>().velocity = -disp * normalizeMag;
                        if (potType == 0) {
				Break(normalizeMag, Particles.instance.potDebrisParticles);    
                        }
                        if (potType == 1) {
				Break(normalizeMag, Particles.instance.pot2DebrisParticles);    
                        }
                        if (potType == 2) {
				Break(normalizeMag, Particles.instance.pot3DebrisParticles);    
                        }
			if (hasGem)
			{
				CollectGem();
			}
			SoundManager.instance.playSound("break pot");
			GameController.instance.character.noSpeedCapTimer = 20;
			// Recording this pot and starting hitPotTimer lets a mine within one unit of it skip
			// killing the player.
			GameController.instance.lastHitPot = this;
			GameController.instance.hitPotTimer = 1;
			GameController.instance.totalBrokenPots++;
			// Checked for equality, so the report fires once, on the 25th break.
			if (GameController.instance.totalBrokenPots == 25) {
				Achievements.report(Achievements.ACHIEVEMENTS.DELINQUENT);
			}
		}
	}
}
