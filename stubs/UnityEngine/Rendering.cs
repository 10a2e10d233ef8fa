// Plain stand-in of the Unity engine: camera and screen, and plain holders for what renders and sounds.

namespace UnityEngine
{
	/// <summary>
	/// Here the new size takes effect at once and the fullscreen argument is ignored. In Unity the
	/// switch happens after the current frame, and width and height are read-only properties.
	/// </summary>
	public static class Screen
	{
		public static int width = 640;
		public static int height = 1136;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	/// <summary>
	/// Orthographic, looking down +z.
	/// </summary>
	public sealed class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5;

		/// <summary>
		/// The enabled camera tagged MainCamera on an active object.
		/// </summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in Engine.cameras)
				{
					if (!c.destroyed && c.enabled && c.gameObject.live && c.gameObject.CompareTag("MainCamera"))
					{
						return c;
					}
				}
				return null;
			}
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			float half = Screen.height / 2f;
			// This stub ignores the orthographic flag, the camera's rotation and its viewport
			// rect, so it always maps an unrotated orthographic view over the full screen.
			return new Vector3(c.x + (p.x - Screen.width / 2f) / half * orthographicSize, c.y + (p.y - half) / half * orthographicSize, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			float half = Screen.height / 2f;
			return new Vector3((p.x - c.x) / orthographicSize * half + Screen.width / 2f, (p.y - c.y) / orthographicSize * half + half, p.z - c.z);
		}
	}

	public class Texture : Object
	{
		public int width;
		public int height;
		public FilterMode filterMode;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public enum FilterMode
	{
		Point
	}

	public class Sprite : Object
	{
		public Bounds bounds;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			// The texture and pivot are ignored, so the bounds stay centred on the origin. Unity
			// offsets the bounds by the pivot.
			return new Sprite { bounds = new Bounds { size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0) } };
		}
	}

	public class Material : Object
	{
		public Vector2 mainTextureScale = new Vector2(1, 1);

		public Material()
		{
		}

		public Material(Material source)
		{
			// Only the name and texture scale are copied, where Unity copies the shader and every
			// property.
			name = source.name;
			mainTextureScale = source.mainTextureScale;
		}

		/// <summary>
		/// The texture and float are discarded here, so reading them back finds nothing, unlike
		/// Unity, which stores them on the material.
		/// </summary>
		public void SetTexture(string propertyName, Texture texture)
		{
		}

		public void SetFloat(string propertyName, float value)
		{
		}
	}

	/// <summary>
	/// Vertices, triangles and uv are copies, both ways, as in the engine.
	/// </summary>
	public class Mesh : Object
	{
		Vector3[] vertexArray = new Vector3[0];
		int[] triangleArray = new int[0];
		Vector2[] uvArray = new Vector2[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])vertexArray.Clone(); }
			set { vertexArray = (Vector3[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return (int[])triangleArray.Clone(); }
			set { triangleArray = (int[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])uvArray.Clone(); }
			set { uvArray = (Vector2[])value.Clone(); }
		}

		public void RecalculateNormals()
		{
		}

		public void RecalculateBounds()
		{
		}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh;
		[System.NonSerialized] bool ownMesh;

		/// <summary>
		/// Reading it gives this filter its own copy of a shared mesh first, as in the engine.
		/// </summary>
		public Mesh mesh
		{
			get
			{
				if (!ownMesh && sharedMesh != null)
				{
					sharedMesh = (Mesh)sharedMesh.copy();
					ownMesh = true;
				}
				return sharedMesh;
			}
			set
			{
				sharedMesh = value;
				ownMesh = true;
			}
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		public int sortingLayerID;
		public int sortingOrder;
		public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode;
		public bool receiveShadows = true;
		public bool useLightProbes = true;
		public UnityEngine.Rendering.ReflectionProbeUsage reflectionProbeUsage;
		[System.NonSerialized] bool ownMaterial;

		/// <summary>
		/// Reading it gives this renderer its own copy of the shared material first.
		/// </summary>
		public Material material
		{
			get
			{
				if (!ownMaterial && sharedMaterial != null)
				{
					sharedMaterial = new Material(sharedMaterial);
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				ownMaterial = false;
			}
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = new Color(1, 1, 1, 1);
	}

	public sealed class MeshRenderer : Renderer
	{
	}

	public sealed class TextMesh : Component
	{
	}

	public enum TextAnchor
	{
		UpperLeft
	}

	public class GUIStyleState
	{
		public Color textColor;
	}

	public class GUIStyle
	{
		public TextAnchor alignment;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}

	public static class GUI
	{
		/// <summary>
		/// Text of the last label drawn.
		/// </summary>
		public static string lastLabel;

		public static void Label(Rect position, string text, GUIStyle style)
		{
			lastLabel = text;
		}
	}

	public class AudioClip : Object
	{
	}

	public sealed class AudioSource : Behaviour
	{
		public float volume = 1;
		public AudioClip clip;
		public bool loop;
		public float time;

		/// <summary>Prints the clip played, its volume and whether it loops.</summary>
		public void Play()
		{
			Engine.Print("[sound] " + (clip != null ? clip.name : "no clip") + " at " + volume.ToString("0.##") + (loop ? ", loop" : ""));
		}

		public void Stop()
		{
			Engine.Print("[sound] stop " + (clip != null ? clip.name : "no clip"));
		}
	}

	public sealed class AudioReverbFilter : Behaviour
	{
		public float decayTime = 1;
		public float reverbLevel;
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off
	}

	public enum ReflectionProbeUsage
	{
		Off
	}
}
