/*
 * Keeps a box collider aligned with the shape edge nearest to the character or beard so that edge
 * can push back. Each physics tick it finds the source object and disables the collider when the
 * shape's chunk is not current or the source is more than 4 units outside the shape's bounds.
 * Otherwise it snaps the collider onto the nearest contour segment. While the player is holding
 * and the segment has not changed, a character collider instead becomes a moving body driven
 * toward the inflated edge. The two vertices of that edge are then published as softVertex1 and
 * softVertex2, which otherwise read -1.
 */
using UnityEngine;

public class PushCollider : MonoBehaviour
{
	public GameObject coll;
	public Transform point1;
	public Transform point2;
	private GameObject sourceObject;
	public enum SOURCE
	{
		CHARACTER,
		BEARD,
		BALL
	}
	public SOURCE source;
	public Shape shape;
	private int oldSegment = -1;
	public int softVertex1;
	public int softVertex2;
	public int contourPt1;
	public int contourPt2;
	private Rigidbody2D body;
	// Use this for initialization
	public void init(Shape _shape, SOURCE _source, GameObject _sourceObject = null)
	{
		shape = _shape;
		source = _source;
		// Beard colliders go on the beard wall layer with a fixed width and get no Rigidbody2D, so
		// every body access below is limited to non-beard sources.
		if (source == SOURCE.BEARD)
		{
			int wallLayer = LayerMask.NameToLayer("Wall for beard");
			gameObject.layer = wallLayer;
			coll.layer = wallLayer;
			Vector3 localScale = transform.localScale;
			localScale.x = 2.2f;
			transform.localScale = localScale;
		}
		else
		{
			body = gameObject.AddComponent<Rigidbody2D>();
			body.mass = 1f;
			body.drag = 0f;
			body.angularDrag = 0.05f;
			body.gravityScale = 0f;
			body.isKinematic = true;
		}
		sourceObject = _sourceObject;
	}
	void FixedUpdate()
	{
		if (sourceObject == null)
		{
			if (source == SOURCE.CHARACTER)
			{
				sourceObject = GameController.instance.character.gameObject;
			}
			if (source == SOURCE.BEARD)
			{
				if (GameController.instance.character.beard == null)
				{
					return;
				}
				sourceObject = GameController.instance.character.beard.nodes[1];
			}
		}
		// A ball source is handled as a character from its first tick onward.
		if (source == SOURCE.BALL)
		{
			source = SOURCE.CHARACTER;
		}
		
		if (GameController.instance.chunks[GameController.instance.currentChunk] != shape.chunk)
		{
			coll.GetComponent<BoxCollider2D>().enabled = false;
			softVertex1 = -1;
			softVertex2 = -1;
			if (source == SOURCE.CHARACTER)
			{
				body.isKinematic = true;
			}
			return;
		}
		float farAwayDistance = 4f;
		if (sourceObject.transform.position.x < shape.xLowest + shape.chunk.transform.position.x - farAwayDistance || sourceObject.transform.position.y < shape.yLowest + shape.chunk.transform.position.y - farAwayDistance || sourceObject.transform.position.x > shape.xHighest + shape.chunk.transform.position.x + farAwayDistance | sourceObject.transform.position.y > shape.yHighest + shape.chunk.transform.position.y + farAwayDistance)
		{
			coll.GetComponent<BoxCollider2D>().enabled = false;
			softVertex1 = -1;
			softVertex2 = -1;
			if (source == SOURCE.CHARACTER)
			{
				body.isKinematic = true;
			}
			return;
		}
		if (!coll.GetComponent<BoxCollider2D>().enabled)
		{
			coll.GetComponent<BoxCollider2D>().enabled = true;
		}
		int segment = 0;
		Vector2 normal = Vector2.zero;
		Vector2 closestPoint = Vector2.zero;
		float dist = shape.minimumDistanceToAnEdge(new Vector2(sourceObject.transform.position.x - shape.transform.position.x, sourceObject.transform.position.y - shape.transform.position.y), ref normal, ref segment, ref closestPoint);
		bool hard = false;
		if (GameController.instance.holding)
		{
			hard = true;
		}
		bool changedScale = false;
		// A new nearest segment always takes the snapping path for one tick and resizes a
		// character collider.
		if (segment != oldSegment)
		{
			oldSegment = segment;
			hard = false;
			changedScale = true;
		}
		contourPt1 = segment;
		// The end point wraps to the first contour point after the last segment.
		contourPt2 = (segment + 1) % shape.contours.Count;
		int pt1 = shape.contourIndexes[contourPt1];
		int pt2 = shape.contourIndexes[contourPt2];
		Vector2 diff = shape.vertices2D[pt2] - shape.vertices2D[pt1];
		softVertex1 = -1;
		softVertex2 = -1;
		// Beard colliders always snap, and to the closest point rather than the segment midpoint.
		if (!hard || source == SOURCE.BEARD)
		{
			if (source == SOURCE.CHARACTER)
			{
				transform.localPosition = new Vector3((shape.vertices2D[pt1].x + shape.vertices2D[pt2].x) / 2f, (shape.vertices2D[pt1].y + shape.vertices2D[pt2].y) / 2f, -2f);
			}
			if (source == SOURCE.BEARD)
			{
				transform.localPosition = closestPoint;
			}
			if (source == SOURCE.CHARACTER)
			{
				body.isKinematic = true;
			}
			float ang = Mathf.Atan2(diff.y, diff.x);
			float deg = ang * 180 / Mathf.PI;
			transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, deg));
		}
		else
		{
			body.isKinematic = false;
			Vector3 target = new Vector3((shape.inflatedVertices[pt1].x + shape.inflatedVertices[pt2].x) / 2f, (shape.inflatedVertices[pt1].y + shape.inflatedVertices[pt2].y) / 2f, -2f);
			// Velocity is eight times the offset to the target, so a target 0.5 units away gives
			// speed 4. The spin rate follows the shortest angle to the edge.
			body.velocity = (target - transform.localPosition) * 8f;

			Vector2 diff2 = shape.inflatedVertices[pt2] - shape.inflatedVertices[pt1];
			float ang2 = Mathf.Atan2(diff2.y, diff2.x);
			float dAng = Shape.minimumAngle(ang2 - (transform.localRotation.eulerAngles.z * Mathf.PI / 180f));
			body.angularVelocity = dAng * 2000f;
			softVertex1 = pt1;
			softVertex2 = pt2;
		}
		if (source == SOURCE.CHARACTER && changedScale)
		{
			Vector3 localScale = transform.localScale;
			localScale.x = diff.magnitude;
			transform.localScale = localScale;
		}
	}
}
