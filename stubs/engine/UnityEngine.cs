// Stand-in for the Unity engine and its renderer: the members that the scripts in src/ call, and
// the host's side (Engine.Reset, Engine.Frame) that Unity's player loop plays.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using StbImageWriteSharp;

namespace UnityEngine
{
	/// <summary>
	/// Only a marker here, since nothing reads it and there is no serializer; in Unity it makes a
	/// private field serialized.
	/// </summary>
	public class SerializeField : Attribute { }

	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Routine> routines = new List<Routine>();
		static System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

		// Unloads the scene: no objects, no coroutines, the default platform.
		public static void Reset()
		{
			objects.Clear();
			routines.Clear();
			Application.platform = RuntimePlatform.Android;
		}

		// One frame: sets Time.time and resumes each coroutine whose yield is done.
		public static void Frame()
		{
			// Nothing else of Unity's player loop runs here: no Start, Update or OnEnable is ever
			// called.
			Time.time = (float)clock.Elapsed.TotalSeconds;
			foreach (Routine routine in routines.ToArray())
				if (routine.ready())
					routine.step();
		}
	}

	internal class Routine
	{
		IEnumerator body;
		object wait;
		float wait_until;

		public Routine(IEnumerator body) { this.body = body; step(); }

		public bool ready()
		{
			if (wait is WWW www) return www.isDone;
			return Time.time >= wait_until;
		}

		public void step()
		{
			Engine.routines.Remove(this);
			if (!body.MoveNext()) return;
			wait = body.Current;
			wait_until = wait is WaitForSeconds w ? Time.time + w.seconds : 0;
			Engine.routines.Add(this);
		}
	}

	public class Object
	{
		/// <summary>
		/// Searches every object, inactive ones too, unlike Unity's FindObjectOfType, which skips
		/// inactive objects by default.
		/// </summary>
		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in Engine.objects)
				foreach (Component c in go.components)
					if (c is T found) return found;
			return null;
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		public string tag = "Untagged";
		public bool activeSelf { get; private set; } = true;
		public Transform transform { get; }

		/// <summary>
		/// The name is ignored and never stored, whereas Unity keeps it as the object's name.
		/// </summary>
		public GameObject(string name)
		{
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add(component);
			if (activeSelf) component.awake();
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public void SetActive(bool value)
		{
			activeSelf = value;
			if (value)
				foreach (Component c in components.ToArray()) c.awake();
		}
	}

	public class Component : Object
	{
		bool awoken;
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		internal void awake()
		{
			if (awoken) return;
			awoken = true;
			GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
		}
	}

	public class Transform : Component
	{
		public Vector3 localPosition;
		public Quaternion localRotation = new Quaternion(0, 0, 0, 1);
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field, so setting it calls no OnEnable or OnDisable, as Unity's enabled property
		/// does.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>
		/// Returns nothing, unlike Unity's, which returns a Coroutine; the routine also keeps
		/// running after its object is deactivated, where Unity would stop it.
		/// </summary>
		public void StartCoroutine(IEnumerator routine)
		{
			new Routine(routine);
		}
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
	}

	/// <summary>
	/// Has no alpha channel, unlike Unity's Color, which has r, g, b and a.
	/// </summary>
	public struct Color
	{
		public float r, g, b;
		public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public static class Random
	{
		static System.Random random = new System.Random();

		public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1, 1), Range(-1, 1), Range(-1, 1));
					if (v.x * v.x + v.y * v.y + v.z * v.z <= 1) return v;
				}
			}
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
	}

	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

	public static class Application
	{
		/// <summary>
		/// A writable field here; in Unity Application.platform is read-only.
		/// </summary>
		public static RuntimePlatform platform = RuntimePlatform.Android;
	}

	public static class LayerMask
	{
		// The layer list of the project's ProjectSettings/TagManager.asset, found upwards from the
		// program's folder; the index of a name is its layer.
		public static int NameToLayer(string name)
		{
			string dir = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "ProjectSettings", "TagManager.asset")))
				dir = Path.GetDirectoryName(dir);
			List<string> layers = File.ReadAllLines(Path.Combine(dir, "ProjectSettings", "TagManager.asset"))
				.SkipWhile(line => line.Trim() != "layers:").Skip(1)
				.TakeWhile(line => line.TrimStart().StartsWith("-"))
				.Select(line => line.Trim().Substring(1).Trim()).ToList();
			return layers.IndexOf(name);
		}
	}

	public class Camera : Behaviour
	{
		public int cullingMask = -1;
		public Color backgroundColor;
		public RenderTexture targetTexture;

		public static Camera main
		{
			get
			{
				return Engine.objects.Where(go => go.tag == "MainCamera")
					.Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
			}
		}

		// Nothing is drawn but the background.
		public void Render()
		{
			if (targetTexture != null)
				Array.Fill(targetTexture.pixels, backgroundColor);
		}
	}

	public class Texture
	{
		public int width { get; }
		public int height { get; }
		internal Color[] pixels;

		public Texture(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public RenderTexture(int width, int height, int depth) : base(width, height) { }
	}

	public enum TextureFormat { RGB24 = 3 }

	public class Texture2D : Texture
	{
		/// <summary>
		/// Format and mipChain are ignored, and pixels are kept as float colours.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height) { }

		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture from = RenderTexture.active;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					pixels[(destY + y) * width + destX + x] = from.pixels[((int)source.y + y) * from.width + (int)source.x + x];
		}

		// Row 0 of a texture is its bottom row, and the last row a PNG's first.
		public byte[] EncodeToPNG()
		{
			byte[] rgb = new byte[width * height * 3];
			for (int i = 0; i < pixels.Length; i++)
			{
				Color c = pixels[(height - 1 - i / width) * width + i % width];
				rgb[i * 3] = channel(c.r);
				rgb[i * 3 + 1] = channel(c.g);
				rgb[i * 3 + 2] = channel(c.b);
			}
			MemoryStream png = new MemoryStream();
			new ImageWriter().WritePng(rgb, width, height, ColorComponents.RedGreenBlue, png);
			return png.ToArray();
		}

		static byte channel(float value) { return (byte)Math.Round(Math.Clamp(value, 0, 1) * 255); }
	}

	public class WWWForm
	{
		List<string> fields = new List<string>();

		public void AddField(string fieldName, string value) { fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
	}

	// An HTTP request: a GET without post data, else a POST of it.
	public class WWW
	{
		static HttpClient client = new HttpClient();
		Task task;
		public string error { get; private set; }
		public string text { get; private set; } = "";
		public bool isDone { get { return task.IsCompleted; } }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
				request.Content = new ByteArrayContent(postData);
			foreach (KeyValuePair<string, string> header in headers)
			{
				if (header.Key != "Content-Type")
					request.Headers.TryAddWithoutValidation(header.Key, header.Value);
				else if (request.Content != null)
					request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
			}
			task = send(request);
		}

		async Task send(HttpRequestMessage request)
		{
			try
			{
				HttpResponseMessage response = await client.SendAsync(request);
				text = await response.Content.ReadAsStringAsync();
				if (!response.IsSuccessStatusCode)
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}
	}
}
