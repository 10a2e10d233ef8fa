using UnityEngine;

/// <summary>
/// A spike in a sheath on a wall's edge. While the wall swells (shape.inflateTimer > 0) the spike
/// is out: its sprite slides 1.2 units along the item's local up and the sheath's collider is on
/// and kills the hero; when the wall rests it slides back in and the collider is off.
/// </summary>
public class HiddenSpike : AttachedItem
{
	public GameObject spike;

	const float LENGTH = 1.2f;

	BoxCollider2D col;
	Vector3 hiddenPos;
	float offset;

	public static HiddenSpike create(float x, float y, float rotation, Chunk chunk, Shape shape)
	{
		return (HiddenSpike)AttachedItem.create(x, y, rotation, chunk, shape, GameController.instance.spike_sheath_pref);
	}

	public override void Start()
	{
		base.Start();
		col = GetComponent<BoxCollider2D>();
		col.enabled = false;
		hiddenPos = spike.transform.localPosition;
	}

	public override void FixedUpdate()
	{
		base.FixedUpdate();
		bool isOut = shape.inflateTimer > 0;
		col.enabled = isOut;
		// Out in 3 steps, back in 8.
		offset += isOut ? LENGTH / 3 : -LENGTH / 8;
		offset = offset > LENGTH ? LENGTH : offset < 0 ? 0 : offset;
		spike.transform.localPosition = hiddenPos + new Vector3(0f, offset, 0f);
	}

	void OnCollisionEnter2D(Collision2D coll)
	{
		if (coll.gameObject.tag == "Player")
		{
			GameController.instance.character.die();
		}
	}
}
