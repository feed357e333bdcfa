// Stand-in for Unity's art, sound, animation and rendering: blank placeholders that keep the state the game reads back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TextureWrapMode { Repeat, Clamp }
	public class Texture : Object { public int width = 64, height = 64; public TextureWrapMode wrapMode; }
	// A blank texture: encoding gives no pixels and loading keeps none.
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public byte[] EncodeToPNG() { return new byte[0]; }
		/// <summary>
		/// Any non-empty array counts as loaded, and width and height stay as they were; Unity
		/// returns false for bytes it cannot decode and resizes the texture to the image.
		/// </summary>
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect = new Rect(0, 0, 64, 64);
		public Sprite() { }
		public Sprite(string name) { this.name = name; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot); }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name yields a new shader here; Unity returns null when no shader has that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
		public Material(Material source) { shader = source.shader; color = source.color; name = source.name; m_Floats = new Dictionary<string, float>(source.m_Floats); }
		public Material(string name) { this.name = name; }
		public void SetFloat(string property, float value) { m_Floats[property] = value; }
		public float GetFloat(string property) { return m_Floats.TryGetValue(property, out float v) ? v : 0f; }
		/// <summary>
		/// The property name is ignored and the main color is always set; in Unity only the named
		/// property changes.
		/// </summary>
		public void SetColor(string property, Color value) { color = value; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material;
		/// <summary>
		/// Both names share one field here; in Unity, reading material gives the renderer its own
		/// copy, while sharedMaterial is the shared asset.
		/// </summary>
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public int sortingOrder;
		public string sortingLayerName = "Default";
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX, flipY;
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[2];
		public Color startColor = Color.white, endColor = Color.white;
		public float startWidth = 1f, endWidth = 1f, widthMultiplier = 1f;
		public bool useWorldSpace = true;
		public int positionCount { get { return m_Positions.Length; } set { Array.Resize(ref m_Positions, value); } }
		public void SetVertexCount(int count) { positionCount = count; }
		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
		public Vector3 GetPosition(int index) { return m_Positions[index]; }
		public void SetPositions(Vector3[] positions) { m_Positions = (Vector3[])positions.Clone(); }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		internal protected override void OnCloned(Func<object, object> _Remap) { m_Positions = (Vector3[])m_Positions.Clone(); }
	}

	public class Camera : Behaviour
	{
		public float aspect = 1.6f;
		public float orthographicSize = 5f;
		public bool orthographic = true;
		public Rect rect = new Rect(0, 0, 1, 1);
		public Color backgroundColor = Color.black;
		public int cullingMask = -1;
		public float depth;
		public Matrix4x4 projectionMatrix = Matrix4x4.identity;
		public void ResetProjectionMatrix() { projectionMatrix = Matrix4x4.identity; }
		/// <summary>
		/// Matches a camera named MainCamera, else any camera; Unity picks an enabled camera tagged
		/// MainCamera and gives null when there is none.
		/// </summary>
		public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.name == "MainCamera") ?? FindObjectOfType<Camera>(); } }
	}

	public class AudioClip : Object
	{
		/// <summary>Placeholder length: 0.5 s unless the scene sets one.</summary>
		public float length = 0.5f;
		public AudioClip() { }
		public AudioClip(string name, float length) { this.name = name; this.length = length; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop, mute, playOnAwake;
		double m_StartTime = double.NaN;
		double m_PausedAt = double.NaN;
		/// <summary>What was played, newest last (the stand-in's record for the host and tests).</summary>
		public List<AudioClip> Played = new List<AudioClip>();

		public bool isPlaying
		{
			get
			{
				if (double.IsNaN(m_StartTime) || !double.IsNaN(m_PausedAt) || clip == null) return false;
				return loop || Time.s_Time < m_StartTime + clip.length;
			}
		}
		public float time { get { return double.IsNaN(m_StartTime) ? 0f : (float)(Time.s_Time - m_StartTime); } }
		public void Play() { m_StartTime = Time.s_Time; m_PausedAt = double.NaN; if (clip != null) Played.Add(clip); }
		public void Play(ulong delay) { Play(); }
		public void Stop() { m_StartTime = double.NaN; m_PausedAt = double.NaN; }
		public void Pause() { if (double.IsNaN(m_PausedAt)) m_PausedAt = Time.s_Time; }
		public void UnPause()
		{
			if (double.IsNaN(m_PausedAt)) return;
			m_StartTime += Time.s_Time - m_PausedAt;
			m_PausedAt = double.NaN;
		}
		public void PlayOneShot(AudioClip clip) { if (clip != null) Played.Add(clip); }
		public void PlayOneShot(AudioClip clip, float volumeScale) { PlayOneShot(clip); }
		internal protected override void OnCloned(Func<object, object> _Remap) { Played = new List<AudioClip>(); }
	}

	/// <summary>An animation controller asset: each state may have a length and animation events (method names
	/// sent with SendMessage when the state has played that long). The host sets them.</summary>
	public class RuntimeAnimatorController : Object
	{
		public class State
		{
			public float Length = 1f;
			public List<KeyValuePair<float, string>> Events = new List<KeyValuePair<float, string>>();
		}
		public readonly Dictionary<string, State> States = new Dictionary<string, State>();
		public RuntimeAnimatorController() { }
		public RuntimeAnimatorController(string name) { this.name = name; }
		// A state named "Prefix*" stands for every state whose name starts with Prefix.
		public State GetState(string name)
		{
			if (States.TryGetValue(name, out State s)) return s;
			return States.FirstOrDefault(kv => kv.Key.EndsWith("*") && name.StartsWith(kv.Key.TrimEnd('*'))).Value;
		}
		public RuntimeAnimatorController SetState(string name, float length, params (float time, string method)[] events)
		{
			States[name] = new State { Length = length, Events = events.Select(e => new KeyValuePair<float, string>(e.time, e.method)).ToList() };
			return this;
		}
	}

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;
		/// <summary>The state last played, by name.</summary>
		public string CurrentState { get; private set; }
		double m_StateTime;
		int m_NextEvent;
		readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();

		public void PlayInFixedTime(string stateName) { Play(stateName); }
		public void PlayInFixedTime(string stateName, int layer, float fixedTime) { Play(stateName); }
		public void Play(string stateName) { CurrentState = stateName; m_StateTime = 0; m_NextEvent = 0; }
		public void Play(string stateName, int layer, float normalizedTime) { Play(stateName); }
		public void SetBool(string name, bool value) { m_Bools[name] = value; }
		public bool GetBool(string name) { return m_Bools.TryGetValue(name, out bool v) && v; }
		/// <summary>
		/// Triggers are dropped here; in Unity they set a parameter the state machine reads.
		/// </summary>
		public void SetTrigger(string name) { }

		void Update()
		{
			if (CurrentState == null) return;
			m_StateTime += Time.deltaTime * speed;
			RuntimeAnimatorController.State state = runtimeAnimatorController?.GetState(CurrentState);
			if (state == null) return;
			string playing = CurrentState;
			while (m_NextEvent < state.Events.Count && state.Events[m_NextEvent].Key <= m_StateTime + 1e-6 && CurrentState == playing)
				gameObject.SendMessage(state.Events[m_NextEvent++].Value, null, SendMessageOptions.DontRequireReceiver);
		}
	}

	// There is no network here: every download ends at once with an error.
	public class WWW : CustomYieldInstruction, IDisposable
	{
		public readonly string url;
		public WWW(string url) { this.url = url; }
		public override bool keepWaiting { get { return false; } }
		public bool isDone { get { return true; } }
		public string error { get { return "no network (stand-in): " + url; } }
		public string text { get { return ""; } }
		public byte[] bytes { get { return new byte[0]; } }
		public void LoadImageIntoTexture(Texture2D texture) { }
		public void Dispose() { }
	}

	public class Collider2D : Behaviour { }
	public class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; }
	public class Collision2D { public GameObject gameObject; public Collider2D collider; }
}
