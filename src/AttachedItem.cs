/*
 * Keeps an object pinned to one edge of a Shape's contour while the shape deforms. attach picks
 * the nearest edge and stores its vertex indices, the fraction along it and the offset from it.
 * Each FixedUpdate then rebuilds the position and, optionally, the rotation from the current
 * vertices, and sets inflateValue. create builds or instantiates the object, places it in a chunk
 * and adds it to the chunk's attachedItems, and Start then calls attach.
 */
using UnityEngine;

public class AttachedItem : MonoBehaviour {
	public Shape shape;
	public bool repositionOnEdge;
	public bool fixedY;
	public bool constantDist;
	int indexContourV1;
	int indexContourV2;
	public float distanceToEdge;
	float alongV1V2;
	public float depth;
	public float inflateValue;
	public float startRotation;
	bool attached;
	public Chunk chunk;
	public bool autoRotation = true;
	public bool inside = true;

	public static AttachedItem create(float x, float y, float rotation, Chunk chunk, Shape shape, GameObject pref, bool autoRotation = true)
	{
		GameObject concrete;
		if(pref!=null)
		{
			concrete = Instantiate(pref);
		}
		else
		{
			concrete = new GameObject();
			concrete.name = "empty attached obj";
			concrete.AddComponent<AttachedItem>();
		}
		
		concrete.GetComponent<AttachedItem>().chunk = chunk;
		concrete.GetComponent<AttachedItem>().shape = shape;
		concrete.transform.parent = chunk.gameObject.transform;
		concrete.transform.localPosition = new Vector3(x, y, 0);
		if(autoRotation)
		{
			concrete.GetComponent<AttachedItem>().startRotation = 0;
		}
		else
		{
			concrete.GetComponent<AttachedItem>().startRotation = rotation-90;
		}
		
		concrete.transform.localRotation = Quaternion.Euler (new Vector3(0, 0, rotation));
		
		chunk.attachedItems.Add(concrete.GetComponent<AttachedItem>());
		
		return concrete.GetComponent<AttachedItem>();
	}
	
	public virtual void Start () {
		attach(shape);
	}
	
	public virtual void FixedUpdate () {
		if(!attached)
		{
			return;
		}
		Vector2 v1v2 = shape.vertices2D[shape.contourIndexes[indexContourV1]] - shape.vertices2D[shape.contourIndexes[indexContourV2]];
		// Equals v1 + (v2-v1)*alongV1V2, so an alongV1V2 of 0.25 puts the point a quarter of the
		// way from v1 to v2.
		Vector2 positionV1V2 = shape.vertices2D[shape.contourIndexes[indexContourV1]] - v1v2*alongV1V2;
		// Perpendicular to the edge; inside adds it, otherwise the offset goes the opposite way.
		Vector2 normalV1V2 = new Vector2(-v1v2.y, v1v2.x);
		normalV1V2.Normalize();
		if(inside)
		{
			positionV1V2 = positionV1V2 + normalV1V2*distanceToEdge;
		}
		else
		{
			positionV1V2 = positionV1V2 + -normalV1V2*distanceToEdge;
		}
		
		if(fixedY)
		{
			transform.localPosition = new Vector3(positionV1V2.x, transform.localPosition.y, depth);
		}
		else
		{
			transform.localPosition = new Vector3(positionV1V2.x, positionV1V2.y, depth);
		}
		
		if(autoRotation) {
			float angle = Mathf.Atan2(v1v2.y, v1v2.x);
			// v1v2 points from v2 to v1, so adding 180 degrees turns the object to the v1-to-v2
			// direction.
			transform.localRotation = Quaternion.Euler (new Vector3(0, 0, startRotation+angle*180/(Mathf.PI)+180));
		}
		
		float inflateV1V2 = (shape.inflatedVertices[shape.contourIndexes[indexContourV1]]-shape.deflatedVertices[shape.contourIndexes[indexContourV1]]).magnitude 
						  + (shape.inflatedVertices[shape.contourIndexes[indexContourV2]]-shape.deflatedVertices[shape.contourIndexes[indexContourV2]]).magnitude;
		inflateV1V2 = inflateV1V2/2;
		
		float inflateV1V2pos = (shape.vertices2D[shape.contourIndexes[indexContourV1]]-shape.deflatedVertices[shape.contourIndexes[indexContourV1]]).magnitude 
							 + (shape.vertices2D[shape.contourIndexes[indexContourV2]]-shape.deflatedVertices[shape.contourIndexes[indexContourV2]]).magnitude;
		inflateV1V2pos = inflateV1V2pos/2;
		
		// Ratio of how far the edge's vertices now sit from their deflated positions to the full
		// inflated distance: 0 when deflated, 1 when fully inflated, so 1.5 out of 3 gives 0.5.
		inflateValue = inflateV1V2pos/inflateV1V2;
	}

	public virtual void attach(Shape _shape)
	{
		shape = _shape;
		// Reparenting first puts localPosition in the shape's frame, the same frame the vertex
		// positions are compared in below.
		transform.parent = shape.transform;
		
		Vector2 pos = new Vector2(transform.localPosition.x, transform.localPosition.y);
		
		float minDist = 10000;
		int minIndex = 0;
		// Treats contours.Count as the edge count; the modulo adds the closing edge from the last
		// vertex back to the first.
		for(int i=0; i<shape.contours.Count; i++)
		{
			float dist = Shape.distPointToLine(pos, shape.vertices2D[shape.contourIndexes[i]], shape.vertices2D[shape.contourIndexes[(i+1)%shape.contours.Count]], false);
			if(dist<minDist)
			{
				minDist = dist;
				minIndex = i;
			}
		}
		indexContourV1 = minIndex;
		indexContourV2 = (minIndex+1)%shape.contours.Count;
		
		Vector2 v1 = shape.vertices2D[shape.contourIndexes[minIndex]];
		Vector2 v2 = shape.vertices2D[shape.contourIndexes[(minIndex+1)%shape.contours.Count]];
		
		Vector2 closest = Shape.closestPointToLine(pos, v1, v2, false);
		
		alongV1V2 = (v1-closest).magnitude/(v2-v1).magnitude;
		
		if(repositionOnEdge)
		{
			distanceToEdge = 0;
		}
		else
		{
			if(constantDist)
			{
				distanceToEdge = 3.4f;
			}
			else
			{
				distanceToEdge = (pos-closest).magnitude;
				
				// A positive Delaunay.sign sets inside to false, which makes FixedUpdate offset
				// along the negative normal instead.
				if(Delaunay.sign(pos, v1, v2)>0)
				{
					inside = false;
				}
				else
				{
					inside = true;
				}
			}
		}
		
		attached = true;
	}
	
	public void detach()
	{
		// FixedUpdate stops moving the object, but the stored edge data is kept.
		attached = false;
	}
}
