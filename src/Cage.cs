/*
 * Keeps the player character locked inside a swinging cage and then breaks the cage open.
 * positionCage shifts the parent body sideways, sets its horizontal velocity and records the
 * direction. FixedUpdate plays a squeak when that direction reverses. While the cage is intact, it
 * animates the cage and pins the character and beard to it. When the first shape of the first
 * chunk reaches inflateTimer 11, it frees the character, hides the cage and spawns debris and
 * dust. breakTimer then schedules sounds at step 2, the level title at step 30 and debris removal
 * at step 120.
 */
using System.Collections.Generic;
using UnityEngine;
using GAF.Core;

public class Cage : MonoBehaviour
{
	public GameObject chain;

	public GameObject pin;

	public Sprite[] cageSprites;

	public Sprite[] chainSprites;

	private List<GameObject> cageParticles = new List<GameObject>();

	private float angle;

	private int breakTimer;

	private bool movingLeft;

	private int changeDirectionTimer;

	// Use this for initialization
	private void Start()
	{
		// Hides the character's sprite while caged; the break branch in FixedUpdate turns it back
		// on.
		GameController.instance.character.sprite_go.GetComponent<SpriteRenderer>().enabled = false;
		// Unparents the pin so it no longer follows the cage's movement.
		pin.transform.parent = null;
	}

	public void positionCage(float pos, float vel)
	{
		Rigidbody2D body = GetComponentInParent<Rigidbody2D>();
		float offset = pos;
		// For example, pos 1 gives 1 * 0.8425 + 0.1975 = 1.04, and pos 0 gives 0.1975.
		offset *= 0.8425f;
		offset += 0.1975f;
		// The pin takes the body's x before the offset below is applied, so it marks the pre-shift
		// position.
		pin.transform.position = new Vector3(body.transform.position.x, pin.transform.position.y, pin.transform.position.z);
		body.transform.localPosition += new Vector3(offset, 0f, 0f);
		body.velocity = new Vector2(vel * 1.2f, 0f);
		// A zero velocity counts as moving left.
		if (body.velocity.x > 0f)
		{
			movingLeft = false;
		}
		else
		{
			movingLeft = true;
		}
	}

	private void FixedUpdate()
	{
		if (!movingLeft)
		{
			if (GetComponent<Rigidbody2D>().velocity.x < 0f)
			{
				movingLeft = true;
				// Setting 1 here lets the increment below reach 2 in this same step, so the squeak
				// plays once per reversal.
				changeDirectionTimer = 1;
			}
		}
		else if (GetComponent<Rigidbody2D>().velocity.x > 0f)
		{
			movingLeft = false;
			changeDirectionTimer = 1;
		}
		if (breakTimer == 0 && changeDirectionTimer > 0)
		{
			changeDirectionTimer++;
			if (changeDirectionTimer == 2)
			{
				SoundManager.getInstance().playSound("squeak1", 0.3f, false);
			}
		}
		// breakTimer counts fixed steps from the 1 set at the break, so step 2 is the first
		// FixedUpdate after it.
		if (breakTimer > 0)
		{
			breakTimer++;
			if (breakTimer == 2)
			{
				SoundManager.instance.playSound("break1", 0.7f, false);
				SoundManager.instance.playSound("chain1", 0.6f, false);
				SoundManager.getInstance().playSound("squeak1", 0.4f, false);
			}
			if (breakTimer == 30)
			{
				GameController.instance.levelTitleTimer = 1;
			}
			if (breakTimer == 120)
			{
				for (int i = 0; i < cageParticles.Count; i++)
				{
					Particles.instance.removeParticle(cageParticles[i]);
				}
			}
		}
		else
		{
			// Each sprite shows for three ticks; for example, timer 10 with 4 sprites gives 10 / 3
			// = 3, and 3 % 4 = 3.
			GetComponent<SpriteRenderer>().sprite = cageSprites[GameController.instance.timer / 3 % cageSprites.Length];
			// Holds the character at a fixed offset of (0.15, -0.75) from the cage every step,
			// matching its rotation.
			GameController.instance.character.transform.position = new Vector3(base.transform.position.x + 0.15f, base.transform.position.y - 0.75f, GameController.instance.character.transform.position.z);
			GameController.instance.character.beard.transform.position = new Vector3(GameController.instance.character.beardAttachMiddle.transform.position.x, GameController.instance.character.beardAttachMiddle.transform.position.y, GameController.instance.character.transform.position.z - 1f);
			GameController.instance.character.transform.localRotation = base.transform.rotation;
			if (GameController.instance.chunks[0].shapes[0].inflateTimer == 11)
			{
				GameController.instance.character.GetComponent<Rigidbody2D>().isKinematic = false;
				GameController.instance.character.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, 6f);
				GameController.instance.character.sprite_go.GetComponent<SpriteRenderer>().enabled = true;
				GetComponent<SpriteRenderer>().enabled = false;
				GetComponent<BoxCollider2D>().enabled = false;
				// A nonzero breakTimer switches later steps to the break branch, which stops the
				// pinning and sprite animation.
				breakTimer = 1;
				GameController.instance.screenShake(1f, 1f);
				chain.GetComponent<SpriteRenderer>().sprite = chainSprites[1];
				// Index j picks one of nine debris pieces; pieces 7 and 8 are moved above and
				// below the cage.
				for (int j = 0; j < 9; j++)
				{
					GameObject debris = Particles.instance.addParticle(Particles.instance.cageDebrisParticles, j, base.transform.position + new Vector3(-2f, 0f, -5f), null);
					if (j == 7)
					{
						debris.transform.position = base.transform.position + new Vector3(0f, 3.2f, -5f);
						debris.GetComponent<Rigidbody2D>().velocity = new Vector2(Random.Range(-15f, 15f), Random.Range(15f, 5f));
					}
					else if (j == 8)
					{
						debris.transform.position = base.transform.position + new Vector3(0f, -2.8f, -5f);
						debris.GetComponent<Rigidbody2D>().velocity = new Vector2(Random.Range(-15f, 15f), Random.Range(0, 0));
					}
					else
					{
						debris.GetComponent<Rigidbody2D>().velocity = new Vector2(Random.Range(-20f, 20f), Random.Range(10f, 3f));
					}
					// Stored so that all pieces can be removed at breakTimer 120.
					cageParticles.Add(debris);
				}
				float dustAngle = 0f;
				for (int k = 0; k < 7; k++)
				{
					// 0.8975979 is 2π/7, so the seven puffs are spaced evenly on a circle of
					// radius 3.5.
					dustAngle += 0.8975979f;
					GameController.PARTICLE p = GameController.instance.generateDustParticle(base.transform.position + new Vector3(Mathf.Cos(dustAngle) * 3.5f, Mathf.Sin(dustAngle) * 3.5f, -6f), new Vector2(0f, Random.Range(0f, 0.15f)));
				}
				GameController.instance.character.lastCollidingTimer = 1;
			}
		}
	}
}
