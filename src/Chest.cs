/*
 * A breakable chest: on start it places a separate base object below itself and may roll for a
 * gem. The first player collision while breakTimer is zero bounces the player away from the
 * nearest side of the chest. It then breaks with chest debris and a sound, and collects the gem if
 * the chest holds one.
 */
using UnityEngine;

public class Chest : Breakable {

	// Use this for initialization
	public Chest () {

	}

	void Start () {
		base.Start();
		// The base is spawned as a sibling under the chest's parent, not as its child, so it does
		// not follow the chest's own transform.
		GameObject sb = (GameObject)Instantiate (GameController.instance.chest_base_pref);
		sb.transform.parent = transform.parent;
		sb.transform.position = transform.position + new Vector3 (0f, -1.9f, 0f);

		if (randomContent) {
			// Range with int arguments excludes the upper bound, so roll is 0 or 1 and a random
			// chest holds a gem half the time.
			int roll = Random.Range (0, 2);
			if (roll == 0) {
				hasGem = true;
			}
		}

	}
	
	void FixedUpdate () {
		base.FixedUpdate();
	}

	void OnCollisionEnter2D(Collision2D coll){
		// Setting breakTimer to 1 right away stops the response from running again on later
		// contacts while the timer stays nonzero.
		if (coll.gameObject.tag == "Player" && breakTimer == 0) {
			
			breakTimer = 1;

			// These pairs are the four edges of a square 6 units wide centred on the chest: a is
			// the top, b the right, c the bottom and d the left.
			float dist = 3f;
			Vector2 a1 = new Vector2(-dist, dist);
			Vector2 a2 = new Vector2(dist, dist);
			Vector2 b1 = new Vector2(dist, dist);
			Vector2 b2 = new Vector2(dist, -dist);
			Vector2 c1 = new Vector2(dist, -dist);
			Vector2 c2 = new Vector2(-dist, -dist);
			Vector2 d1 = new Vector2(-dist, -dist);
			Vector2 d2 = new Vector2(-dist, dist);

			float d1n = Shape.distPointToLine(new Vector2(GameController.instance.character.transform.position.x, GameController.instance.character.transform.position.y),new Vector2(transform.position.x, transform.position.y) + a1, new Vector2(transform.position.x, transform.position.y) + a2);
			float d2n = Shape.distPointToLine(new Vector2(GameController.instance.character.transform.position.x, GameController.instance.character.transform.position.y),new Vector2(transform.position.x, transform.position.y) + c1, new Vector2(transform.position.x, transform.position.y) + c2);
			float d3n = Shape.distPointToLine(new Vector2(GameController.instance.character.transform.position.x, GameController.instance.character.transform.position.y),new Vector2(transform.position.x, transform.position.y) + b1, new Vector2(transform.position.x, transform.position.y) + b2);
			float d4n = Shape.distPointToLine(new Vector2(GameController.instance.character.transform.position.x, GameController.instance.character.transform.position.y),new Vector2(transform.position.x, transform.position.y) + d1, new Vector2(transform.position.x, transform.position.y) + d2);
		
			float thrust = 20f;
			// The smallest distance picks the edge the player is nearest. On a tie, the first
			// matching test wins, in the order top, right, bottom, left.
			if (d1n <= d3n && d1n <= d2n && d1n <= d4n) {
				// For example, with the player at the chest plus (0.5, 3.5), the top edge is
				// nearest. Its y velocity becomes 20 and its x velocity is kept.
				GameController.instance.character.GetComponent<Rigidbody2D>().velocity = new Vector2 (GameController.instance.character.GetComponent<Rigidbody2D>().velocity.x, thrust);
			} else if (d3n <= d2n && d3n <= d4n && d3n <= d1n)  {
				GameController.instance.character.GetComponent<Rigidbody2D>().velocity = new Vector2 (thrust, GameController.instance.character.GetComponent<Rigidbody2D>().velocity.y);
			} else if (d2n <= d4n && d2n <= d1n && d2n <= d3n)  {
				GameController.instance.character.GetComponent<Rigidbody2D>().velocity = new Vector2 (GameController.instance.character.GetComponent<Rigidbody2D>().velocity.x, -thrust);
			} else if (d4n <= d1n && d4n <= d3n && d4n <= d2n)  {
				GameController.instance.character.GetComponent<Rigidbody2D>().velocity = new Vector2 (-thrust, GameController.instance.character.GetComponent<Rigidbody2D>().velocity.y);
			}

			// The same thrust of 20 used for the bounce is passed to Break with the chest debris
			// particles.
			Break (thrust, Particles.instance.chestDebrisParticles);
			// The second argument works out to 0.8.
			SoundManager.instance.playSound ("break1", 0.4f * 2f);

			if (hasGem) {
				CollectGem ();
			}
		}
	}

}
