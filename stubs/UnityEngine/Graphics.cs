// Stand-in for the Unity engine: textures, meshes, renderers, the camera, animation, audio and
// particles. Nothing is drawn; each keeps the values set on it.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB32 = 5,
		RGBA32 = 4,
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear,
	}

	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight,
	}

	public class Texture : Object
	{
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		private readonly Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		/// <summary>
		/// The format and mipmap arguments are ignored and pixels are held as Color values, unlike
		/// Unity, which stores the texture in the given format.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public int width { get; private set; }

		public int height { get; private set; }

		/// <summary>
		/// (0, 0) is the bottom left pixel, as in Unity.
		/// </summary>
		public Color GetPixel(int x, int y)
		{
			// Coordinates outside the texture are always clamped to the edge here, where Unity
			// clamps or repeats them according to the texture's wrap mode.
			x = Math.Min(Math.Max(x, 0), width - 1);
			y = Math.Min(Math.Max(y, 0), height - 1);
			return pixels[y * width + x];
		}

		public void SetPixels(Color[] colors)
		{
			Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
		}

		/// <summary>
		/// Does nothing here; Unity uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply()
		{
		}

		internal static Texture2D Decode(byte[] png)
		{
			var image = ImageResult.FromMemory(png, ColorComponents.RedGreenBlueAlpha);
			var texture = new Texture2D(image.Width, image.Height);
			for (int y = 0; y < image.Height; y++)
			{
				for (int x = 0; x < image.Width; x++)
				{
					int i = ((image.Height - 1 - y) * image.Width + x) * 4;
					texture.pixels[y * image.Width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
				}
			}
			return texture;
		}
	}

	/// <summary>
	/// Loads src/Resources/PATH.png, copied beside the program as Resources/PATH.png.
	/// </summary>
	public static class Resources
	{
		private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object
		{
			Object asset;
			if (!loaded.TryGetValue(path, out asset))
			{
				var file = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"), path + ".png");
				// Only a Texture2D from a .png file loads here, and every other asset type gives
				// null, while Unity's Resources.Load finds assets of any type.
				asset = File.Exists(file) && typeof(T).IsAssignableFrom(typeof(Texture2D)) ? Texture2D.Decode(File.ReadAllBytes(file)) : null;
				if (asset != null)
				{
					asset.name = Path.GetFileName(path);
				}
				loaded[path] = asset;
			}
			return asset as T;
		}
	}

	public class Material : Object
	{
		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Texture mainTexture;

		public Material()
		{
		}

		public Material(Material source)
		{
			properties = new Dictionary<string, object>(source.properties);
			mainTexture = source.mainTexture;
			name = source.name;
		}

		public void SetVector(string property, Vector4 value)
		{
			properties[property] = value;
		}

		public void SetTexture(string property, Texture value)
		{
			properties[property] = value;
		}

		public void SetFloat(string property, float value)
		{
			properties[property] = value;
		}

		public float GetFloat(string property)
		{
			object value;
			return properties.TryGetValue(property, out value) ? (float)value : 0f;
		}

		public void SetColor(string property, Color value)
		{
			properties[property] = value;
		}

		public Color GetColor(string property)
		{
			object value;
			return properties.TryGetValue(property, out value) ? (Color)value : Color.white;
		}
	}

	public class Mesh : Object
	{
		/// <summary>
		/// These arrays are plain fields kept by reference, and bounds is never recalculated,
		/// unlike Unity's Mesh, whose array properties copy on get and set.
		/// </summary>
		public Vector3[] vertices;
		public Vector2[] uv;
		public Vector2[] uv2;
		public Vector2[] uv3;
		public int[] triangles;
		public Color[] colors;
		public Bounds bounds;

		public void MarkDynamic()
		{
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Renderer : Component
	{
		public Material sharedMaterial = new Material();

		[NonSerialized]
		private Material instance;

		public bool enabled = true;

		public string sortingLayerName = "Default";

		public int sortingOrder;

		/// <summary>
		/// The first read makes this renderer's own copy of the shared material.
		/// </summary>
		public Material material
		{
			get
			{
				if (instance == null)
				{
					instance = new Material(sharedMaterial);
				}
				return instance;
			}
			set
			{
				sharedMaterial = value;
				instance = null;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Sprite : Object
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	public class Font : Object
	{
		public Material material = new Material { mainTexture = new Texture() };
	}

	public class TextMesh : Component
	{
		public string text = string.Empty;

		public Color color = Color.white;
	}

	public class Canvas : Behaviour
	{
	}

	/// <summary>
	/// A plain perspective camera looking along its forward axis over the 750x1334 screen.
	/// </summary>
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;

		public float aspect
		{
			get { return (float)Screen.width / Screen.height; }
		}

		/// <summary>
		/// Picks an active camera named "Main Camera", else the first active camera found; Unity
		/// instead looks for the MainCamera tag and gives null when no enabled camera has it.
		/// </summary>
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (var gameObject in Engine.AllObjects())
				{
					var camera = gameObject.GetComponent<Camera>();
					if (camera != null && camera.isActiveAndEnabled)
					{
						if (gameObject.name == "Main Camera")
						{
							return camera;
						}
						first = first ?? camera;
					}
				}
				return first;
			}
		}

		private float HalfHeight(float depth)
		{
			return depth * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = HalfHeight(position.z);
			var local = new Vector3((position.x * 2f - 1f) * halfHeight * aspect, (position.y * 2f - 1f) * halfHeight, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var r = transform.rotation;
			var local = new Quaternion(-r.x, -r.y, -r.z, r.w) * (position - transform.position);
			float halfHeight = HalfHeight(local.z);
			if (halfHeight == 0f)
			{
				return new Vector3(Screen.width / 2f, Screen.height / 2f, local.z);
			}
			return new Vector3(
				(local.x / (halfHeight * aspect) + 1f) / 2f * Screen.width,
				(local.y / halfHeight + 1f) / 2f * Screen.height,
				local.z);
		}
	}

	public struct AnimatorStateInfo
	{
		public int fullPathHash;

		public int shortNameHash;

		public float normalizedTime;
	}

	/// <summary>
	/// Keeps the current state; its normalized time advances with time over a one-second state.
	/// </summary>
	public class Animator : Behaviour
	{
		private int state = StringToHash("Default");

		private float normalizedTime;

		public float speed = 1f;

		public static int StringToHash(string name)
		{
			int hash = 0;
			foreach (var c in name)
			{
				hash = hash * 31 + c;
			}
			return hash;
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
		{
			Play(StringToHash(stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
		{
			state = stateNameHash;
			this.normalizedTime = normalizedTime;
		}

		public void SetBool(string name, bool value)
		{
		}

		/// <summary>
		/// The layer index is ignored and fullPathHash equals shortNameHash here; in Unity the full
		/// path hash also includes the layer name.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { fullPathHash = state, shortNameHash = state, normalizedTime = normalizedTime };
		}

		internal void Advance(float deltaTime)
		{
			normalizedTime += deltaTime * speed;
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}

	/// <summary>
	/// Plays for length seconds of frames unless it loops.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public float length = 1f;

		public float volume = 1f;

		public bool loop;

		private bool playing;

		private float end;

		public bool isPlaying
		{
			get { return playing && (loop || Time.unscaledTime < end); }
		}

		public void Play()
		{
			playing = true;
			end = Time.unscaledTime + length;
		}

		public void Stop()
		{
			playing = false;
		}
	}

	public class ParticleSystem : Component
	{
		public struct ShapeModule
		{
			internal ParticleSystem system;

			public float radius
			{
				get { return system.radius; }
				set { system.radius = value; }
			}
		}

		private float radius = 1f;

		public ShapeModule shape
		{
			get { return new ShapeModule { system = this }; }
		}

		/// <summary>
		/// Emits nothing here, unlike Unity, which spawns count particles.
		/// </summary>
		public void Emit(int count)
		{
		}
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public bool wordWrap;

		public TextAnchor alignment;

		public GUIStyleState normal = new GUIStyleState();
	}

	/// <summary>
	/// Immediate mode drawing; nothing is drawn.
	/// </summary>
	public static class GUI
	{
		public static Color color = Color.white;

		public static void DrawTexture(Rect position, Texture image)
		{
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
		}
	}
}
