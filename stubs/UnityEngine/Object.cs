// Plain stand-in of the Unity engine: objects, game objects, components and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	public class Object
	{
		string objectName;
		internal bool destroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		/// <summary>
		/// A destroyed object compares equal to null and converts to false, as in the engine.
		/// </summary>
		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			return ReferenceEquals(a, b) || !a && !b;
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object o)
		{
			return base.Equals(o);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		internal Object copy()
		{
			return (Object)MemberwiseClone();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Engine.clone(original);
		}

		/// <summary>
		/// The object goes at the end of the frame; until then it is still alive.
		/// </summary>
		public static void Destroy(Object o)
		{
			if (o)
			{
				Engine.destroyQueue.Add(o);
			}
		}

		/// <summary>
		/// Works on a root object (or a component of one), as in the engine.
		/// </summary>
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject g = o as GameObject ?? (o as Component)?.gameObject;
			if (g && g.transform.parent == null)
			{
				g.kept = true;
			}
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (GameObject g in Engine.objects)
			{
				if (!g.live)
				{
					continue;
				}
				if (g is T t)
				{
					found.Add(t);
				}
				foreach (Component c in g.components)
				{
					if (c is T k && !c.destroyed)
					{
						found.Add(k);
					}
				}
			}
			return found.ToArray();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] found = FindObjectsOfType<T>();
			return found.Length > 0 ? found[0] : null;
		}
	}

	public sealed class GameObject : Object
	{
		public string tag = "Untagged";
		public int layer;
		public readonly Transform transform;
		internal bool activeFlag = true;
		internal bool kept;
		internal readonly bool asset;
		internal readonly List<Component> components = new List<Component>();

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			asset = Engine.buildingAssets;
			transform = new Transform();
			add(transform);
			Engine.objects.Add(this);
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return activeFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parentTransform)
				{
					if (!t.gameObject.activeFlag)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Not destroyed, not an asset and active in the hierarchy.
		/// </summary>
		internal bool live
		{
			get { return !destroyed && !asset && activeInHierarchy; }
		}

		public bool active
		{
			get { return activeFlag; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			activeFlag = value;
			Engine.awaken(this);
		}

		public bool CompareTag(string t)
		{
			return tag == t;
		}

		internal void add(Component c)
		{
			c.owner = this;
			components.Add(c);
			Engine.register(c);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T t)
				{
					return t;
				}
			}
			return default(T);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parentTransform)
			{
				T found = t.gameObject.GetComponent<T>();
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>
		/// A behaviour added to an active live object outside a scene build gets Awake at once.
		/// </summary>
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			add(c);
			if (c is MonoBehaviour b)
			{
				Engine.awake(b);
			}
			return c;
		}

		public static GameObject Find(string name)
		{
			return Engine.objects.Find(g => g.live && g.name == name);
		}
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject
		{
			get { return owner; }
		}

		public Transform transform
		{
			get { return owner.transform; }
		}

		public override string name
		{
			get { return owner.name; }
			set { owner.name = value; }
		}

		public string tag
		{
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		public T GetComponent<T>()
		{
			return owner.GetComponent<T>();
		}

		public T GetComponentInParent<T>()
		{
			return owner.GetComponentInParent<T>();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;
		[NonSerialized] internal MethodInfo[] messages;

		/// <summary>
		/// Runs the routine to its first yield now; the engine resumes it after Update.
		/// </summary>
		public void StartCoroutine(IEnumerator routine)
		{
			Engine.startRoutine(this, routine);
		}

		public void StartCoroutine(string methodName)
		{
			MethodInfo m = Engine.find(GetType(), methodName);
			if (m != null)
			{
				StartCoroutine((IEnumerator)Engine.invoke(this, m, null));
			}
		}
	}
}
