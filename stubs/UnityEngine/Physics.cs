// Plain stand-in of the Unity engine: 2D bodies moved by velocity and gravity, colliders for overlap tests.
using System;
using N = System.Numerics;

namespace UnityEngine
{
	public enum RigidbodyConstraints2D
	{
		None = 0,
		FreezeAll = 7
	}

	/// <summary>
	/// No collision detection: collision messages come only from Engine.SendCollision.
	/// </summary>
	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity;
		public bool isKinematic;
		public float mass = 1;
		public float drag;
		public float angularDrag = 0.05f;
		public float gravityScale = 1;
		public RigidbodyConstraints2D constraints;
		[NonSerialized] Vector2 force;

		public void AddForce(Vector2 f)
		{
			force += f;
		}

		/// <summary>
		/// One step as the engine's solver does it: forces and gravity, then damping, then motion.
		/// Kinematic bodies move by their velocity only.
		/// </summary>
		internal bool moves
		{
			get { return !isKinematic && constraints != RigidbodyConstraints2D.FreezeAll; }
		}

		internal void step(float dt)
		{
			Vector2 f = force;
			force = Vector2.zero;
			if (constraints == RigidbodyConstraints2D.FreezeAll)
			{
				velocity = Vector2.zero;
				angularVelocity = 0;
				return;
			}
			if (!isKinematic)
			{
				velocity += (new Vector2(0, -9.81f) * gravityScale + f / mass) * dt;
				velocity *= 1 / (1 + dt * drag);
				angularVelocity *= 1 / (1 + dt * angularDrag);
			}
			transform.position += (Vector3)(velocity * dt);
			if (angularVelocity != 0)
			{
				transform.rotation = Quaternion.Euler(0, 0, angularVelocity * dt) * transform.rotation;
			}
		}
	}

	public class PhysicsMaterial2D : Object
	{
	}

	/// <summary>
	/// Holds its body at the distance from the connected one, as a rod, after each physics step:
	/// positions and the velocity along the rod are corrected by the bodies' inverse masses.
	/// </summary>
	public sealed class DistanceJoint2D : Behaviour
	{
		public Rigidbody2D connectedBody;
		public float distance = 1;

		internal void solve()
		{
			Rigidbody2D a = GetComponent<Rigidbody2D>();
			Rigidbody2D b = connectedBody;
			if (a == null || b == null || !b.gameObject.activeInHierarchy)
			{
				return;
			}
			Vector2 d = a.transform.position - b.transform.position;
			float length = d.magnitude;
			float wa = a.moves ? 1 / a.mass : 0;
			float wb = b.moves ? 1 / b.mass : 0;
			if (length < 1e-5f || wa + wb == 0)
			{
				return;
			}
			Vector2 n = d / length;
			Vector2 fix = n * ((length - distance) / (wa + wb));
			a.transform.position -= (Vector3)(fix * wa);
			b.transform.position += (Vector3)(fix * wb);
			float along = (a.velocity.x - b.velocity.x) * n.x + (a.velocity.y - b.velocity.y) * n.y;
			a.velocity -= n * (along * wa / (wa + wb));
			b.velocity += n * (along * wb / (wa + wb));
		}
	}

	public class Collision2D
	{
		readonly GameObject other;

		internal Collision2D(GameObject other)
		{
			this.other = other;
		}

		public GameObject gameObject
		{
			get { return other; }
		}

		public Transform transform
		{
			get { return other.transform; }
		}
	}

	/// <summary>
	/// Overlap tests use the real world geometry: boxes and polygons as outlines through the full
	/// transform, circles scaled by the larger axis, as in the engine.
	/// </summary>
	public class Collider2D : Behaviour
	{
		public PhysicsMaterial2D sharedMaterial;

		internal bool live
		{
			get { return !destroyed && enabled && gameObject.live; }
		}

		public bool OverlapPoint(Vector2 point)
		{
			return live && distance(point) <= 0;
		}

		public bool IsTouching(Collider2D other)
		{
			if (!live || !other.live)
			{
				return false;
			}
			if (other is CircleCollider2D c)
			{
				return distance(c.center()) <= c.worldRadius();
			}
			if (this is CircleCollider2D)
			{
				return other.IsTouching(this);
			}
			Vector2[] a = outline(out bool ca);
			Vector2[] b = other.outline(out bool cb);
			for (int i = 0; i + 1 < a.Length + (ca ? 1 : 0); i++)
			{
				for (int j = 0; j + 1 < b.Length + (cb ? 1 : 0); j++)
				{
					if (meet(a[i], a[(i + 1) % a.Length], b[j], b[(j + 1) % b.Length]))
					{
						return true;
					}
				}
			}
			return cb && a.Length > 0 && inside(a[0], b) || ca && b.Length > 0 && inside(b[0], a);
		}

		internal Vector2[] world(params Vector2[] local)
		{
			N.Matrix4x4 m = transform.world();
			return Array.ConvertAll(local, p => (Vector2)Transform.apply(m, p));
		}

		internal virtual Vector2[] outline(out bool closed)
		{
			closed = false;
			return new Vector2[0];
		}

		/// <summary>
		/// Distance from a world point to the collider's area, 0 or less inside.
		/// </summary>
		internal virtual float distance(Vector2 p)
		{
			Vector2[] pts = outline(out bool closed);
			if (closed && inside(p, pts))
			{
				return 0;
			}
			float d = float.MaxValue;
			for (int i = 0; i + 1 < pts.Length + (closed ? 1 : 0); i++)
			{
				d = Math.Min(d, segmentDistance(p, pts[i], pts[(i + 1) % pts.Length]));
			}
			return d;
		}

		static float cross(Vector2 o, Vector2 a, Vector2 b)
		{
			return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
		}

		static float segmentDistance(Vector2 p, Vector2 a, Vector2 b)
		{
			Vector2 ab = b - a;
			float t = ab.sqrMagnitude == 0 ? 0 : Mathf.Clamp01(((p.x - a.x) * ab.x + (p.y - a.y) * ab.y) / ab.sqrMagnitude);
			return (p - (a + ab * t)).magnitude;
		}

		static bool meet(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
		{
			return cross(a1, a2, b1) * cross(a1, a2, b2) < 0 && cross(b1, b2, a1) * cross(b1, b2, a2) < 0
				|| Math.Min(Math.Min(segmentDistance(a1, b1, b2), segmentDistance(a2, b1, b2)), Math.Min(segmentDistance(b1, a1, a2), segmentDistance(b2, a1, a2))) <= 1e-5f;
		}

		static bool inside(Vector2 p, Vector2[] poly)
		{
			bool odd = false;
			for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
			{
				if ((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
				{
					odd = !odd;
				}
			}
			return odd;
		}
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);

		internal override Vector2[] outline(out bool closed)
		{
			closed = true;
			float x = size.x / 2;
			float y = size.y / 2;
			return world(new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y));
		}
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		internal Vector2 center()
		{
			return world(Vector2.zero)[0];
		}

		internal float worldRadius()
		{
			N.Matrix4x4 m = transform.world();
			return radius * Math.Max(new Vector2(m.M11, m.M12).magnitude, new Vector2(m.M21, m.M22).magnitude);
		}

		internal override float distance(Vector2 p)
		{
			return (p - center()).magnitude - worldRadius();
		}
	}

	/// <summary>
	/// A collider along its points: an open line, or a closed outline.
	/// </summary>
	public abstract class PointsCollider2D : Collider2D
	{
		Vector2[] localPoints = new Vector2[0];

		/// <summary>
		/// A copy, both ways.
		/// </summary>
		public Vector2[] points
		{
			get { return (Vector2[])localPoints.Clone(); }
			set { localPoints = (Vector2[])value.Clone(); }
		}

		internal override Vector2[] outline(out bool closed)
		{
			closed = this is PolygonCollider2D;
			return world(localPoints);
		}
	}

	public sealed class EdgeCollider2D : PointsCollider2D
	{
	}

	public sealed class PolygonCollider2D : PointsCollider2D
	{
	}

	public static class Physics2D
	{
		/// <summary>
		/// The first enabled collider of an active object on the mask's layers that overlaps.
		/// </summary>
		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
		{
			foreach (Collider2D c in Engine.colliders)
			{
				if ((layerMask & 1 << c.gameObject.layer) != 0 && c.live && c.distance(point) <= radius)
				{
					return c;
				}
			}
			return null;
		}

		internal static void step()
		{
			foreach (Rigidbody2D body in Engine.bodies.ToArray())
			{
				if (!body.destroyed && body.gameObject.live)
				{
					body.step(0.02f);
				}
			}
			foreach (DistanceJoint2D joint in Engine.joints.ToArray())
			{
				if (!joint.destroyed && joint.enabled && joint.gameObject.live)
				{
					joint.solve();
				}
			}
		}
	}
}
