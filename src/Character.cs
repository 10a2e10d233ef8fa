/*
 * Runs a physics-driven character that slides over shapes and tiles. Collision callbacks record
 * the touched Shape and the contour indices of its nearest edge, reset lastCollidingTimer to 0,
 * cap speed, press the body toward steep edges and fire jumps while input is held. Each fixed step
 * advances counters, clamps speeds and picks a sprite from which probes touch a wall, or a falling
 * animation after 9 steps without contact. Update plays the death sequence, die starts it, and
 * revive respawns the body into a blinking ghost phase. jump and stickToWall read the shape and
 * indices that the callbacks store, so they act on the last contact made.
 */
using UnityEngine;

public class Character : MonoBehaviour
{
	/// <summary>
	/// Magnitude cap used by capSlidingSpeed while a push collider is touched. It is skipped during
	/// a jump, while noSpeedCapTimer runs, and on theme 2.
	/// </summary>
	private const float SLIDING_SPEED = 20.5f;

	/// <summary>
	/// Only downward y speed is clamped to this value, and upward speed is left alone.
	/// </summary>
	private const float MAX_FALLING_SPEED = 38f;

	/// <summary>
	/// Set by push-collider contacts and kept after contact ends, so stickToWall on exit still uses
	/// it.
	/// </summary>
	public Shape shape;

	public GameObject sprite_go;

	public GameObject beardAttachLeft;

	public GameObject beardAttachRight;

	public GameObject beardAttachMiddle;

	public GameObject[] beardNodes;

	public GameObject beardEnd;

	public GameObject beard_outline_left_pref;

	public GameObject beard_outline_right_pref;

	/// <summary>
	/// The four probes are each tested by detectSlideSide with a 0.2 radius circle against
	/// wallDetectMask.
	/// </summary>
	public Transform detectLeft;

	public Transform detectRight;

	public Transform detectTop;

	public Transform detectBottom;

	public LayerMask wallDetectMask;

	public PhysicsMaterial2D normalMaterial;

	public PhysicsMaterial2D squishedMaterial;

	/// <summary>
	/// Slide and fall arrays are indexed by counter / 2 % 12, so each needs 12 frames. squished
	/// arrays are read up to index 6, anim_death up to 24.
	/// </summary>
	public Sprite[] anim_slideBottom;

	public Sprite[] anim_slideLeft_forward;

	public Sprite[] anim_slideLeft_back;

	public Sprite[] anim_slideRight_forward;

	public Sprite[] anim_slideRight_back;

	public Sprite[] anim_slideTop;

	public Sprite[] anim_fall;

	public Sprite[] anim_squished_go;

	public Sprite[] anim_squished_back;

	public Sprite[] anim_death;

	private SpriteRenderer sr;

	public Beard beard;

	public Material beardMaterial;

	public bool hasBeard;

	/// <summary>
	/// 0 while alive. die sets it to 1, and Update then advances it once per rendered frame.
	/// </summary>
	public int deadTimer;

	/// <summary>
	/// Steps since the last collision callback. It starts at 100 so the first steps use the falling
	/// animation, which needs at least 9.
	/// </summary>
	public int lastCollidingTimer = 100;

	/// <summary>
	/// 0 when idle. jump sets 1, and it counts to 6 and resets, so it stays non-zero for 5 steps.
	/// Meanwhile speed caps, sticking and new jumps are skipped.
	/// </summary>
	private int jumpTimer;

	/// <summary>
	/// squishAnimTimer &gt; 0 means squishing in and squishAnimEndTimer &gt; 0 means unsquishing.
	/// The end timer takes priority in FixedUpdate.
	/// </summary>
	private int squishAnimTimer;

	private int squishAnimEndTimer;

	private int antiBounceTimer;

	/// <summary>
	/// 0 normally and 1..129 during the blinking ghost phase after revive.
	/// </summary>
	public int reviveTimer;

	/// <summary>
	/// Set to 1 by a hard impact and then counted up each step. The pain voice is only considered
	/// at 15.
	/// </summary>
	private int sound_impactTimer;

	private int sound_painIndex;

	private Vector2 velocityLast;

	/// <summary>
	/// Bitmask of SLIDE_SIDE flags. A step where no probe touches keeps the previous value.
	/// </summary>
	private int slideSide;

	private int timer;

	public int noSpeedCapTimer;

	/// <summary>
	/// Holds LEFT or RIGHT only while nearly stopped. jump uses it to add a sideways kick.
	/// </summary>
	private SLIDE_SIDE tinyVelocity;

	private float lastXVelocity;

	/// <summary>
	/// Start index of the touched edge in shape.contours, with closestContourPt2 the next index. -1
	/// makes stickToWall do nothing.
	/// </summary>
	public int closestContourPt1;

	public int closestContourPt2;

	/// <summary>
	/// While it is 1..3, x velocity and spin are zeroed each step. jump clears it.
	/// </summary>
	public int hitStraightTileTimer;

	private Shape lastShape;

	/// <summary>
	/// Values are single bits so that several sides can be combined in one int, as detectSlideSide
	/// does.
	/// </summary>
	private enum SLIDE_SIDE
	{
		NONE = 0,
		LEFT = 1,
		RIGHT = 2,
		TOP = 4,
		BOTTOM = 8
	}

	/// <summary>
	/// Caches the sprite renderer. The beard is spawned at the middle attach point, one unit nearer
	/// the camera on z.
	/// </summary>
	private void Start()
	{
		sr = sprite_go.GetComponent<SpriteRenderer>();
		if (hasBeard)
		{
			GameObject beardGo = Object.Instantiate(GameController.instance.beard_pref);
			beard = beardGo.GetComponent<Beard>();
			beardGo.transform.position = new Vector3(beardAttachMiddle.transform.position.x, beardAttachMiddle.transform.position.y, base.transform.position.z - 1f);
		}
	}

	private void FixedUpdate()
	{
		timer++;
		if (noSpeedCapTimer > 0)
		{
			noSpeedCapTimer--;
		}
		if (sound_impactTimer > 0)
		{
			sound_impactTimer++;
			// Fires 15 steps after a hard impact with a 1 in 2 chance, and the voices cycle
			// through pain 1, pain 2 and pain 3.
			if (sound_impactTimer == 15 && Random.Range(0, 2) == 0)
			{
				switch (sound_painIndex)
				{
				case 0:
					SoundManager.instance.playVoice("pain 1", 0.7f, 30);
					break;
				case 1:
					SoundManager.instance.playVoice("pain 2", 0.7f, 30);
					break;
				case 2:
					SoundManager.instance.playVoice("pain 3", 0.7f, 30);
					break;
				}
				sound_painIndex++;
				if (sound_painIndex == 3)
				{
					sound_painIndex = 0;
				}
			}
		}
		if (jumpTimer > 0)
		{
			jumpTimer++;
			if (jumpTimer >= 6)
			{
				jumpTimer = 0;
			}
		}
		// Zero here means a collision callback ran since the last step, so the spin is clamped to
		// ±70 only right after contact.
		if (lastCollidingTimer == 0)
		{
			if (base.GetComponent<Rigidbody2D>().angularVelocity > 70f)
			{
				base.GetComponent<Rigidbody2D>().angularVelocity = 70f;
			}
			else if (base.GetComponent<Rigidbody2D>().angularVelocity < -70f)
			{
				base.GetComponent<Rigidbody2D>().angularVelocity = -70f;
			}
		}
		lastCollidingTimer++;
		// die froze every constraint, and they are released at step 20. At 130 the body returns to
		// the normal layer and z.
		if (reviveTimer > 0)
		{
			reviveTimer++;
			if (reviveTimer == 20)
			{
				base.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
			}
			if (reviveTimer == 130)
			{
				reviveTimer = 0;
				int layer = LayerMask.NameToLayer("character");
				base.gameObject.layer = layer;
				moveToBackLayer();
			}
			// Blinks with period 8: visible while reviveTimer % 8 is 0..3 and hidden at 4..7.
			bool visible = reviveTimer % 8 < 4;
			GameController.instance.character.sprite_go.GetComponent<SpriteRenderer>().enabled = visible;
			GameController.instance.character.beard.setVisible(visible);
		}
		if (hitStraightTileTimer > 0)
		{
			base.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, base.GetComponent<Rigidbody2D>().velocity.y);
			base.GetComponent<Rigidbody2D>().angularVelocity = 0f;
			hitStraightTileTimer++;
			if (hitStraightTileTimer == 4)
			{
				hitStraightTileTimer = 0;
			}
		}
		// Falling speed is not capped during the 5 jump steps, so the launch impulse is not cut.
		if (jumpTimer == 0)
		{
			capFallingSpeed();
		}
		velocityLast = base.GetComponent<Rigidbody2D>().velocity;
		float speed = base.GetComponent<Rigidbody2D>().velocity.magnitude;
		// Below 0.15 the body counts as stopped. lastXVelocity only updates while moving, so it
		// keeps the last real horizontal direction.
		if (speed <= 0.15f)
		{
			if (lastXVelocity < 0f)
			{
				tinyVelocity = SLIDE_SIDE.LEFT;
			}
			else
			{
				tinyVelocity = SLIDE_SIDE.RIGHT;
			}
		}
		else
		{
			lastXVelocity = base.GetComponent<Rigidbody2D>().velocity.x;
			tinyVelocity = SLIDE_SIDE.NONE;
		}
		// After 9 or more steps without contact the fall animation runs, changing frame every 2
		// steps. At exactly 50 steps airborne a random laugh1..laugh5 plays.
		if (lastCollidingTimer >= 9)
		{
			sr.sprite = anim_fall[lastCollidingTimer / 2 % 12];
			if (lastCollidingTimer == 50 && !base.GetComponent<Rigidbody2D>().isKinematic && Transition.getSharedInstance().transitionPhase == Transition.PHASE.NONE)
			{
				int laugh = Random.Range(0, 5);
				SoundManager.instance.playVoice("laugh" + (laugh + 1), 1f, 70);
			}
			if (squishAnimTimer >= 12 && squishAnimEndTimer == 0)
			{
				squishAnimEndTimer = 1;
			}
		}
		else
		{
			// When no probe touches, the previous side is kept. If a squish is running it is
			// forced to the bottom side and unsquishing starts.
			int prevSide = slideSide;
			slideSide = detectSlideSide();
			if (slideSide == 0)
			{
				slideSide = prevSide;
				if (squishAnimTimer > 0 && squishAnimEndTimer == 0)
				{
					prevSide = (slideSide = 8);
					squishAnimEndTimer = 1;
				}
			}
			// Touching two opposite sides, left with right or top with bottom, starts the squish.
			// No slide sprite is chosen then, and the squish block below sets it.
			if ((slideSide & 1) != 0 && (slideSide & 2) != 0)
			{
				if (squishAnimTimer == 0)
				{
					squishAnimTimer = 1;
				}
			}
			else if ((slideSide & 4) != 0 && (slideSide & 8) != 0)
			{
				if (squishAnimTimer == 0)
				{
					squishAnimTimer = 1;
				}
			}
			else if ((slideSide & 8) != 0)
			{
				if (squishAnimTimer >= 12 && squishAnimEndTimer == 0)
				{
					squishAnimEndTimer = 1;
				}
				// Subtracting 90° turns (−sin, cos) into (cos θ, sin θ), the body's local x axis.
				// At rotation 0, moving left gives a negative dot product and flips scale.x to −1.
				float angle = base.transform.rotation.eulerAngles.z * Mathf.PI / 180f - Mathf.PI / 2f;
				Vector2 floorDir = new Vector2(0f - Mathf.Sin(angle), Mathf.Cos(angle));
				Vector3 localScale = sprite_go.transform.localScale;
				if (speed > 0.15f)
				{
					if (Shape.dotProd(base.GetComponent<Rigidbody2D>().velocity, floorDir) < 0f)
					{
						localScale.x = -1f;
					}
					else
					{
						localScale.x = 1f;
					}
				}
				sprite_go.transform.localScale = localScale;
				sr.sprite = anim_slideBottom[timer / 2 % 12];
			}
			else if ((slideSide & 1) != 0)
			{
				if (squishAnimTimer >= 12 && squishAnimEndTimer == 0)
				{
					squishAnimEndTimer = 1;
				}
				// (−sin θ, cos θ) is the body's local up. Moving against it picks the forward
				// frames, and below speed 0.15 the current sprite is kept.
				float angle = base.transform.rotation.eulerAngles.z * Mathf.PI / 180f;
				Vector2 wallDir = new Vector2(0f - Mathf.Sin(angle), Mathf.Cos(angle));
				if (speed > 0.15f)
				{
					if (Shape.dotProd(base.GetComponent<Rigidbody2D>().velocity, wallDir) < 0f)
					{
						sr.sprite = anim_slideLeft_forward[timer / 2 % 12];
					}
					else
					{
						sr.sprite = anim_slideLeft_back[timer / 2 % 12];
					}
				}
				Vector3 localScale = sprite_go.transform.localScale;
				localScale.x = 1f;
				sprite_go.transform.localScale = localScale;
			}
			else if ((slideSide & 2) != 0)
			{
				if (squishAnimTimer >= 12 && squishAnimEndTimer == 0)
				{
					squishAnimEndTimer = 1;
				}
				// Same local-up test as the left wall, with the right-wall frame sets.
				float angle = base.transform.rotation.eulerAngles.z * Mathf.PI / 180f;
				Vector2 wallDir = new Vector2(0f - Mathf.Sin(angle), Mathf.Cos(angle));
				if (speed > 0.15f)
				{
					if (Shape.dotProd(base.GetComponent<Rigidbody2D>().velocity, wallDir) < 0f)
					{
						sr.sprite = anim_slideRight_forward[timer / 2 % 12];
					}
					else
					{
						sr.sprite = anim_slideRight_back[timer / 2 % 12];
					}
				}
				Vector3 localScale = sprite_go.transform.localScale;
				localScale.x = 1f;
				sprite_go.transform.localScale = localScale;
			}
			else if ((slideSide & 4) != 0)
			{
				if (squishAnimTimer >= 12 && squishAnimEndTimer == 0)
				{
					squishAnimEndTimer = 1;
				}
				// Adding 90° gives the local −x axis, so the flip is the mirror of the floor case.
				float angle = base.transform.rotation.eulerAngles.z * Mathf.PI / 180f + Mathf.PI / 2f;
				Vector2 ceilingDir = new Vector2(0f - Mathf.Sin(angle), Mathf.Cos(angle));
				Vector3 localScale = sprite_go.transform.localScale;
				if (speed > 0.15f)
				{
					if (Shape.dotProd(base.GetComponent<Rigidbody2D>().velocity, ceilingDir) < 0f)
					{
						localScale.x = -1f;
					}
					else
					{
						localScale.x = 1f;
					}
				}
				sprite_go.transform.localScale = localScale;
				sr.sprite = anim_slideTop[timer / 2 % 12];
			}
		}
		// Unsquishing shows anim_squished_back frames 1..6, one per step. When the counter reaches
		// 7, both timers and the normal physics material are restored.
		if (squishAnimEndTimer > 0)
		{
			sr.sprite = anim_squished_back[squishAnimEndTimer / 1];
			squishAnimEndTimer++;
			if (squishAnimEndTimer / 1 == 7)
			{
				squishAnimTimer = 0;
				squishAnimEndTimer = 0;
				base.GetComponent<BoxCollider2D>().sharedMaterial = normalMaterial;
			}
			beard.limitAngle = Beard.LIMIT_ANGLE_NORMAL;
		}
		else if (squishAnimTimer > 0)
		{
			// The frame is squishAnimTimer / 2 capped at 6, so 9 → 4 and 20 → 6. The achievement
			// is reported once, on the step the squish reaches 500.
			sr.sprite = anim_squished_go[(squishAnimTimer / 2 <= 6) ? (squishAnimTimer / 2) : 6];
			squishAnimTimer++;
			base.GetComponent<BoxCollider2D>().sharedMaterial = squishedMaterial;
			beard.limitAngle = Beard.LIMIT_ANGLE_SQUISHED;
			if (squishAnimTimer == 500)
			{
				Achievements.report(Achievements.ACHIEVEMENTS.INDIGESTION);
			}
		}
	}

	/// <summary>
	/// ORs one flag per touching probe, so left plus bottom returns 1 | 8 = 9. Returns 0 when none
	/// touch.
	/// </summary>
	private int detectSlideSide()
	{
		int sides = 0;
		if (Physics2D.OverlapCircle(detectLeft.position, 0.2f, wallDetectMask))
		{
			sides |= 1;
		}
		if (Physics2D.OverlapCircle(detectRight.position, 0.2f, wallDetectMask))
		{
			sides |= 2;
		}
		if (Physics2D.OverlapCircle(detectTop.position, 0.2f, wallDetectMask))
		{
			sides |= 4;
		}
		if (Physics2D.OverlapCircle(detectBottom.position, 0.2f, wallDetectMask))
		{
			sides |= 8;
		}
		return sides;
	}

	/// <summary>
	/// Runs per rendered frame rather than per fixed step. Overlay alpha grows as deadTimer / 16.5
	/// up to about 0.67 at 11. Death frames run while deadTimer ≤ 49, and the counter keeps rising
	/// after 85.
	/// </summary>
	private void Update()
	{
		if (deadTimer > 0)
		{
			if (deadTimer == 9)
			{
				SoundManager.getInstance().playSound("death flesh", 1f, false);
			}
			if (deadTimer / 2 <= 24)
			{
				sr.sprite = anim_death[deadTimer / 2];
			}
			if (deadTimer < 12)
			{
				GameController.instance.darkOverlay.SetActive(true);
				GameController.instance.darkOverlay.GetComponent<SpriteRenderer>().color = new Color(0f, 0f, 0f, deadTimer / 16.5f);
			}
			if (deadTimer == 25)
			{
				GameController.instance.screenShake(0.8f, 0.8f);
			}
			if (deadTimer == 28)
			{
				SoundManager.getInstance().playSound("death", 1f, false);
			}
			deadTimer++;
			// The increment comes first, so the popup opens on the frame the counter becomes 80.
			if (deadTimer == 80)
			{
				GameController.instance.continuePopup.open(false);
			}
			if (deadTimer == 85)
			{
				GameController.instance.moveScoreInTimer = 1;
			}
		}
	}

	/// <summary>
	/// Counter-clockwise rotation about z, so (1,0) by 90 gives (0,1).
	/// </summary>
	public static Vector2 Rotate(Vector2 v, float degrees)
	{
		return Quaternion.Euler(0f, 0f, degrees) * v;
	}

	private void OnCollisionEnter2D(Collision2D coll)
	{
		if (coll.gameObject.CompareTag("push collider"))
		{
			// The character position is made relative to the shape before the nearest-edge search,
			// which fills closestContourPt1. closestContourPt2 wraps to 0 after the last contour
			// point.
			shape = coll.gameObject.GetComponent<PushCollider>().shape;
			closestContourPt1 = -1;
			Vector2 closestPt = Vector2.zero;
			Vector2 normal = Vector2.zero;
			Vector2 p = new Vector2(base.transform.position.x - shape.transform.position.x, base.transform.position.y - shape.transform.position.y);
			shape.minimumDistanceToAnEdge(p, ref closestPt, ref closestContourPt1, ref normal);
			closestContourPt2 = (closestContourPt1 + 1) % shape.contours.Count;
			if (jumpTimer == 0 && GameController.instance.theme != 2)
			{
				capSlidingSpeed();
			}
			// sqrMagnitude 64 means a speed of at least 8.
			if (base.GetComponent<Rigidbody2D>().velocity.sqrMagnitude >= 64f)
			{
				stickToWall(30f);
			}
			lastShape = shape;
			if (GameController.instance.holding && jumpTimer == 0)
			{
				jump();
			}
			lastCollidingTimer = 0;
			Vector2 edge = shape.contours[closestContourPt1] - shape.contours[closestContourPt2];
			// This ref value is shifted by the shape's position and then used as the world base
			// point for dust.
			normal += new Vector2(shape.transform.position.x, shape.transform.position.y);
			// (edge.y, −edge.x) is the edge rotated −90°. Dust is offset 0.7 along it.
			Vector2 edgeNormal = new Vector2(edge.y, 0f - edge.x);
			edgeNormal.Normalize();
			edge.Normalize();
			Vector3 velocityDir = new Vector3(base.GetComponent<Rigidbody2D>().velocity.x, base.GetComponent<Rigidbody2D>().velocity.y, 0f);
			velocityDir.Normalize();
			// strength = (1 − |cos angle between edge and velocity|) × 10. A head-on hit gives about
			// 10 and a grazing slide about 0. It sets both sound strength and dust count, for
			// example 0.3 → 7 particles. The vector to the normalised edge is taken before
			// velocity checks, so a zero velocity yields 0 dust.
			float cos = Shape.dotProd(new Vector3(edge.x, edge.y, 0f), velocityDir);
			cos = Mathf.Abs(cos);
			float strength = (1f - cos) * 10f;
			// Sounds play only when not jumping and faster than 10. Strength 4.7 or more adds a
			// hurt voice and arms the pain timer, and impact volume is 0.7, 0.5 or 0.4 above 7.5,
			// 6.5 and 5.5.
			if (jumpTimer == 0 && base.GetComponent<Rigidbody2D>().velocity.magnitude > 10f)
			{
				if (strength >= 4.7f)
				{
					sound_impactTimer = 1;
					int hurtVoice = Random.Range(0, 2);
					if (hurtVoice == 0)
					{
						SoundManager.instance.playVoice("hurt1", 0.9f, 0);
					}
					if (hurtVoice == 1)
					{
						SoundManager.instance.playVoice("hurt2", 0.9f, 0);
					}
				}
				if (strength > 7.5f)
				{
					SoundManager.instance.playSound("impact", 0.7f, false);
				}
				else if (strength > 6.5f)
				{
					SoundManager.instance.playSound("impact", 0.5f, false);
				}
				else if (strength > 5.5f)
				{
					SoundManager.instance.playSound("impact", 0.4f, false);
				}
			}
			// Dust count is the whole part of strength, spread ±1.5 along the edge at z −5.
			for (int i = 0; i < (int)strength; i++)
			{
				Vector2 dustPos = normal + edgeNormal * 0.7f + edge * Random.Range(-1.5f, 1.5f);
				Vector3 worldPosition = new Vector3(dustPos.x, dustPos.y, -5f);
				GameController.instance.generateDustParticle(worldPosition, new Vector3(0f, 0.07f, 0f));
			}
		}
		else
		{
			// Any non-push contact still counts as colliding. A straight tile hit above speed 5 or
			// spin 30 starts the short x-freeze.
			lastCollidingTimer = 0;
			if (coll.gameObject.CompareTag("tile straight") && (base.GetComponent<Rigidbody2D>().velocity.magnitude > 5f || Mathf.Abs(base.GetComponent<Rigidbody2D>().angularVelocity) > 30f))
			{
				hitStraightTileTimer = 1;
			}
		}
	}

	private void OnCollisionStay2D(Collision2D coll)
	{
		if (coll.gameObject.CompareTag("push collider"))
		{
			shape = coll.gameObject.GetComponent<PushCollider>().shape;
			// Edge indices come from the shape's push collider rather than a new search. The stick
			// force here is 46, against 30 on first contact.
			closestContourPt1 = shape.pushCollider.contourPt1;
			closestContourPt2 = shape.pushCollider.contourPt2;
			if (jumpTimer == 0 && GameController.instance.theme != 2)
			{
				capSlidingSpeed();
			}
			if (base.GetComponent<Rigidbody2D>().velocity.sqrMagnitude >= 64f)
			{
				stickToWall(46f);
			}
			if (GameController.instance.holding && jumpTimer == 0)
			{
				jump();
			}
			lastCollidingTimer = 0;
			if (GameController.instance.theme == 2)
			{
				Vector2 closestPt = Vector2.zero;
				Vector2 normal = Vector2.zero;
				Vector2 p = new Vector2(base.transform.position.x - shape.transform.position.x, base.transform.position.y - shape.transform.position.y);
				shape.minimumDistanceToAnEdge(p, ref normal, ref closestContourPt1, ref closestPt);
				Vector2 edge = shape.contours[closestContourPt1] - shape.contours[closestContourPt2];
				closestPt += new Vector2(shape.transform.position.x, shape.transform.position.y);
				Vector2 edgeNormal = new Vector2(edge.y, 0f - edge.x);
				edgeNormal.Normalize();
				edge.Normalize();
				// Dust appears only if a uniform draw in [0, speed/50] beats 0.2, so below speed
				// 10 there is none. At speed 25 the chance is (0.5−0.2)/0.5 = 60%.
				float dustChance = base.GetComponent<Rigidbody2D>().velocity.magnitude / 50f;
				if (dustChance > 1f)
				{
					dustChance = 1f;
				}
				float draw = Random.Range(0f, dustChance);
				if (draw > 0.2f)
				{
					for (int i = 0; i < 1; i++)
					{
						Vector2 dustPos = closestPt + edgeNormal * 0.5f + edge * Random.Range(-1.5f, 1.5f);
						// Positive z places the sliding dust behind, unlike impact dust at −5.
						Vector3 worldPosition = new Vector3(dustPos.x, dustPos.y, 5f);
						GameController.instance.generateDustParticle(worldPosition, new Vector3(0f, 0.07f, 0f));
					}
				}
			}
		}
		else
		{
			lastCollidingTimer = 0;
			if (coll.gameObject.CompareTag("tile straight") && (base.GetComponent<Rigidbody2D>().velocity.magnitude > 5f || Mathf.Abs(base.GetComponent<Rigidbody2D>().angularVelocity) > 30f))
			{
				hitStraightTileTimer = 1;
			}
			float minDist = 10000f;
			Vector2 wallPt = Vector2.zero;
			EdgeCollider2D edgeCollider = coll.gameObject.GetComponent<EdgeCollider2D>();
			bool steep = true;
			if (edgeCollider != null && base.GetComponent<Rigidbody2D>().velocity.magnitude > 2.5f)
			{
				// World points are built by mirroring x when scale.x is −1, then rotating by the z
				// angle, then adding the collider's position.
				Vector2[] points = edgeCollider.points;
				if (coll.gameObject.transform.localScale.x == -1f)
				{
					for (int j = 0; j < points.Length; j++)
					{
						points[j].x *= -1f;
					}
				}
				for (int k = 0; k < points.Length; k++)
				{
					points[k] = Rotate(points[k], coll.transform.rotation.eulerAngles.z);
				}
				// Only the segment nearest the character decides wallPt and steepness.
				for (int l = 0; l < points.Length - 1; l++)
				{
					Vector2 segStart = points[l] + new Vector2(coll.gameObject.transform.position.x, coll.gameObject.transform.position.y);
					Vector2 segEnd = points[l + 1] + new Vector2(coll.gameObject.transform.position.x, coll.gameObject.transform.position.y);
					float dist = Shape.distPointToLine(new Vector2(base.transform.position.x, base.transform.position.y), segStart, segEnd, segmentLine: false);
					if (dist < minDist)
					{
						minDist = dist;
						wallPt = Shape.closestPointToLine(new Vector2(base.transform.position.x, base.transform.position.y), segStart, segEnd, segmentLine: false);
						Vector2 seg = segEnd - segStart;
						float angle = Mathf.Atan2(seg.y, seg.x);
						// |sin| > 0.7 means the segment is steeper than about 44°. Only then is
						// the body pulled toward the wall with force 30. With no segments, steep
						// stays true and the pull aims at wallPt (zero).
						if (Mathf.Abs(Mathf.Sin(angle)) > 0.7f)
						{
							steep = true;
						}
						else
						{
							steep = false;
						}
					}
				}
				if (steep)
				{
					Vector2 pull = wallPt - new Vector2(base.transform.position.x, base.transform.position.y);
					pull.Normalize();
					base.GetComponent<Rigidbody2D>().AddForce(pull * 30f);
				}
			}
		}
	}

	/// <summary>
	/// A weaker push of 15 on leaving any collider, using the last stored shape edge and skipped
	/// mid-jump.
	/// </summary>
	private void OnCollisionExit2D(Collision2D coll)
	{
		if (jumpTimer == 0)
		{
			stickToWall(15f);
		}
	}

	/// <summary>
	/// Keeps direction and rescales to 20.5, so (30,0) becomes (20.5,0).
	/// </summary>
	private void capSlidingSpeed()
	{
		if (noSpeedCapTimer <= 0 && base.GetComponent<Rigidbody2D>().velocity.magnitude > SLIDING_SPEED)
		{
			Vector2 velocity = base.GetComponent<Rigidbody2D>().velocity;
			velocity.Normalize();
			velocity *= SLIDING_SPEED;
			base.GetComponent<Rigidbody2D>().velocity = velocity;
		}
	}

	/// <summary>
	/// Only y is clamped, so (5,−50) becomes (5,−38).
	/// </summary>
	private void capFallingSpeed()
	{
		if (base.GetComponent<Rigidbody2D>().velocity.y < -MAX_FALLING_SPEED)
		{
			Vector2 velocity = base.GetComponent<Rigidbody2D>().velocity;
			velocity.y = -MAX_FALLING_SPEED;
			base.GetComponent<Rigidbody2D>().velocity = velocity;
		}
	}

	/// <summary>
	/// Acts only on edges steeper than |sin| 0.7. The push is (edge.y, −edge.x) · value, opposite
	/// to jump's launch normal. For edge (0,2) and value 30 it is (30,0).
	/// </summary>
	public void stickToWall(float value)
	{
		if (!(shape == null) && closestContourPt1 >= 0 && closestContourPt2 >= 0)
		{
			Vector2 edge = shape.contours[closestContourPt2] - shape.contours[closestContourPt1];
			float angle = Mathf.Atan2(edge.y, edge.x);
			if (Mathf.Abs(Mathf.Sin(angle)) > 0.7f)
			{
				Vector2 push = new Vector2(0f - edge.y, edge.x);
				push.Normalize();
				push *= 0f - value;
				base.GetComponent<Rigidbody2D>().AddForce(push);
			}
		}
	}

	/// <summary>
	/// Projects velocity onto dif's direction and drops the rest, so (3,4) with dif (10,0) gives
	/// (3,0). A zero dif normalizes to zero and stops the body.
	/// </summary>
	public void stickToEdge(Vector2 dif)
	{
		Vector2 velocity = base.GetComponent<Rigidbody2D>().velocity;
		Vector2 dir = dif;
		dir.Normalize();
		float along = Shape.dotProd(velocity, dir);
		base.GetComponent<Rigidbody2D>().velocity = dir * along;
	}

	public void jump()
	{
		// The flag and jumpTimer are set before the ratio test, so an aborted jump still uses the
		// flag and suppresses capping for 5 steps.
		if (GameController.instance.canJumpAgain)
		{
			GameController.instance.canJumpAgain = false;
			jumpTimer = 1;
			Vector2 edge = shape.contours[closestContourPt1] - shape.contours[closestContourPt2];
			Vector2 edgeNormal = new Vector2(edge.y, 0f - edge.x);
			edgeNormal.Normalize();
			int edgeVertex1 = shape.contourIndexes[closestContourPt1];
			int edgeVertex2 = shape.contourIndexes[closestContourPt2];
			// Finds the first vertex off the touched edge whose inflated and deflated positions
			// differ. One such vertex must exist.
			int i = 0;
			while (i == edgeVertex1 || i == edgeVertex2 || shape.inflatedVertices[i] == shape.deflatedVertices[i])
			{
				i++;
			}
			float span = (shape.inflatedVertices[i] - shape.deflatedVertices[i]).magnitude;
			float gap = (shape.inflatedVertices[i] - shape.vertices2D[i]).magnitude;
			// gap / span below 0.07 aborts. For span 2, a gap of 0.1 gives 0.05 and returns, while
			// 0.2 gives 0.1 and launches.
			float ratio = gap / span;
			ratio = ((ratio < 0.07f) ? 0f : 1f);
			if (ratio == 0f)
			{
				return;
			}
			// When nearly stopped, 10 is added in the last direction before damping. From rest
			// facing right that leaves (2.5,0) plus 32 along the edge normal.
			if (tinyVelocity == SLIDE_SIDE.RIGHT)
			{
				base.GetComponent<Rigidbody2D>().velocity += new Vector2(10f, 0f);
			}
			else if (tinyVelocity == SLIDE_SIDE.LEFT)
			{
				base.GetComponent<Rigidbody2D>().velocity += new Vector2(-10f, 0f);
			}
			base.GetComponent<Rigidbody2D>().velocity *= 0.25f;
			base.GetComponent<Rigidbody2D>().velocity += edgeNormal * ratio * 32f;
			SoundManager.instance.playSound("jump", 0.68f, false);
			hitStraightTileTimer = 0;
		}
	}

	public void die()
	{
		// Ignored while already dying or in the ghost phase. Freezing constraints stops the body
		// until revive's step 20.
		if (reviveTimer <= 0 && deadTimer == 0)
		{
			deadTimer = 1;
			base.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
			moveToFrontLayer();
			SoundManager.getInstance().playSound("hit_death", 0.45f, false);
			GameServices.TakeScreenShotForSharing();
		}
	}

	public void revive(bool paid)
	{
		deadTimer = 0;
		GameController.instance.darkOverlay.SetActive(false);
		if (paid)
		{
			GameController.instance.usedContinues++;
		}
		reviveTimer = 1;
		int layer = LayerMask.NameToLayer("ghost character");
		base.gameObject.layer = layer;
		GameController.instance.moveScoreOutTimer = 1;
		// Respawns at the current chunk's restartPos, offset by the chunk's position, at z 0.
		base.transform.position = new Vector3(GameController.instance.chunks[GameController.instance.currentChunk].transform.position.x + GameController.instance.chunks[GameController.instance.currentChunk].restartPos.x, GameController.instance.chunks[GameController.instance.currentChunk].transform.position.y + GameController.instance.chunks[GameController.instance.currentChunk].restartPos.y, 0f);
		Quaternion localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
		base.GetComponent<Rigidbody2D>().transform.localRotation = localRotation;
		beard.transform.position = new Vector3(beardAttachMiddle.transform.position.x, beardAttachMiddle.transform.position.y, base.transform.position.z - 1f);
		// Beard nodes are unparented and stacked 1.2 apart below the beard.
		for (int i = 0; i < beard.nodes.Length; i++)
		{
			beard.nodes[i].transform.parent = null;
			beard.nodes[i].transform.position = new Vector3(beard.transform.position.x, beard.transform.position.y - 1.2f * (i + 1), 0f);
		}
	}

	/// <summary>
	/// z −7 draws the character in front, and moveToBackLayer restores z 0.
	/// </summary>
	public void moveToFrontLayer()
	{
		base.transform.position = new Vector3(base.transform.position.x, base.transform.position.y, -7f);
	}

	public void moveToBackLayer()
	{
		base.transform.position = new Vector3(base.transform.position.x, base.transform.position.y, 0f);
	}

	/// <summary>
	/// Velocity scaled by 1/65, so (13,0) becomes (0.2,0).
	/// </summary>
	public Vector2 getVelocityForRope()
	{
		return base.GetComponent<Rigidbody2D>().velocity / 65f;
	}
}
