// Plain stand-in of the Unity engine: application, scenes, time, input, log, saved prefs, resources, web and Java calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11
	}

	public enum KeyCode
	{
		Escape = 27,
		K = 107,
		P = 112
	}

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static int targetFrameRate = -1;

		public static void LoadLevel(string name)
		{
			SceneManager.LoadScene(name);
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			return SceneManager.LoadSceneAsync(name);
		}

		public static void OpenURL(string url)
		{
			Engine.Print("[url] " + url);
		}
	}

	public class AsyncOperation
	{
		public bool isDone { get; internal set; }
	}

	public static class Time
	{
		public static float timeScale = 1;

		public static float deltaTime
		{
			get { return 0.02f * timeScale; }
		}

		public static float realtimeSinceStartup
		{
			get { return Engine.frame * 0.02f; }
		}

		public static int frameCount
		{
			get { return Engine.frame; }
		}
	}

	public static class Input
	{
		public static Vector3 mousePosition
		{
			get { return Engine.mousePosition; }
		}

		public static bool GetMouseButton(int button)
		{
			return Engine.mouseHeld[button];
		}

		public static bool GetMouseButtonDown(int button)
		{
			return Engine.mouseDown[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return Engine.mouseUp[button];
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return Engine.keysDown.Contains(key);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Engine.Print(message == null ? "Null" : message.ToString());
		}

		public static void LogError(object message)
		{
			Engine.Print("[error] " + message);
		}

		public static void Break()
		{
			Engine.Print("[break]");
		}
	}

	/// <summary>
	/// Kept in PlayerPrefs.txt in the working folder, one key a line: kind (i or s), key and value,
	/// tab separated, with backslash, tab and line breaks escaped.
	/// </summary>
	public static class PlayerPrefs
	{
		const string FILE = "PlayerPrefs.txt";
		static Dictionary<string, object> values;

		static Dictionary<string, object> prefs
		{
			get { return values ?? (values = load()); }
		}

		internal static void reload()
		{
			values = load();
		}

		static Dictionary<string, object> load()
		{
			Dictionary<string, object> d = new Dictionary<string, object>();
			foreach (string line in File.Exists(FILE) ? File.ReadAllLines(FILE) : new string[0])
			{
				string[] f = line.Split('\t');
				if (f.Length == 3)
				{
					string v = Regex.Unescape(f[2]);
					d[Regex.Unescape(f[1])] = f[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : (object)v;
				}
			}
			return d;
		}

		static string escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			prefs[key] = value;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			prefs[key] = value;
		}

		public static bool HasKey(string key)
		{
			return prefs.ContainsKey(key);
		}

		public static void Save()
		{
			File.WriteAllLines(FILE, prefs.Select(p => (p.Value is int ? "i\t" : "s\t") + escape(p.Key) + "\t" + escape(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
		}
	}

	public class TextAsset : Object
	{
		public readonly string text;

		public TextAsset(string text)
		{
			this.text = text;
		}
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		/// <summary>
		/// A text asset from Assets/Resources/&lt;path&gt;.xml or .txt, looked up in the working
		/// folder and then beside the program; else what the host registered under the path.
		/// </summary>
		public static Object Load(string path, Type type)
		{
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				foreach (string folder in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				{
					foreach (string extension in new[] { ".xml", ".txt" })
					{
						string file = Path.Combine(folder, "Assets", "Resources", path + extension);
						if (File.Exists(file))
						{
							return new TextAsset(File.ReadAllText(file));
						}
					}
				}
			}
			return Engine.resources.TryGetValue(path, out Object o) && o && type.IsInstanceOfType(o) ? o : null;
		}

		public static void UnloadUnusedAssets()
		{
		}
	}

	/// <summary>
	/// A real HTTP GET, started in the constructor. The engine settles it (waiting up to 10 s) on the
	/// first frame after a coroutine yields it; until then it reads as not done.
	/// </summary>
	public sealed class WWW
	{
		readonly Task<byte[]> request;
		byte[] data = new byte[0];
		string failure;
		bool done;

		public WWW(string url)
		{
			try
			{
				// A client per request, so that it takes HttpClient.DefaultProxy as it is now.
				request = new HttpClient { Timeout = TimeSpan.FromSeconds(10) }.GetByteArrayAsync(url);
			}
			catch (Exception e)
			{
				request = Task.FromException<byte[]>(e);
			}
		}

		internal void settle()
		{
			if (done)
			{
				return;
			}
			try
			{
				data = request.GetAwaiter().GetResult();
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
			done = true;
		}

		public string error
		{
			get { return failure; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(data); }
		}

		/// <summary>
		/// Width and height from a PNG header; other data gives the engine's 8x8 stand-in image.
		/// </summary>
		public Texture2D texture
		{
			get
			{
				bool png = data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
				return png ? new Texture2D(data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19], data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23]) : new Texture2D(8, 8);
			}
		}
	}

	/// <summary>
	/// Stands in for the Java side: each call is logged; CallStatic&lt;T&gt; answers default(T).
	/// Disposable like the engine's, with no native reference to release here.
	/// </summary>
	public class AndroidJavaClass : IDisposable
	{
		readonly string className;

		public AndroidJavaClass(string className)
		{
			this.className = className;
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Engine.Print("[java] " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			CallStatic(methodName, args);
			return default(T);
		}

		public void Dispose()
		{
		}
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Application.LoadLevel and LoadLevelAsync go through here; the load happens at the end of the frame.
	/// </summary>
	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			Engine.requestLoad(sceneName, null);
		}

		/// <summary>
		/// Null for an unknown scene, as in the engine.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			AsyncOperation op = new AsyncOperation();
			return Engine.requestLoad(sceneName, op) ? op : null;
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	/// <summary>
	/// Achievements.cs has `using UnityEngine.SocialPlatforms;`, and a namespace of another assembly
	/// only resolves through a type in it; no script uses one, so this marker is all there is.
	/// </summary>
	static class Marker
	{
	}
}
