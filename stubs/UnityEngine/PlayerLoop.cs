// Stand-in for the Unity player loop: Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy, coroutines,
// Invoke, SendMessage, Destroy at the end of the frame, Instantiate as a deep copy, and scene loading.
// Engine is the stand-in's own class: the host calls Engine.Frame() once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class YieldInstruction { }
	public class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
	/// <summary>
	/// Treated like yield return null, so the routine resumes on the next frame instead of at the
	/// end of the current one as in Unity.
	/// </summary>
	public class WaitForEndOfFrame : YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal bool m_Done;
		internal Coroutine m_WaitFor;
		internal double m_WaitUntil;
		internal int m_ResumeFrame;
		internal CustomYieldInstruction m_WaitCustom;
	}

	public static class Engine
	{
		internal class InvokeEntry { public MonoBehaviour m_Owner; public string m_Method; public double m_Time; public float m_Rate; }

		internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		internal static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, double>> s_DestroyQueue = new List<KeyValuePair<Object, double>>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
		static int s_Suspend;
		static string s_PendingScene;

		/// <summary>Errors thrown by game code inside the loop (Unity logs them and goes on).</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		/// <summary>Every live GameObject, in creation order.</summary>
		public static IReadOnlyList<GameObject> GameObjects { get { return s_GameObjects; } }

		/// <summary>Creates objects as a loaded scene does: fields are set before any Awake/OnEnable runs.</summary>
		public static void Build(Action _Build)
		{
			s_Suspend++;
			try { _Build(); }
			finally { Resume(); }
		}

		/// <summary>Marks a GameObject as an asset (a prefab): it is not in the scene and only its copies run.</summary>
		public static void MakeAsset(GameObject _Object) { _Object.m_IsAsset = true; }

		/// <summary>Clears the whole world without sending any message, as a fresh start of the player (used between tests).</summary>
		public static void Reset()
		{
			foreach (GameObject go in s_GameObjects)
			{
				go.m_Destroyed = true;
				foreach (Component c in go.m_Components) c.m_Destroyed = true;
			}
			s_GameObjects.Clear(); s_Behaviours.Clear(); s_Coroutines.Clear(); s_Invokes.Clear(); s_DestroyQueue.Clear();
			s_PendingScene = null; Errors.Clear();
			Time.Reset();
		}

		/// <summary>Runs one frame of the player loop.</summary>
		public static void Frame()
		{
			Time.Advance(Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 60f);
			// FixedUpdate is never called here, unlike Unity, which calls it on a fixed timestep
			// before Update.
			foreach (Behaviour b in s_Behaviours.ToList())
				if (b.m_OnEnabled && !b.m_Started && !b.m_Destroyed) { b.m_Started = true; Call(b, "Start"); }
			foreach (Behaviour b in s_Behaviours.ToList())
				if (b.m_OnEnabled && b.m_Started && !b.m_Destroyed) Call(b, "Update");
			foreach (InvokeEntry inv in s_Invokes.ToList())
			{
				if (!s_Invokes.Contains(inv) || Time.s_Time + 1e-6 < inv.m_Time) continue;
				if (inv.m_Owner.m_Destroyed) { s_Invokes.Remove(inv); continue; }
				if (inv.m_Rate > 0f) inv.m_Time += inv.m_Rate; else s_Invokes.Remove(inv);
				Call(inv.m_Owner, inv.m_Method);
			}
			foreach (Coroutine co in s_Coroutines.ToList()) Step(co);
			foreach (Behaviour b in s_Behaviours.ToList())
				if (b.m_OnEnabled && b.m_Started && !b.m_Destroyed) Call(b, "LateUpdate");
			EndOfFrame();
		}

		static void EndOfFrame()
		{
			foreach (var entry in s_DestroyQueue.ToList())
				if (entry.Value <= Time.s_Time + 1e-6) { s_DestroyQueue.Remove(entry); DestroyNow(entry.Key); }
			if (s_PendingScene != null)
			{
				string scene = s_PendingScene;
				s_PendingScene = null;
				foreach (GameObject go in s_GameObjects.Where(g => g.transform.parent == null && !g.m_DontDestroy).ToList()) DestroyNow(go);
				SceneManager.s_ActiveScene = scene;
				Build(SceneManager.SceneBuilders[scene]);
			}
		}

		internal static void LoadScene(string _Name)
		{
			if (!SceneManager.SceneBuilders.ContainsKey(_Name)) throw new ArgumentException("Scene '" + _Name + "' couldn't be loaded: it is not in the host's scene table");
			s_PendingScene = _Name;
		}

		// --- lifecycle -------------------------------------------------------------------------------------------------

		static void Resume()
		{
			if (--s_Suspend > 0) return;
			foreach (GameObject go in s_GameObjects.ToList())
				foreach (Component c in go.m_Components.ToList()) Refresh(c);
		}

		internal static void ComponentAdded(Component c)
		{
			if (c is Behaviour b) s_Behaviours.Add(b);
			if (s_Suspend == 0) Refresh(c);
		}

		internal static void HierarchyActiveChanged(GameObject go)
		{
			if (s_Suspend > 0) return;
			foreach (GameObject g in go.Hierarchy().ToList())
				foreach (Component c in g.m_Components.ToList()) Refresh(c);
		}

		internal static void RefreshEnabled(Behaviour b) { if (s_Suspend == 0) Refresh(b); }

		static void Refresh(Component c)
		{
			if (c.m_Destroyed || c.m_GameObject == null) return;
			bool active = c.m_GameObject.activeInHierarchy;
			if (active && !c.m_Awoken) { c.m_Awoken = true; Call(c, "Awake"); }
			if (c is Behaviour b && !b.m_Destroyed)
			{
				bool on = b.m_Enabled && b.m_GameObject.activeInHierarchy;
				if (on && !b.m_OnEnabled) { b.m_OnEnabled = true; Call(b, "OnEnable"); }
				else if (!on && b.m_OnEnabled) { b.m_OnEnabled = false; Call(b, "OnDisable"); }
			}
			if (!c.m_GameObject.activeInHierarchy && c is MonoBehaviour m) StopCoroutines(m, co => true);
		}

		internal static void Destroy(Object obj, float t)
		{
			if (obj is null || obj.m_Destroyed) return;
			s_DestroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.m_Destroyed) return;
			if (obj is GameObject go)
			{
				foreach (GameObject g in go.Hierarchy().Reverse().ToList())
				{
					foreach (Component c in g.m_Components.ToList()) DestroyComponent(c);
					g.m_Destroyed = true;
					s_GameObjects.Remove(g);
				}
				go.transform.m_Parent?.m_Children.Remove(go.transform);
				go.transform.m_Parent = null;
			}
			else if (obj is Component c)
			{
				DestroyComponent(c);
				c.m_GameObject.m_Components.Remove(c);
			}
			else obj.m_Destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.m_Destroyed) return;
			if (c is Behaviour b && b.m_OnEnabled) { b.m_OnEnabled = false; Call(b, "OnDisable"); }
			if (c.m_Awoken) Call(c, "OnDestroy");
			if (c is MonoBehaviour m) { StopCoroutines(m, co => true); s_Invokes.RemoveAll(i => i.m_Owner == m); }
			if (c is Behaviour b2) s_Behaviours.Remove(b2);
			c.m_Destroyed = true;
		}

		// --- messages --------------------------------------------------------------------------------------------------

		internal static MethodInfo FindMethod(Type type, string name, int paramCount)
		{
			var key = (type, name, paramCount);
			if (s_Methods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && (paramCount < 0 || m.GetParameters().Length == paramCount));
			return s_Methods[key] = found;
		}

		static bool Call(Component c, string name) { return CallMessage(c, name, null, false); }

		internal static bool CallMessage(Component c, string name, object value, bool withArgument = true)
		{
			MethodInfo m = FindMethod(c.GetType(), name, 0) ?? (withArgument ? FindMethod(c.GetType(), name, 1) : null);
			if (m == null) return false;
			object[] args = null;
			if (m.GetParameters().Length == 1)
			{
				Type p = m.GetParameters()[0].ParameterType;
				args = new[] { value != null && !p.IsInstanceOfType(value) ? Convert.ChangeType(value, p) : value ?? (p.IsValueType ? Activator.CreateInstance(p) : null) };
			}
			try
			{
				object result = m.Invoke(c, args);
				if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
			}
			catch (TargetInvocationException e) { Report(e.InnerException); }
			return true;
		}

		internal static void Report(Exception e)
		{
			Errors.Add(e);
			Debug.LogException(e);
		}

		// --- coroutines and invokes ------------------------------------------------------------------------------------

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			// StopCoroutine(string) matches this name, so it stops any running coroutine from that
			// iterator method however it was started; Unity stops only those started through the
			// string overload.
			Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = routine.GetType().Name.Split('>')[0].TrimStart('<') };
			s_Coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			bool more;
			try { more = co.m_Routine.MoveNext(); }
			catch (Exception e) { Report(e); more = false; }
			if (!more || co.m_Done) { Finish(co); return; }
			object current = co.m_Routine.Current;
			// The wait counts simulated time that Time.timeScale never scales, while Unity scales
			// WaitForSeconds by timeScale.
			if (current is WaitForSeconds w) co.m_WaitUntil = Time.s_Time + w.m_Seconds;
			else if (current is Coroutine c) co.m_WaitFor = c;
			else if (current is CustomYieldInstruction y) co.m_WaitCustom = y;
			else if (current is IEnumerator e) co.m_WaitFor = StartCoroutine(co.m_Owner, e);
			else co.m_ResumeFrame = Time.frameCount + 1;
		}

		static void Step(Coroutine co)
		{
			if (co.m_Done) return;
			if (co.m_Owner.m_Destroyed || !co.m_Owner.gameObject.activeInHierarchy) { Finish(co); return; }
			if (Time.frameCount < co.m_ResumeFrame || Time.s_Time + 1e-6 < co.m_WaitUntil) return;
			if (co.m_WaitFor != null && !co.m_WaitFor.m_Done) return;
			if (co.m_WaitCustom != null && co.m_WaitCustom.keepWaiting) return;
			co.m_WaitFor = null; co.m_WaitCustom = null; co.m_WaitUntil = 0;
			Advance(co);
		}

		static void Finish(Coroutine co)
		{
			co.m_Done = true;
			s_Coroutines.Remove(co);
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine co in s_Coroutines.Where(c => c.m_Owner == owner && match(c)).ToList()) Finish(co);
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
		{
			s_Invokes.Add(new InvokeEntry { m_Owner = owner, m_Method = method, m_Time = Time.s_Time + time, m_Rate = rate });
		}

		// --- Instantiate ---------------------------------------------------------------------------------------------

		internal static Object Clone(Object original, Transform parent)
		{
			if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			// Objects that are neither GameObjects nor components are returned as they are, not
			// copied, whereas Unity makes a new copy of them, a ScriptableObject for example.
			if (source == null) return original;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();
			s_Suspend++;
			try
			{
				GameObject copy = CopyTree(source, map, pairs);
				copy.name = source.name + "(Clone)";
				Func<object, object> remap = o => o != null && map.TryGetValue(o, out object r) ? r : o;
				foreach (var pair in pairs)
				{
					RemapFields(pair.Value, remap);
					pair.Value.OnCloned(remap);
				}
				if (parent != null) copy.transform.SetParent(parent, false);
			}
			finally { Resume(); }
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			Transform t = (Transform)source.transform.ShallowCopy();
			t.m_Parent = null; t.m_Children = new List<Transform>();
			GameObject copy = new GameObject(source.name, t) { m_ActiveSelf = source.m_ActiveSelf, tag = source.tag, layer = source.layer };
			map[source] = copy; map[source.transform] = t;
			foreach (Component c in source.m_Components)
			{
				if (c is Transform) continue;
				// The copy takes every field, private and non-serialized ones included, while
				// Unity's Instantiate copies only serialized fields.
				Component n = c.ShallowCopy();
				n.m_GameObject = copy; n.m_Awoken = false;
				if (n is Behaviour b) { b.m_OnEnabled = false; b.m_Started = false; }
				copy.m_Components.Add(n);
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
				ComponentAdded(n);
			}
			foreach (Transform child in source.transform.m_Children)
			{
				GameObject childCopy = CopyTree(child.gameObject, map, pairs);
				childCopy.transform.m_Parent = t;
				t.m_Children.Add(childCopy.transform);
			}
			return copy;
		}

		static void RemapFields(Component c, Func<object, object> remap)
		{
			for (Type type = c.GetType(); type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = f.GetValue(c);
					// Other collections such as dictionaries, and nested plain objects, stay
					// shared with the original unless OnCloned copies them; Unity's serialization
					// gives a copy its own nested serializable objects.
					if (value is Object) f.SetValue(c, remap(value));
					else if (value is Array array && !f.FieldType.GetElementType().IsPrimitive)
					{
						Array copy = (Array)array.Clone();
						for (int i = 0; i < copy.Length; i++) copy.SetValue(remap(copy.GetValue(i)), i);
						f.SetValue(c, copy);
					}
					else if (value is IList list && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
					{
						IList copy = (IList)Activator.CreateInstance(f.FieldType);
						foreach (object item in list) copy.Add(remap(item));
						f.SetValue(c, copy);
					}
				}
		}
	}
}
