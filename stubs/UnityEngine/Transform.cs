// Plain stand-in of the Unity engine: the transform hierarchy.
using System.Collections.Generic;
using N = System.Numerics;

namespace UnityEngine
{
	/// <summary>
	/// Local values are stored; world values follow the parent chain (position through the full
	/// matrices, so scale and mirroring count; rotation as the product of the local rotations).
	/// </summary>
	public sealed class Transform : Component
	{
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		internal N.Matrix4x4 world()
		{
			N.Matrix4x4 m = N.Matrix4x4.CreateScale(localScale.x, localScale.y, localScale.z)
				* N.Matrix4x4.CreateFromQuaternion(new N.Quaternion(localRotation.x, localRotation.y, localRotation.z, localRotation.w))
				* N.Matrix4x4.CreateTranslation(localPosition.x, localPosition.y, localPosition.z);
			return parentTransform == null ? m : m * parentTransform.world();
		}

		internal static N.Matrix4x4 inverse(N.Matrix4x4 m)
		{
			N.Matrix4x4.Invert(m, out N.Matrix4x4 r);
			return r;
		}

		internal static Vector3 apply(N.Matrix4x4 m, Vector3 p)
		{
			N.Vector3 v = N.Vector3.Transform(new N.Vector3(p.x, p.y, p.z), m);
			return new Vector3(v.X, v.Y, v.Z);
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : apply(world(), Vector3.zero); }
			set { localPosition = parentTransform == null ? value : apply(inverse(parentTransform.world()), value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			return apply(world(), p);
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			// An index out of range throws the list's ArgumentOutOfRangeException in this stub,
			// whereas Unity throws a UnityException saying the child is out of bounds.
			return children[index];
		}

		/// <summary>
		/// Setting the parent keeps the world position, rotation and scale.
		/// </summary>
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (!ReferenceEquals(value, parentTransform))
				{
					reparent(value);
					Engine.awaken(gameObject);
				}
			}
		}

		internal void reparent(Transform p)
		{
			N.Matrix4x4 w = world();
			Quaternion r = rotation;
			parentTransform?.children.Remove(this);
			parentTransform = p;
			p?.children.Add(this);
			N.Matrix4x4 local = p == null ? w : w * inverse(p.world());
			localPosition = new Vector3(local.M41, local.M42, local.M43);
			localRotation = p == null ? r : Quaternion.Inverse(p.rotation) * r;
			Quaternion back = Quaternion.Inverse(localRotation);
			N.Matrix4x4 s = local * N.Matrix4x4.CreateFromQuaternion(new N.Quaternion(back.x, back.y, back.z, back.w));
			localScale = new Vector3(s.M11, s.M22, s.M33);
		}
	}
}
