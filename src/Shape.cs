using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A wall of a chunk: a clockwise outline (local to the chunk) that swells while the player holds
/// and relaxes when he lets go, drawn as a mesh with pooled border and outline pieces on its edges.
/// </summary>
public class Shape : MonoBehaviour
{
	public const float SWELL_DISTANCE = 2f;
	public const float SWELL_STEP = 0.1f;
	public const float TILE_PROXIMITY = 1.5f;
	public const float TEXTURE_UNITS = 10f;
	
	public Chunk chunk;
	public List<Vector2> vertices2D;
	public List<Vector2> deflatedVertices;
	public List<Vector2> inflatedVertices;
	public List<int> indexes;
	public List<Vector2> contours;
	public List<int> contourIndexes;
	public bool inflateAroundCenter;
	public int inflateTimer;
	public PushCollider pushCollider;
	public float xLowest;
	public float yLowest;
	public float xHighest;
	public float yHighest;
	
	bool canSwell;
	float[] swell;
	Mesh mesh;
	PolygonCollider2D polygon;
	GameObject[] borderPieces;
	GameObject[] outlinePieces;
	bool[] covered;
	bool piecesShown;
	
	public void create(List<Vector2> vertices, Chunk chunk, bool inflateAroundCenter, bool canSwell)
	{
		List<int> contour = new List<int>();
		for(int i = 0; i < vertices.Count; i++) contour.Add(i);
		create(vertices, Delaunay.triangulate(vertices), contour, chunk, inflateAroundCenter, canSwell);
	}
	
	public void create(List<Vector2> vertices, List<int> triangleIndexes, List<int> contourIndexes, Chunk chunk, bool inflateAroundCenter)
	{
		create(vertices, triangleIndexes, contourIndexes, chunk, inflateAroundCenter, true);
	}
	
	void create(List<Vector2> vertices, List<int> triangleIndexes, List<int> _contourIndexes, Chunk _chunk, bool _inflateAroundCenter, bool _canSwell)
	{
		// Setting the parent keeps the world position, so the shape is put back on its chunk's origin.
		transform.localPosition = Vector3.zero;
		chunk = _chunk;
		inflateAroundCenter = _inflateAroundCenter;
		canSwell = _canSwell;
		indexes = triangleIndexes;
		contourIndexes = _contourIndexes;
		deflatedVertices = new List<Vector2>(vertices);
		vertices2D = new List<Vector2>(vertices);
		contours = new List<Vector2>();
		for(int i = 0; i < contourIndexes.Count; i++) contours.Add(vertices[contourIndexes[i]]);
		swell = new float[vertices.Count];
		
		xLowest = yLowest = float.MaxValue;
		xHighest = yHighest = float.MinValue;
		Vector2 center = Vector2.zero;
		for(int i = 0; i < vertices.Count; i++)
		{
			xLowest = Mathf.Min(xLowest, vertices[i].x);
			yLowest = Mathf.Min(yLowest, vertices[i].y);
			xHighest = Mathf.Max(xHighest, vertices[i].x);
			yHighest = Mathf.Max(yHighest, vertices[i].y);
			center += vertices[i] / vertices.Count;
		}
		
		// Around the centre every vertex moves out; otherwise the outline's vertices move along the
		// mean outward normal of their two edges. Vertices on the chunk's top or bottom edge stay.
		inflatedVertices = new List<Vector2>(vertices);
		for(int i = 0; canSwell && i < vertices.Count; i++)
		{
			if(inflateAroundCenter && !pinned(vertices[i])) inflatedVertices[i] = vertices[i] + (vertices[i] - center).normalized * SWELL_DISTANCE;
		}
		for(int i = 0; canSwell && !inflateAroundCenter && i < contours.Count; i++)
		{
			Vector2 prev = contours[(i + contours.Count - 1) % contours.Count];
			Vector2 next = contours[(i + 1) % contours.Count];
			Vector2 normal = outwardNormal(prev, contours[i]) + outwardNormal(contours[i], next);
			if(normal.sqrMagnitude < 0.0001f) normal = outwardNormal(prev, contours[i]);
			if(!pinned(contours[i])) inflatedVertices[contourIndexes[i]] = contours[i] + normal.normalized * SWELL_DISTANCE;
		}
		
		MeshFilter filter = gameObject.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
		meshRenderer.sharedMaterial = GameController.instance.shapeMaterial;
		mesh = new Mesh();
		Vector2[] uv = new Vector2[vertices.Count];
		for(int i = 0; i < vertices.Count; i++) uv[i] = new Vector2((vertices[i].x - xLowest) / Mathf.Max(xHighest - xLowest, 0.01f), (vertices[i].y - yLowest) / Mathf.Max(yHighest - yLowest, 0.01f));
		polygon = gameObject.AddComponent<PolygonCollider2D>();
		updateGeometry();
		mesh.triangles = indexes.ToArray();
		mesh.uv = uv;
		filter.mesh = mesh;
		setMainTextureScale();
		
		for(int i = 0; i < 2; i++)
		{
			GameObject obj = Instantiate(GameController.instance.pushCollider_pref);
			obj.transform.parent = transform;
			obj.transform.localPosition = new Vector3(0, 0, -2);
			PushCollider push = obj.GetComponent<PushCollider>();
			if(i == 0) pushCollider = push;
			push.init(this, i == 0 ? PushCollider.SOURCE.CHARACTER : PushCollider.SOURCE.BEARD);
		}
		
		borderPieces = new GameObject[contours.Count];
		outlinePieces = new GameObject[contours.Count];
		covered = new bool[contours.Count];
		showPieces();
	}
	
	bool pinned(Vector2 v)
	{
		return Mathf.Abs(v.y) < 0.05f || Mathf.Abs(v.y + chunk.top) < 0.05f;
	}
	
	static Vector2 outwardNormal(Vector2 a, Vector2 b)
	{
		return new Vector2(a.y - b.y, b.x - a.x).normalized;
	}
	
	void FixedUpdate()
	{
		if(!piecesShown) showPieces();
		bool holding = GameController.instance.holding;
		if(holding) inflateTimer++;
		else inflateTimer = 0;
		
		// Each vertex runs its own swell amount from 0 (deflated) to 1 (inflated); the two vertices
		// under the hero's push collider swell at half speed.
		bool moved = false;
		for(int i = 0; i < vertices2D.Count; i++)
		{
			float step = SWELL_STEP;
			if(holding && pushCollider != null && (i == pushCollider.softVertex1 || i == pushCollider.softVertex2)) step /= 2;
			float amount = holding ? Mathf.Min(swell[i] + step, 1) : Mathf.Max(swell[i] - step, 0);
			if(amount == swell[i]) continue;
			swell[i] = amount;
			vertices2D[i] = deflatedVertices[i] + (inflatedVertices[i] - deflatedVertices[i]) * amount;
			moved = true;
		}
		if(moved) updateGeometry();
	}
	
	void updateGeometry()
	{
		Vector3[] meshVertices = new Vector3[vertices2D.Count];
		for(int i = 0; i < vertices2D.Count; i++) meshVertices[i] = new Vector3(vertices2D[i].x, vertices2D[i].y, GameController.DEPTH_SHAPE);
		mesh.vertices = meshVertices;
		Vector2[] points = new Vector2[contourIndexes.Count];
		for(int i = 0; i < points.Length; i++) points[i] = vertices2D[contourIndexes[i]];
		polygon.points = points;
		placePieces();
	}
	
	/// <summary>
	/// Border pool index for an edge: stone (0) on a wall that cannot swell, else by the way its
	/// outward normal faces: top (1), side (2) or bottom (3).
	/// </summary>
	int borderType(int edge)
	{
		if(!canSwell) return 0;
		float ny = outwardNormal(contours[edge], contours[(edge + 1) % contours.Count]).y;
		if(ny > 0.7f) return 1;
		if(ny < -0.7f) return 3;
		return 2;
	}
	
	void showPieces()
	{
		piecesShown = true;
		Particles particles = Particles.getSharedInstance();
		for(int i = 0; i < contours.Count; i++)
		{
			if(covered[i]) continue;
			if(borderPieces[i] == null) borderPieces[i] = particles.showParticle(particles.borders, borderType(i), Vector3.zero);
			if(outlinePieces[i] == null) outlinePieces[i] = particles.showParticle(particles.outlines, 0, Vector3.zero);
		}
		placePieces();
	}
	
	void placePieces()
	{
		for(int i = 0; borderPieces != null && i < contours.Count; i++)
		{
			Vector2 a = vertices2D[contourIndexes[i]];
			Vector2 edge = vertices2D[contourIndexes[(i + 1) % contours.Count]] - a;
			Quaternion rotation = Quaternion.Euler(0, 0, Mathf.Atan2(edge.y, edge.x) * 180 / Mathf.PI);
			placePiece(borderPieces[i], a, rotation, edge.magnitude, GameController.DEPTH_SHAPE - 0.1f);
			placePiece(outlinePieces[i], a, rotation, edge.magnitude, GameController.DEPTH_SHAPE - 0.2f);
		}
	}
	
	void placePiece(GameObject piece, Vector2 start, Quaternion rotation, float length, float depth)
	{
		if(piece == null) return;
		piece.transform.position = new Vector3(transform.position.x + start.x, transform.position.y + start.y, depth);
		piece.transform.rotation = rotation;
		Vector3 scale = piece.transform.localScale;
		scale.x = length;
		piece.transform.localScale = scale;
	}
	
	void hidePieces(bool coveredOnly)
	{
		for(int i = 0; i < contours.Count; i++)
		{
			if(coveredOnly && !covered[i]) continue;
			if(borderPieces[i] != null) Particles.instance.hideParticle(borderPieces[i]);
			if(outlinePieces[i] != null) Particles.instance.hideParticle(outlinePieces[i]);
			borderPieces[i] = null;
			outlinePieces[i] = null;
		}
	}
	
	public void switchOff()
	{
		hidePieces(false);
		piecesShown = false;
	}
	
	/// <summary>
	/// Drops for good the pieces of edges within TILE_PROXIMITY of a point of a tile of the chunk.
	/// </summary>
	public void checkTilesProximity()
	{
		for(int i = 0; i < contours.Count; i++)
		{
			for(int t = 0; t < chunk.tiles.Count; t++)
			{
				for(int p = 0; p < chunk.tiles[t].points.Length; p++)
				{
					Vector3 point = chunk.tiles[t].transform.TransformPoint(chunk.tiles[t].points[p]) - transform.position;
					if(distPointToLine(point, contours[i], contours[(i + 1) % contours.Count], false) < TILE_PROXIMITY) covered[i] = true;
				}
			}
		}
		hidePieces(true);
	}
	
	public void setMainTextureScale()
	{
		GameController.instance.shapeMaterial.mainTextureScale = new Vector2((xHighest - xLowest) / TEXTURE_UNITS, (yHighest - yLowest) / TEXTURE_UNITS);
	}
	
	/// <summary>
	/// Distance from p to the line through a and b, or with segmentLine false to the segment a-b.
	/// </summary>
	public static float distPointToLine(Vector2 p, Vector2 a, Vector2 b, bool segmentLine = true)
	{
		return (p - closestPointToLine(p, a, b, segmentLine)).magnitude;
	}
	
	/// <summary>
	/// Closest point to p on the line through a and b, or with segmentLine false on the segment a-b.
	/// </summary>
	public static Vector2 closestPointToLine(Vector2 p, Vector2 a, Vector2 b, bool segmentLine = true)
	{
		Vector2 ab = b - a;
		if(ab.sqrMagnitude == 0) return a;
		float t = dotProd(p - a, ab) / ab.sqrMagnitude;
		if(!segmentLine) t = Mathf.Clamp01(t);
		return a + ab * t;
	}
	
	public static float dotProd(Vector2 a, Vector2 b)
	{
		return a.x * b.x + a.y * b.y;
	}
	
	public static float minimumAngle(float a)
	{
		while(a < -Mathf.PI) a += 2 * Mathf.PI;
		while(a > Mathf.PI) a -= 2 * Mathf.PI;
		return a;
	}
	
	/// <summary>
	/// Distance from p (local) to the nearest edge of the current outline; segment is the contour
	/// index of the edge's first point, normal its outward normal.
	/// </summary>
	public float minimumDistanceToAnEdge(Vector2 p, ref Vector2 normal, ref int segment, ref Vector2 closestPoint)
	{
		float minDist = float.MaxValue;
		for(int i = 0; i < contourIndexes.Count; i++)
		{
			Vector2 a = vertices2D[contourIndexes[i]];
			Vector2 b = vertices2D[contourIndexes[(i + 1) % contourIndexes.Count]];
			Vector2 closest = closestPointToLine(p, a, b, false);
			float dist = (p - closest).magnitude;
			if(dist < minDist)
			{
				minDist = dist;
				segment = i;
				closestPoint = closest;
				normal = outwardNormal(a, b);
			}
		}
		return minDist;
	}
}
