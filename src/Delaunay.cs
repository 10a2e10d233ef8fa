using UnityEngine;
using System.Collections.Generic;

public class Delaunay
{
	/// <summary>
	/// Greater than 0 when p lies left of a->b (outside a clockwise outline), less than 0 when right.
	/// </summary>
	public static float sign(Vector2 p, Vector2 a, Vector2 b)
	{
		return (p.x - b.x) * (a.y - b.y) - (a.x - b.x) * (p.y - b.y);
	}
	
	/// <summary>
	/// Ear clipping of a simple clockwise outline, concave allowed. Returns clockwise triangles as
	/// indices into outline; collinear points are dropped without a triangle.
	/// </summary>
	public static List<int> triangulate(List<Vector2> outline)
	{
		List<int> triangles = new List<int>();
		List<int> left = new List<int>();
		for(int i = 0; i < outline.Count; i++) left.Add(i);
		
		int failed = 0;
		int k = 0;
		while(left.Count > 2)
		{
			k %= left.Count;
			int ia = left[(k + left.Count - 1) % left.Count];
			int ib = left[k];
			int ic = left[(k + 1) % left.Count];
			Vector2 a = outline[ia];
			Vector2 b = outline[ib];
			Vector2 c = outline[ic];
			float turn = sign(c, a, b);
			if(turn == 0)
			{
				left.RemoveAt(k);
				failed = 0;
				continue;
			}
			// After a full round without an ear (a broken outline), the vertex is clipped anyway.
			bool ear = turn < 0 || failed > left.Count;
			for(int j = 0; ear && failed <= left.Count && j < left.Count; j++)
			{
				int ip = left[j];
				if(ip == ia || ip == ib || ip == ic) continue;
				Vector2 p = outline[ip];
				if(p == a || p == b || p == c) continue;
				if(sign(p, a, b) <= 0 && sign(p, b, c) <= 0 && sign(p, c, a) <= 0) ear = false;
			}
			if(ear)
			{
				triangles.Add(ia);
				triangles.Add(ib);
				triangles.Add(ic);
				left.RemoveAt(k);
				failed = 0;
			}
			else
			{
				k++;
				failed++;
			}
		}
		return triangles;
	}
}
