/*
 * Animates a mine and kills the character shortly after the player collides with it, unless a pot
 * was recently hit close by.
 */
using UnityEngine;

public class Mine : MonoBehaviour
{

	public Sprite[] sprites;
	private SpriteRenderer sr;
	private int timer;
	private int hitTimer;
	// Use this for initialization
	void Start()
	{
		sr = GetComponent<SpriteRenderer>();
	}

	void FixedUpdate()
	{
		// Each sprite shows for 3 ticks before the next.
		sr.sprite = sprites[timer / 3 % sprites.Length];
		timer++;
		if (hitTimer > 0) {
			hitTimer++;
			if (hitTimer == 3) {
				if (GameController.instance.hitPotTimer > 0) {
					Vector2 disp = new Vector2(transform.position.x - GameController.instance.lastHitPot.transform.position.x, transform.position.y - GameController.instance.lastHitPot.transform.position.y);
					if (disp.sqrMagnitude < 1f) {
						hitTimer = 0;
						Debug.Log("would have died");
						return;
					}
				}
				GameController.instance.character.die();
				hitTimer = 0;
			}
		}
	}
	private void OnCollisionEnter2D(Collision2D coll) {
		if (coll.gameObject.tag == "Player" && hitTimer == 0) {
			// Starting the count at 1 means FixedUpdate reaches 3, and acts, on the second tick
			// after contact. Further contacts are ignored until it resets.
			hitTimer = 1;
		}
	}
}
