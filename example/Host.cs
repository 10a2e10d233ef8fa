using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// The engine's part for the program and the tests: starts a scene, runs frames, feeds input and
/// sends the hero's contacts (the engine stand-in detects no collisions).
/// </summary>
public static class Host
{
	internal static bool saveMode;
	internal static bool testMode;
	static int releaseAt = -1;
	static bool caged;
	static Dictionary<(GameObject, Collider2D), GameObject> touching = new Dictionary<(GameObject, Collider2D), GameObject>();

	/// <summary>
	/// Resets the engine, builds the prefabs, registers the scenes and loads one. "game" starts a
	/// run as the title screen does.
	/// </summary>
	public static void Start(string scene, int seed = 0, RuntimePlatform platform = RuntimePlatform.Android, bool saveMode = false, bool testMode = false)
	{
		Engine.Reset();
		Host.saveMode = saveMode;
		Host.testMode = testMode;
		releaseAt = -1;
		touching.Clear();
		caged = false;
		Prefabs.build();
		Engine.RegisterResource("sound manager", Prefabs.soundManager);
		Scenes.register();
		Random.InitState(seed);
		Application.platform = platform;
		GlobalSettings.instance = null;
		if (scene == "ending")
		{
			// The ending is reached from a run: its scripts read the run's GameController.
			Engine.LoadScene("game");
		}
		Engine.LoadScene(scene);
		if (scene == "game")
		{
			// As the title screen starts it: its fadeIn leaves the transition on for the game to play out.
			GlobalSettings.getSharedInstance().firstGameFromTitleScreen = true;
			Transition.instance.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// One frame, then the hero's contacts; a tap is released on the frame after it. The frame the
	/// cage breaks is printed.
	/// </summary>
	public static void Step()
	{
		Engine.Frame();
		if (releaseAt >= 0 && Engine.frame >= releaseAt)
		{
			releaseAt = -1;
			Engine.SetMouseButton(0, false);
		}
		GameController g = GameController.instance;
		bool inCage = g != null && g.cage != null && g.cage.gameObject.activeInHierarchy && g.cage.GetComponent<BoxCollider2D>().enabled;
		if (caged && !inCage && g != null && g.cage != null)
		{
			Engine.Print("[cage] broken at frame " + Engine.frame + ", first wall at inflate step " + g.chunks[0].shapes[0].inflateTimer);
		}
		caged = inCage;
		contacts();
	}

	public static void Run(int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			Step();
		}
	}

	static void centre()
	{
		Engine.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
	}

	public static void Down()
	{
		Engine.Print("[input] down");
		centre();
		Engine.SetMouseButton(0, true);
	}

	public static void Up()
	{
		Engine.Print("[input] up");
		centre();
		Engine.SetMouseButton(0, false);
	}

	/// <summary>
	/// Presses over the named active object in the next frame and releases at the same place in
	/// the frame after. Returns false when no such object is active.
	/// </summary>
	public static bool Tap(string objectName)
	{
		GameObject go = GameObject.Find(objectName);
		Engine.Print("[input] tap " + objectName + (go == null ? ": not found" : ""));
		if (go == null)
		{
			return false;
		}
		Engine.mousePosition = Camera.main.WorldToScreenPoint(go.transform.position);
		Engine.SetMouseButton(0, true);
		releaseAt = Engine.frame + 1;
		return true;
	}

	public static void Key(KeyCode key)
	{
		Engine.Print("[input] key " + key);
		Engine.PressKey(key);
	}

	public static void Pause()
	{
		Engine.Print("[input] pause");
		Engine.ApplicationPause(true);
	}

	/// <summary>
	/// Sends OnCollisionEnter2D/Stay2D/Exit2D between each mover (the hero, the spike balls) and
	/// each enabled Box or Circle collider that touches its own, both ways, as the engine would.
	/// The other side is the object holding the collider's Rigidbody2D if one is up the hierarchy,
	/// else the collider's own object. A kinematic mover touches nothing (no dynamic body in the
	/// pair); the beard's push colliders ("Wall for beard") only meet the beard; with time stopped
	/// nothing changes.
	/// </summary>
	static void contacts()
	{
		if (Time.timeScale == 0f)
		{
			return;
		}
		GameController g = GameController.instance;
		Character hero = g != null ? g.character : null;
		Dictionary<(GameObject, Collider2D), GameObject> now = new Dictionary<(GameObject, Collider2D), GameObject>();
		if (hero != null)
		{
			List<GameObject> movers = new List<GameObject> { hero.gameObject };
			foreach (SpikeBallBall b in Object.FindObjectsOfType<SpikeBallBall>())
			{
				movers.Add(b.gameObject);
			}
			Collider2D[] all = Object.FindObjectsOfType<Collider2D>();
			int beardLayer = LayerMask.NameToLayer("Wall for beard");
			foreach (GameObject m in movers)
			{
				Collider2D own = m.GetComponent<Collider2D>();
				if (m.GetComponent<Rigidbody2D>().isKinematic)
				{
					continue;
				}
				walls(m.GetComponent<Rigidbody2D>(), own is CircleCollider2D circle ? circle.radius : ((BoxCollider2D)own).size.x / 2f);
				foreach (Collider2D c in all)
				{
					if (c.gameObject.layer == beardLayer || (c is not BoxCollider2D && c is not CircleCollider2D) || (c.transform.position - m.transform.position).sqrMagnitude >= 1600f)
					{
						continue;
					}
					if (under(c.transform, m.transform) || under(c.transform, hero.transform) || (hero.beard != null && (under(c.transform, hero.beard.transform) || System.Array.IndexOf(hero.beard.nodes, c.gameObject) >= 0)))
					{
						continue;
					}
					if (own.IsTouching(c))
					{
						now[(m, c)] = owner(c);
					}
				}
			}
		}
		foreach (KeyValuePair<(GameObject, Collider2D), GameObject> e in now)
		{
			bool enter = !touching.ContainsKey(e.Key);
			if (enter)
			{
				Engine.Print("[contact] " + e.Key.Item1.name + " - " + e.Value.name);
			}
			send(e.Key.Item1, e.Key.Item2, e.Value, enter ? "OnCollisionEnter2D" : "OnCollisionStay2D");
		}
		foreach (KeyValuePair<(GameObject, Collider2D), GameObject> e in touching)
		{
			if (!now.ContainsKey(e.Key))
			{
				send(e.Key.Item1, e.Key.Item2, e.Value, "OnCollisionExit2D");
			}
		}
		touching = now;
	}

	/// <summary>
	/// The stand-in has no collision response: a mover inside a wall of the chunks around the
	/// current one, or nearer to its edge than its half width, is put back outside that edge and
	/// loses the speed that went into it, so it slides along walls and swelling walls push it.
	/// </summary>
	static void walls(Rigidbody2D body, float radius)
	{
		GameController g = GameController.instance;
		for (int i = g.currentChunk > 0 ? g.currentChunk - 1 : 0; i <= g.currentChunk + 1 && i < g.chunks.Count; i++)
		{
			foreach (Shape s in g.chunks[i].shapes)
			{
				Vector2 normal = Vector2.zero;
				Vector2 closest = Vector2.zero;
				int segment = 0;
				float d = s.minimumDistanceToAnEdge(body.transform.position - s.transform.position, ref normal, ref segment, ref closest);
				if (d < radius || s.GetComponent<PolygonCollider2D>().OverlapPoint(body.transform.position))
				{
					Vector2 p = (Vector2)s.transform.position + closest + normal * radius;
					body.transform.position = new Vector3(p.x, p.y, body.transform.position.z);
					float into = Shape.dotProd(body.velocity, normal);
					if (into < 0f)
					{
						body.velocity -= normal * into;
					}
				}
			}
		}
	}

	static void send(GameObject mover, Collider2D c, GameObject other, string message)
	{
		if (mover == null)
		{
			return;
		}
		if (other != null)
		{
			Engine.SendCollision(mover, other, message);
			Engine.SendCollision(other, mover, message);
		}
		if (c != null && c.gameObject != other)
		{
			Engine.SendCollision(c.gameObject, mover, message);
		}
	}

	static bool under(Transform t, Transform root)
	{
		for (; t != null; t = t.parent)
		{
			if (t == root)
			{
				return true;
			}
		}
		return false;
	}

	static GameObject owner(Collider2D c)
	{
		Rigidbody2D b = c.GetComponentInParent<Rigidbody2D>();
		return b != null ? b.gameObject : c.gameObject;
	}

	/// <summary>The end-of-run summary: scene, frame and, in a run, the game's state.</summary>
	public static List<string> Summary()
	{
		List<string> s = new List<string> { "[summary] scene " + Engine.scene + ", frame " + Engine.frame };
		GameController g = GameController.instance;
		if (g == null)
		{
			return s;
		}
		GlobalSettings gs = GlobalSettings.getSharedInstance();
		s.Add("[summary] score " + g.score + ", best " + gs.bestScore + ", gems " + gs.totalGems + ", theme " + g.theme);
		List<string> names = new List<string>();
		foreach (Chunk c in g.chunks)
		{
			names.Add(c.template.fileName + (c.flipped ? " (flipped)" : ""));
		}
		s.Add("[summary] chunks built " + names.Count + ": " + string.Join(", ", names) + "; current " + g.currentChunk);
		Character h = g.character;
		s.Add(h == null ? "[summary] no hero" : "[summary] hero at (" + h.transform.position.x.ToString("F1") + ", " + h.transform.position.y.ToString("F1") + "), " + (h.deadTimer > 0 ? "dead" : "alive"));
		List<string> open = new List<string>();
		foreach (MonoBehaviour p in new MonoBehaviour[] { g.mainMenu, g.mainMenu.unlockPopup, g.pauseMenu, g.continuePopup, g.storePopup })
		{
			if (p.gameObject.activeInHierarchy)
			{
				open.Add(p.gameObject.name);
			}
		}
		PopupController x = Object.FindObjectOfType<PopupController>();
		if (x != null && x.GetComponent<Renderer>().enabled)
		{
			open.Add("cross promotion popup");
		}
		s.Add("[summary] open: " + (open.Count == 0 ? "none" : string.Join(", ", open)));
		AudioSource music = System.Array.Find(Object.FindObjectsOfType<AudioSource>(), a => a.clip != null && SoundManager.instance.musics.ContainsValue(a.clip));
		s.Add("[summary] music " + (music == null ? "none" : music.clip.name + " at " + music.volume.ToString("0.##")) + ", echo " + (Camera.main.GetComponent<AudioReverbFilter>() != null ? "on" : "off"));
		return s;
	}
}
