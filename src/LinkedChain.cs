/*
 * Simulates a chain of section objects with its own per-tick velocity model rather than physics
 * bodies. Awake lays the sections out in a vertical line. init places the chain in a chunk and may
 * add an attached item, side wall pieces and a score plate. FixedUpdate then moves every section
 * each tick: sections ease toward gravity, are pulled back when stretched past SECTION_LENGTH from
 * a neighbour or anchor, and copy the character's rope velocity on contact, which can also award
 * the plate's score.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LinkedChain : MonoBehaviour
{

	public GameObject scoreChainWallBit_pref;
	/// <summary>
	/// Slots left null are filled by cloning the object two slots earlier, so the first two slots
	/// must be assigned.
	/// </summary>
	public GameObject[] sections_go;
	public GameObject attachedItem_pref;
	public bool createAttachedItem;
	public bool isGoo;
	private Character character;
	private Chunk chunk;
	/// <summary>
	/// One velocity per sections_go entry, at the same index. Section is a struct, so changed
	/// copies are written back into the list.
	/// </summary>
	private List<Section> sections = new List<Section>();
	private ScorePlate scorePlate;
	public float SLACK = 1f;
	public float SECTION_LENGTH;
	/// <summary>
	/// Distance to the far anchor along x. Above zero the chain is held at both ends; at zero it
	/// hangs free and is damped.
	/// </summary>
	public float GAP;
	public float GRAVITY = 0.25f;
	private int collideTimer;
	public bool checkCollisions = false;
	private AttachedItem attachedItem;
	public Vector2 attachedItemOffset;
	public END end1;
	public END end2;
	[Serializable]
	public struct END
	{
		public GameObject go;
		public Vector2 endOffset;
	}
	public struct Section
	{
		public Vector2 velocity;
	}

	public AttachedItem getAttachedItem()
	{
		return attachedItem;
	}
	public void setAttachedItem(AttachedItem ai)
	{
		attachedItem = ai;
	}

	// Use this for initialization
	void Awake()
	{
		createLinks();
	}
	private void createLinks()
	{
		// Places each section straight below the chain's origin, one SECTION_LENGTH apart. With a
		// length of 0.5, section 0 sits 0.5 below and section 2 sits 1.5 below.
		for (int n = 0; n < sections_go.Length; n++)
		{
			sections.Add(new Section());
			if (sections_go[n] == null)
			{
				sections_go[n] = GameObject.Instantiate(sections_go[n - 2]);
				sections_go[n].transform.parent = transform;
			}
			sections_go[n].transform.position = new Vector3(transform.position.x, transform.position.y - (n + 1) * SECTION_LENGTH, sections_go[n].transform.position.z);
		}
	}
	public void init(Chunk _chunk, Vector3 localPos, Shape attachedShape)
	{
		chunk = _chunk;
		transform.localPosition = localPos;
		initLinks();
		if (attachedItem_pref != null || createAttachedItem)
		{
			attachedItem = AttachedItem.create(transform.position.x - chunk.transform.position.x, transform.position.y - chunk.transform.position.y, 0, chunk, attachedShape, attachedItem_pref);
			attachedItem.depth = -1;
		}
		// Only a chain strung across a gap with no explicit first end gets wall pieces and a score
		// plate. The second wall piece is mirrored by flipping its x scale.
		if (GAP > 0 && end1.go == null)
		{
			GameObject scoreChainWallBit = GameObject.Instantiate(scoreChainWallBit_pref);
			scoreChainWallBit.transform.parent = transform.parent;
			scoreChainWallBit.transform.localPosition = localPos + new Vector3(GAP + 1f, 0, 4f);
			scoreChainWallBit = GameObject.Instantiate(scoreChainWallBit_pref);
			scoreChainWallBit.transform.parent = transform.parent;
			scoreChainWallBit.transform.localPosition = localPos + new Vector3(-0.9f, 0, 4f);
			Vector3 sc = scoreChainWallBit.transform.localScale;
			sc.x *= -1f;
			scoreChainWallBit.transform.localScale = sc;
			
			if (scorePlate == null) {
				GameObject go = GameObject.Instantiate(GameController.instance.scorePlate_pref);
				scorePlate = go.GetComponent<ScorePlate>();
				// The plate hangs from the middle section by a distance joint. With 7 sections
				// that is index 3, which gets a kinematic body for the joint to attach to.
				int mid = sections_go.Length / 2;
				Rigidbody2D rigid = sections_go[mid].AddComponent<Rigidbody2D>();
				rigid.isKinematic = true;
				
				scorePlate.joint = go.GetComponent<DistanceJoint2D>();
				scorePlate.joint.connectedBody = rigid;
			}
			scorePlate.gameObject.transform.parent = transform.parent;
			int newmid = (sections_go.Length / 2);
			scorePlate.init(chunk, sections_go[newmid].transform.position + new Vector3(0, 0.3f, -2));
		}
	}
	private void Start()
	{
		character = GameController.instance.character;
	}
	private void initLinks()
	{
		for (int n = 0; n < sections_go.Length; n++)
		{
			sections_go[n].transform.position = new Vector3(transform.position.x, transform.position.y - (n + 1) * SECTION_LENGTH, sections_go[n].transform.position.z);
		}
	}
	private void FixedUpdate()
	{
		bool collisions = false;
		for (int s = 0; s < sections_go.Length; s++)
		{
			Vector2 gravityForce = new Vector2(0, -GRAVITY);

			// Velocity moves a tenth of the way toward the gravity vector each tick. From rest
			// with GRAVITY 0.25 the y velocity becomes -0.025, and it levels off at -0.25.
			float targetXVelocity = gravityForce.x - sections[s].velocity.x;
			float targetYVelocity = gravityForce.y - sections[s].velocity.y;
			Section section = sections[s];
			section.velocity += new Vector2(targetXVelocity / 10f, targetYVelocity / 10f);
			// Only even indices are tested against the character, and only within a squared
			// distance of 4, that is 2 units.
			if (checkCollisions && s / 2 == s / 2f)
			{
				Vector2 displacementFromCharacter = new Vector2(sections_go[s].transform.position.x - character.transform.position.x, sections_go[s].transform.position.y - character.transform.position.y);
				float distFromCharacter = displacementFromCharacter.sqrMagnitude;
				if (distFromCharacter < 4f)
				{
					collisions = true;
					section.velocity = character.getVelocityForRope();
					if (s > 0)
					{
                        int m = 0;
						// Earlier even sections get the character's velocity divided by 3 plus 7
						// per step back. From s = 4, section 2 gets a tenth and section 0 a
						// twenty-fourth; odd sections are written back unchanged.
						for (int s2 = s - 1; s2 >= 0; s2--)
						{
							Section section2 = sections[s2];
                            if (s2 / 2 == s2 / 2f)
                            {
                                section2.velocity = character.getVelocityForRope() / (3f + m * 7);
                            }
                            sections[s2] = section2;
							m++;
						}
					}
					// The plate's score is awarded only when it beats the current score, and its
					// text is then tinted white.
					if (scorePlate != null && scorePlate.score > GameController.instance.score)
					{
						GameController.instance.changeScore(scorePlate.score);
						scorePlate.scoreText.setTint(new Color(1f, 1f, 1f, 1f));
						if (GameController.instance.theme == 3 && GameController.instance.totalLoops == 0)
						{
							int checkScoreInLevel = GameController.instance.chunkscores[3];
							if (GameController.instance.scoreInLevel == checkScoreInLevel - 1 || GameController.instance.scoreInLevel == checkScoreInLevel)
							{
								GameController.instance.telephoneTimer = 1;
							}
						}
					}
				}
			}
			// Trial step with last tick's stored velocity, used only to measure stretch; the
			// position is restored before the real move below.
			Vector2 oldPos = sections_go[s].transform.position;
			sections_go[s].transform.position += new Vector3(sections[s].velocity.x, sections[s].velocity.y, 0);
			Vector2 displacement;
			Vector2 otherDisplacement;
			if (s == 0)
			{
				if (attachedItem != null)
				{
					displacement = new Vector2(sections_go[s].transform.position.x - (attachedItem.transform.position.x + attachedItemOffset.x), sections_go[s].transform.position.y - (attachedItem.transform.position.y + attachedItemOffset.y));
				}
				else if (end1.go != null)
				{
					displacement = new Vector2(sections_go[s].transform.position.x - (end1.go.transform.position.x + end1.endOffset.x), sections_go[s].transform.position.y - (end1.go.transform.position.y + end1.endOffset.y));
				}
				else
				{
					displacement = new Vector2(sections_go[s].transform.position.x - transform.position.x, sections_go[s].transform.position.y - transform.position.y);
					
				}

				if (sections_go.Length > 1)
				{
					otherDisplacement = new Vector2(oldPos.x - sections_go[s + 1].transform.position.x, oldPos.y - sections_go[s + 1].transform.position.y);
				}
				else
				{
					otherDisplacement = Vector2.zero;
				}
			}
			else if (s < sections_go.Length - 1)
			{
				displacement = new Vector2(sections_go[s].transform.position.x - sections_go[s - 1].transform.position.x, sections_go[s].transform.position.y - sections_go[s - 1].transform.position.y);
				otherDisplacement = new Vector2(oldPos.x - sections_go[s + 1].transform.position.x, oldPos.y - sections_go[s + 1].transform.position.y);
			}
			else
			{
				displacement = new Vector2(sections_go[s].transform.position.x - sections_go[s - 1].transform.position.x, sections_go[s].transform.position.y - sections_go[s - 1].transform.position.y);
				// The last section is pulled toward the far anchor: the origin shifted right by
				// GAP, or the second end object when one is set.
				otherDisplacement = new Vector2(oldPos.x - (transform.position.x + GAP), oldPos.y - transform.position.y);
				if (end2.go != null)
				{
					otherDisplacement = new Vector2(oldPos.x - (end2.go.transform.position.x + end2.endOffset.x), oldPos.y - (end2.go.transform.position.y + end2.endOffset.y));
				}
			}
			sections_go[s].transform.position = new Vector3(oldPos.x, oldPos.y, sections_go[s].transform.position.z);
			float dispMagnitude = displacement.magnitude;
			float SECTION_DIMENSION = SECTION_LENGTH;

			// Stretch beyond SECTION_LENGTH is cancelled along the link. With length 0.5, a
			// measured 0.7 and SLACK 1, velocity loses 0.2 toward the neighbour.
			if (dispMagnitude > SECTION_DIMENSION)
			{
				displacement.Normalize();
				float diffDist = dispMagnitude - SECTION_DIMENSION;
				section.velocity -= new Vector2(displacement.x * diffDist / SLACK, displacement.y * diffDist / SLACK);
			}
			
			if (GAP > 0f)
			{
				SECTION_DIMENSION = SECTION_LENGTH;
				float dispMagnitude2 = otherDisplacement.magnitude;
				// The last section uses a target length of zero, so it is drawn right onto the far
				// anchor.
				if (s == sections_go.Length - 1)
				{
					SECTION_DIMENSION = 0;
				}
				if (dispMagnitude2 > SECTION_DIMENSION)
				{
					otherDisplacement.Normalize();
					float diffDist2 = dispMagnitude2 - SECTION_DIMENSION;
					section.velocity -= new Vector2(otherDisplacement.x * diffDist2 / SLACK, otherDisplacement.y * diffDist2 / SLACK);
				}

			}
			else if (GAP == 0)
			{
				//dampen when the chain is attached to one object
				if (isGoo)
				{
					// Goo loses 20% of its velocity per tick and other chains lose 6%. A negative
					// GAP gets neither this damping nor the second pull.
					section.velocity *= 0.8f;
				}
				else
				{
					section.velocity *= 0.94f;
				}
			}
			sections_go[s].transform.position += new Vector3(section.velocity.x, section.velocity.y, 0);
			displacement.Normalize();
			// The section turns to lie along the link to its predecessor, with a quarter turn
			// added so its local y axis follows the link.
			float angleToSection = Mathf.Atan2(displacement.y, displacement.x);
			angleToSection += Mathf.PI / 2f;

			sections_go[s].transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, angleToSection * 180 / Mathf.PI));
			sections[s] = section;
		}
		if (collisions)
		{
			collideTimer++;
		}
		else
		{
			collideTimer = 0;
		}
	}
}
