// Stand-in for the Unity engine's assets, rendering, sound and services (UnityEngine): only the
// members the game calls. Nothing is drawn or heard: a played sound and a trigger are printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BigGustave;

namespace UnityEngine {
	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
		public static void LogException(Exception e) => Console.WriteLine("Exception: " + e.Message);
	}

	public static class Time {
		/// <summary>
		/// Time is a plain field here that only Engine.RunFrame advances, with deltaTime fixed at
		/// 1/30; in Unity both are read-only and follow real frames.
		/// </summary>
		public static float time;
		public static float deltaTime = 1f / 30;
	}

	public static class Screen {
		/// <summary>
		/// Fixed at 1080 by 1920 here; in Unity these are the real screen size.
		/// </summary>
		public static int width = 1080, height = 1920;
	}

	public static class Application {
		/// <summary>
		/// Stored but unused here: frames run only when RunFrame is called.
		/// </summary>
		public static int targetFrameRate;
		// The project folder: the first one up from the program that holds Assets/.
		public static string dataPath = Path.Combine(FindRoot(AppContext.BaseDirectory), "Assets");
		public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "slime-persistent");
		static string FindRoot(string dir) => Directory.Exists(Path.Combine(dir, "Assets")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
	}

	// Kept in memory for the run.
	public static class PlayerPrefs {
		static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
		public static bool HasKey(string key) => prefs.ContainsKey(key);
		public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out var v) ? (int)v : defaultValue;
		public static void SetInt(string key, int value) { prefs[key] = value; }
		public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out var v) ? (string)v : defaultValue;
		public static void SetString(string key, string value) { prefs[key] = value; }
		public static void DeleteAll() => prefs.Clear();
	}

	public class WWW {
		public readonly byte[] bytes;
		/// <summary>
		/// Reads the file at once and takes only file URLs here; Unity's WWW loads in the
		/// background and also fetches web addresses.
		/// </summary>
		public WWW(string url) { bytes = File.ReadAllBytes(new Uri(url).LocalPath); }
	}

	public static class Resources {
		public static T Load<T>(string path) where T : Object {
			string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path));
			string file = Directory.Exists(dir) ? Directory.EnumerateFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			if (file == null) return null;
			byte[] data = File.ReadAllBytes(file);
			// A .mat file gives a Material with no properties here, unlike Unity, which loads the
			// saved ones.
			Object asset = Path.GetExtension(file) switch {
				".png" => new Texture2D(2, 2).LoadImage(data),
				".mat" => new Material(),
				// PCM WAV: the byte rate at offset 28, the samples after a 44-byte header.
				".wav" => new AudioClip { length = (data.Length - 44) / (float)BitConverter.ToInt32(data, 28) },
				_ => null
			};
			if (asset != null) asset.name = Path.GetFileName(path);
			return asset as T;
		}
		public static void UnloadUnusedAssets() { }
	}

	public class Texture : Object {
		public int width, height;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture {
		Color[] pixels;
		public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true) {
			Reinitialize(width, height, format, mipChain);
		}
		public void Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) {
			(this.width, this.height, pixels) = (width, height, new Color[width * height]);
		}
		// Rows from the bottom up, as in Unity.
		public Color[] GetPixels() => (Color[])pixels.Clone();
		public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
		/// <summary>
		/// Does nothing here, so pixels stay readable even with makeNoLongerReadable; in Unity
		/// GetPixels then fails.
		/// </summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

		public Texture2D LoadImage(byte[] data) {
			var png = Png.Open(data);
			Reinitialize(png.Width, png.Height, TextureFormat.RGBA32, false);
			for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) {
				var p = png.GetPixel(x, height - 1 - y);
				pixels[x + y * width] = new Color(p.R / 255f, p.G / 255f, p.B / 255f, p.A / 255f);
			}
			return this;
		}

		public byte[] EncodeToPNG() {
			var png = PngBuilder.Create(width, height, true);
			byte B(float f) => (byte)Mathf.RoundToInt(Mathf.Clamp(f, 0, 1) * 255);
			for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) {
				var c = pixels[x + y * width];
				png.SetPixel(new Pixel(B(c.r), B(c.g), B(c.b), B(c.a), false), x, height - 1 - y);
			}
			return png.Save();
		}
	}

	public class Shader : Object { }

	// A bag of named properties; Unity's shaders are not run.
	public class Material : Object {
		Dictionary<string, object> props = new Dictionary<string, object>();
		HashSet<string> keywords = new HashSet<string>();
		public Shader shader = new Shader { name = "Standard" };
		public int renderQueue = 2000;

		T Get<T>(string key) => props.TryGetValue(key, out var v) ? (T)v : default;
		public Color GetColor(string key) => Get<Color>(key);
		public void SetColor(string key, Color c) { props[key] = c; }
		public Texture GetTexture(string key) => Get<Texture>(key);
		public void SetTexture(string key, Texture t) { props[key] = t; }
		public float GetFloat(string key) => Get<float>(key);
		public void SetFloat(string key, float f) { props[key] = f; }
		public void SetOverrideTag(string tag, string value) { props["tag:" + tag] = value; }
		public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Vector2 mainTextureOffset { get => Get<Vector2>("_MainTex_ST.offset"); set => props["_MainTex_ST.offset"] = value; }
		public Vector2 mainTextureScale { get => props.TryGetValue("_MainTex_ST.scale", out var v) ? (Vector2)v : Vector2.one; set => props["_MainTex_ST.scale"] = value; }

		protected override Object Clone(Transform parent) {
			var copy = (Material)base.Clone(parent);
			copy.props = new Dictionary<string, object>(props);
			copy.keywords = new HashSet<string>(keywords);
			return copy;
		}
	}

	public class Mesh : Object {
		public Vector3[] vertices;
		public Vector2[] uv;
		public int[] triangles;
		public Bounds bounds {
			get {
				Vector3 min = vertices[0], max = vertices[0];
				foreach (var v in vertices) {
					min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
					max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
				}
				return new Bounds { min = min, size = max - min };
			}
		}
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material material;
		public Material[] materials => new[] { material };
	}

	// An orthographic camera looking along +z.
	public class Camera : Behaviour {
		/// <summary>
		/// Takes the first object with a Camera here; Unity's Camera.main needs the MainCamera tag.
		/// </summary>
		public static Camera main => GameObject.all.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
		public float orthographicSize = 5;
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			float unit = orthographicSize * 2 / Screen.height;
			var c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * unit, c.y + (p.y - Screen.height / 2f) * unit, c.z + p.z);
		}
	}

	public class Light : Behaviour {
		public LightType type;
		public float intensity = 1;
		public Color color = Color.white;
	}

	public class AudioClip : Object {
		public float length;
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float pitch = 1;
		float endTime = -1;
		public bool isPlaying => Time.time < endTime;
		public void Play() {
			endTime = Time.time + clip.length / pitch;
			Debug.Log("Sound: " + clip.name + " (pitch " + pitch.ToString("F2") + ")");
		}
	}

	public class Animator : Behaviour {
		public void SetTrigger(string trigger) => Debug.Log("Animator " + gameObject.name + ": " + trigger);
	}
}
