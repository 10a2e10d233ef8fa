// Plain stand-in of the Unity engine: the host-facing Engine (not part of Unity) that loads scenes, runs frames and clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Drives what the engine does: scene loads, the frame loop, messages by reflection, coroutines,
	/// end-of-frame destroys, cloning, and the host's input.
	/// </summary>
	public static class Engine
	{
		/// <summary>
		/// While true every new object is an asset (a prefab): no messages, not found, kept by scene loads.
		/// </summary>
		public static bool buildingAssets;
		public static int frame;
		public static string scene;
		public static List<string> log = new List<string>();
		public static Vector3 mousePosition;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Collider2D> colliders = new List<Collider2D>();
		internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
		internal static readonly List<Camera> cameras = new List<Camera>();
		internal static readonly List<DistanceJoint2D> joints = new List<DistanceJoint2D>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		internal static readonly bool[] mouseHeld = new bool[3];
		internal static readonly bool[] mouseDown = new bool[3];
		internal static readonly bool[] mouseUp = new bool[3];
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		static readonly bool[] mouseWanted = new bool[3];
		static HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<Routine> routines = new List<Routine>();
		static readonly List<AsyncOperation> loadOperations = new List<AsyncOperation>();
		static string pendingLoad;
		static bool building;
		static bool inFrame;

		static readonly string[] MESSAGES = { "Awake", "Start", "FixedUpdate", "Update", "OnGUI" };
		const int AWAKE = 0, START = 1, FIXED_UPDATE = 2, UPDATE = 3, ON_GUI = 4;
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static readonly Dictionary<Type, MethodInfo[]> messageTables = new Dictionary<Type, MethodInfo[]>();
		static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();

		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public int frame;
		}

		public static void Print(string line)
		{
			Console.WriteLine(line);
			log.Add(line);
		}

		public static void RegisterScene(string name, Action build)
		{
			scenes[name] = build;
		}

		public static void RegisterResource(string path, Object asset)
		{
			resources[path] = asset;
		}

		/// <summary>
		/// Destroys every object, forgets scenes, resources and pending loads, and puts time, input,
		/// screen and platform back; PlayerPrefs are read again from their file.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject g in objects)
			{
				g.destroyed = true;
				g.components.ForEach(c => c.destroyed = true);
			}
			objects.Clear();
			behaviours.Clear();
			colliders.Clear();
			bodies.Clear();
			cameras.Clear();
			joints.Clear();
			destroyQueue.Clear();
			routines.Clear();
			scenes.Clear();
			resources.Clear();
			loadOperations.Clear();
			pendingLoad = null;
			building = false;
			buildingAssets = false;
			frame = 0;
			scene = null;
			log.Clear();
			Time.timeScale = 1;
			Array.Clear(mouseHeld);
			Array.Clear(mouseDown);
			Array.Clear(mouseUp);
			Array.Clear(mouseWanted);
			keysDown.Clear();
			keysPressed.Clear();
			mousePosition = Vector3.zero;
			Screen.width = 640;
			Screen.height = 1136;
			Application.platform = RuntimePlatform.Android;
			GUI.lastLabel = null;
			PlayerPrefs.reload();
		}

		public static void SetMouseButton(int button, bool down)
		{
			mouseWanted[button] = down;
		}

		public static void PressKey(KeyCode key)
		{
			keysPressed.Add(key);
		}

		/// <summary>
		/// Destroys every scene object not kept by DontDestroyOnLoad, runs the builder, then sends
		/// Awake to the new active components. An unknown name logs an error and loads nothing.
		/// </summary>
		public static void LoadScene(string name)
		{
			if (!requestLoad(name, null))
			{
				return;
			}
			pendingLoad = null;
			foreach (GameObject g in objects.ToArray())
			{
				if (!g.destroyed && !g.asset && !g.kept && g.transform.parent == null)
				{
					destroyNow(g);
				}
			}
			prune();
			scene = name;
			building = true;
			try
			{
				scenes[name]();
			}
			finally
			{
				building = false;
			}
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				awake(b);
			}
			Print("[scene] " + name);
			// Copies that removed themselves in Awake are gone before the scene's first frame.
			flushDestroys();
			loadOperations.ForEach(op => op.isDone = true);
			loadOperations.Clear();
		}

		internal static bool requestLoad(string name, AsyncOperation op)
		{
			if (!scenes.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return false;
			}
			pendingLoad = name;
			if (op != null)
			{
				loadOperations.Add(op);
			}
			return true;
		}

		/// <summary>
		/// One frame: Starts, FixedUpdate and a physics step (both skipped while Time.timeScale is
		/// 0), Starts, Update, coroutines, OnGUI, then the frame's destroys and a requested scene load.
		/// </summary>
		public static void Frame()
		{
			inFrame = true;
			for (int i = 0; i < 3; i++)
			{
				mouseDown[i] = mouseWanted[i] && !mouseHeld[i];
				mouseUp[i] = !mouseWanted[i] && mouseHeld[i];
				mouseHeld[i] = mouseWanted[i];
			}
			keysDown = keysPressed;
			keysPressed = new HashSet<KeyCode>();
			if (Time.timeScale != 0)
			{
				starts();
				send(FIXED_UPDATE);
				Physics2D.step();
			}
			starts();
			send(UPDATE);
			runRoutines();
			send(ON_GUI);
			flushDestroys();
			if (pendingLoad != null)
			{
				LoadScene(pendingLoad);
			}
			prune();
			inFrame = false;
			frame++;
		}

		public static void ApplicationPause(bool paused)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (b.enabled && b.awoken && alive(b))
				{
					call(b, "OnApplicationPause", paused);
				}
			}
		}

		/// <summary>
		/// Sends OnCollisionEnter2D, OnCollisionStay2D or OnCollisionExit2D with other as the
		/// collision's object to every enabled behaviour on target.
		/// </summary>
		public static void SendCollision(GameObject target, GameObject other, string message)
		{
			Collision2D collision = new Collision2D(other);
			foreach (Component c in target.components.ToArray())
			{
				if (c is MonoBehaviour b && b.enabled && alive(b))
				{
					call(b, message, collision);
				}
			}
		}

		internal static bool alive(MonoBehaviour b)
		{
			return !b.destroyed && b.gameObject.live;
		}

		internal static void register(Component c)
		{
			switch (c)
			{
				case MonoBehaviour b:
					if (!messageTables.TryGetValue(b.GetType(), out b.messages))
					{
						b.messages = messageTables[b.GetType()] = MESSAGES.Select(m => find(b.GetType(), m)).ToArray();
					}
					behaviours.Add(b);
					break;
				case Collider2D collider:
					colliders.Add(collider);
					break;
				case Rigidbody2D body:
					bodies.Add(body);
					break;
				case Camera camera:
					cameras.Add(camera);
					break;
				case DistanceJoint2D joint:
					joints.Add(joint);
					break;
			}
		}

		/// <summary>
		/// The game's own method of that name, private ones included; the most derived declaration wins.
		/// </summary>
		internal static MethodInfo find(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo m))
			{
				return m;
			}
			for (Type t = type; m == null && t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
			{
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
			}
			return methods[(type, name)] = m;
		}

		/// <summary>
		/// An exception is logged as an error and the frame goes on, as in the engine.
		/// </summary>
		internal static object invoke(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				logException(e);
				return null;
			}
		}

		static void logException(Exception e)
		{
			Print("[error] " + e.GetType().Name + ": " + e.Message + " " + (e.StackTrace ?? "").Split('\n')[0].Trim());
		}

		internal static void call(MonoBehaviour b, string name, object arg)
		{
			MethodInfo m = find(b.GetType(), name);
			if (m != null)
			{
				invoke(b, m, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
		}

		internal static void awake(MonoBehaviour b)
		{
			if (!b.awoken && !building && alive(b))
			{
				b.awoken = true;
				if (b.messages[AWAKE] != null)
				{
					invoke(b, b.messages[AWAKE], null);
				}
			}
		}

		/// <summary>
		/// Awake for the behaviours of a live object (and its children) that has just become active.
		/// </summary>
		internal static void awaken(GameObject g)
		{
			if (building || g.asset || !g.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in g.components.ToArray())
			{
				if (c is MonoBehaviour b)
				{
					awake(b);
				}
			}
			foreach (Transform child in g.transform.children.ToArray())
			{
				awaken(child.gameObject);
			}
		}

		static void starts()
		{
			for (bool again = true; again;)
			{
				again = false;
				for (int i = 0; i < behaviours.Count; i++)
				{
					MonoBehaviour b = behaviours[i];
					if (b.awoken && !b.started && b.enabled && alive(b))
					{
						b.started = again = true;
						if (b.messages[START] != null)
						{
							invoke(b, b.messages[START], null);
						}
					}
				}
			}
		}

		static void send(int message)
		{
			int count = behaviours.Count;
			for (int i = 0; i < count; i++)
			{
				MonoBehaviour b = behaviours[i];
				MethodInfo m = b.messages[message];
				if (m != null && b.started && b.enabled && alive(b))
				{
					invoke(b, m, null);
				}
			}
		}

		internal static void startRoutine(MonoBehaviour owner, IEnumerator body)
		{
			Routine r = new Routine { owner = owner, body = body, frame = inFrame ? frame : frame - 1 };
			routines.Add(r);
			step(r);
		}

		static void step(Routine r)
		{
			bool more;
			try
			{
				more = r.body.MoveNext();
			}
			catch (Exception e)
			{
				logException(e);
				more = false;
			}
			if (!more)
			{
				routines.Remove(r);
			}
		}

		/// <summary>
		/// A routine resumes on the frame after it yielded: at once for null, once its load is done
		/// for an AsyncOperation, and for a WWW after waiting here for the request to finish.
		/// </summary>
		static void runRoutines()
		{
			foreach (Routine r in routines.ToArray())
			{
				if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy)
				{
					routines.Remove(r);
					continue;
				}
				if (r.frame >= frame || r.body.Current is AsyncOperation op && !op.isDone)
				{
					continue;
				}
				(r.body.Current as WWW)?.settle();
				step(r);
			}
		}

		static void flushDestroys()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] queue = destroyQueue.ToArray();
				destroyQueue.Clear();
				Array.ForEach(queue, destroyNow);
			}
		}

		static void destroyNow(Object o)
		{
			if (o.destroyed || o is Transform)
			{
				return;
			}
			o.destroyed = true;
			if (o is Component c)
			{
				c.gameObject.components.Remove(c);
			}
			if (o is GameObject g)
			{
				foreach (Transform child in g.transform.children.ToArray())
				{
					destroyNow(child.gameObject);
				}
				g.components.ForEach(k => k.destroyed = true);
				g.transform.parent?.children.Remove(g.transform);
			}
		}

		static void prune()
		{
			objects.RemoveAll(o => o.destroyed);
			behaviours.RemoveAll(o => o.destroyed);
			colliders.RemoveAll(o => o.destroyed);
			bodies.RemoveAll(o => o.destroyed);
			cameras.RemoveAll(o => o.destroyed);
			joints.RemoveAll(o => o.destroyed);
		}

		/// <summary>
		/// Instantiate: the whole hierarchy with every component. Components are made new (so fields
		/// that are not serialized keep their initialisers), then public and [SerializeField] fields
		/// are copied, with references into the original hierarchy pointing at their copies.
		/// </summary>
		internal static Object clone(Object original)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				return original.copy();
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = copyTree(source, map);
			root.name = source.name + "(Clone)";
			if (source.transform.parent != null)
			{
				// A copy of a child starts as a root where the original is in the world.
				root.transform.parentTransform = source.transform.parent;
				root.transform.reparent(null);
			}
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					copyFields(pair.Key, pair.Value, map);
				}
			}
			awaken(root);
			return map[original];
		}

		static GameObject copyTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(source.name) { tag = source.tag, layer = source.layer, activeFlag = source.activeFlag };
			map[source] = g;
			map[source.transform] = g.transform;
			g.transform.localPosition = source.transform.localPosition;
			g.transform.localRotation = source.transform.localRotation;
			g.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components.ToArray())
			{
				if (!(c is Transform))
				{
					Component k = (Component)Activator.CreateInstance(c.GetType(), true);
					g.add(k);
					map[c] = k;
				}
			}
			foreach (Transform child in source.transform.children.ToArray())
			{
				Transform t = copyTree(child.gameObject, map).transform;
				t.parentTransform = g.transform;
				g.transform.children.Add(t);
			}
			return g;
		}

		static void copyFields(object source, object target, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in fields(source.GetType()))
			{
				f.SetValue(target, copyValue(f.GetValue(source), map));
			}
		}

		/// <summary>
		/// What the engine serializes: every field of its own components; of the game's classes the
		/// public and [SerializeField] fields of a serializable type.
		/// </summary>
		static FieldInfo[] fields(Type type)
		{
			if (serialized.TryGetValue(type, out FieldInfo[] found))
			{
				return found;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool engine = t.Assembly == typeof(Engine).Assembly;
					if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (engine || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && serializable(f.FieldType)))
					{
						list.Add(f);
					}
				}
			}
			return serialized[type] = list.ToArray();
		}

		static bool serializable(Type t)
		{
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && serializable(t.GetElementType());
			}
			if (t.IsGenericType)
			{
				return t.GetGenericTypeDefinition() == typeof(List<>) && !t.GetGenericArguments()[0].IsGenericType && serializable(t.GetGenericArguments()[0]);
			}
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(Engine).Assembly && t.IsValueType
				|| !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
		}

		static object copyValue(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case null:
				case string _:
					return v;
				case Object o:
					return map.TryGetValue(o, out Object copy) ? copy : o;
				case Array a:
					Array array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++)
					{
						array.SetValue(copyValue(a.GetValue(i), map), i);
					}
					return array;
				case IList l:
					IList list = (IList)Activator.CreateInstance(l.GetType());
					foreach (object item in l)
					{
						list.Add(copyValue(item, map));
					}
					return list;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || t.Assembly == typeof(Engine).Assembly)
			{
				return v;
			}
			object made = Activator.CreateInstance(t, true);
			copyFields(v, made, map);
			return made;
		}
	}
}
