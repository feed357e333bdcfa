// The scene table: for each scene name the code loads, the objects that scene held, built in code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
	public static class Scenes
	{
		public static void Register()
		{
			SceneManager.SceneBuilders[Player.BootScene] = BuildLoading;
			LobbyScenes.Register();
			SlotScenes.Register();
			TournamentScenes.Register();
		}

		// The boot scene: CLoading with its lock screen, the main camera it sets the aspect of, and the ad system (kept
		// across scenes) with the Fyber app id of the host's settings.
		static void BuildLoading()
		{
			Camera("MainCamera");
			Controller<CLoading>("Loading");
			new GameObject("ZalsaNia.Ads").AddComponent<ZalsaNia.Ads>().AndroidFyberAppId = Setting("FyberAppId");
		}

		/// <summary>A value of host/data/settings.txt.</summary>
		public static string Setting(string _Name)
		{
			return SlotScenes.Data("settings.txt").First(r => r[0] == _Name)[1];
		}

		public static Camera Camera(string _Name)
		{
			return new GameObject(_Name).AddComponent<Camera>();
		}

		/// <summary>A scene's controller on an object of its own, its public fields filled as the scene set them.</summary>
		public static T Controller<T>(string _Name, Transform _Parent = null) where T : Component
		{
			GameObject go = new GameObject(_Name);
			go.transform.SetParent(_Parent, false);
			T controller = go.AddComponent<T>();
			Fill(controller);
			return controller;
		}

		/// <summary>Gives each public field that the scene would set an object named after the field: components get a
		/// GameObject of their own under the owner, art and sound get blank placeholders. A field already set is kept.</summary>
		public static void Fill(Component _Owner, int _Depth = 0) { Fill(_Owner, _Depth, Create); }

		/// <summary>The same, with the rules of _Create (a field's type, name, parent object and depth -> its value or null).</summary>
		public static void Fill(Component _Owner, int _Depth, Func<Type, string, Transform, int, object> _Create)
		{
			foreach (FieldInfo f in _Owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (f.IsInitOnly || Serialized(_Owner, f)) continue;
				object current = f.GetValue(_Owner);
				bool empty = current == null || (current is UnityEngine.Object o && o == null) || (current is System.Collections.ICollection c && c.Count == 0);
				if (!empty) continue;
				object value = _Create(f.FieldType, f.Name, _Owner.transform, _Depth);
				if (value != null) f.SetValue(_Owner, value);
			}
			WireButtons(_Owner);
		}

		/// <summary>A field the scene file holds but the inspector hides: as Unity loads it, an array or list is empty, not
		/// null; the code sets the rest. Answers whether the field is such a one.</summary>
		public static bool Serialized(Component _Owner, FieldInfo _Field)
		{
			if (!_Field.IsDefined(typeof(HideInInspector), true)) return false;
			Type t = _Field.FieldType;
			if (_Field.GetValue(_Owner) == null && (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))))
				_Field.SetValue(_Owner, t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t));
			return true;
		}

		/// <summary>Wires each button field to the owner's method of that purpose: buttons.txt, else XButton -> OnXButtonClick.
		/// A button that buttons.txt names for the owner's class, which has no field for it, is made under the owner.</summary>
		public static void WireButtons(Component _Owner)
		{
			Type type = _Owner.GetType();
			List<string[]> rows = SlotScenes.Data("buttons.txt").Where(r => r.Length == 2 || r[0] == type.Name).Select(r => r.Skip(r.Length - 2).ToArray()).ToList();
			foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => f.FieldType == typeof(UnityEngine.UI.Button)))
			{
				string[] row = rows.FirstOrDefault(r => r[0] == f.Name);
				Wire(f.GetValue(_Owner) as UnityEngine.UI.Button, _Owner, Method(_Owner, row?[1]) ?? Method(_Owner, "On" + f.Name + "Click"));
			}
			MakeButtons(_Owner, SlotScenes.Data("buttons.txt").Where(r => r.Length >= 3 && r[0] == type.Name).Select(r => r.Skip(1).ToArray()));
		}

		/// <summary>The buttons of the owner's panel that no field names: XButton for every OnXButtonClick without a field.</summary>
		public static void MethodButtons(Component _Owner)
		{
			MakeButtons(_Owner, _Owner.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name.StartsWith("On") && m.Name.EndsWith("ButtonClick"))
				.Select(m => new[] { m.Name.Substring(2, m.Name.Length - 7), m.Name }));
		}

		// Each (BUTTON, METHOD[, ARG]) that the owner has no field or child for: a child button pressing its method (with the int ARG).
		static void MakeButtons(Component _Owner, IEnumerable<string[]> _Buttons)
		{
			foreach (string[] b in _Buttons.Where(b => _Owner.GetType().GetField(b[0]) == null && _Owner.transform.Find(b[0]) == null && Method(_Owner, b[1], b.Length > 2) != null).ToList())
			{
				GameObject go = Child(b[0], _Owner.transform);
				go.AddComponent<UnityEngine.UI.Image>();
				Wire(go.AddComponent<UnityEngine.UI.Button>(), _Owner, Method(_Owner, b[1], b.Length > 2), b.Length > 2 ? b[2] : null);
			}
		}

		static MethodInfo Method(Component _Owner, string _Name, bool _IntArg = false)
		{
			return _Name == null ? null : _Owner.GetType().GetMethod(_Name, BindingFlags.Instance | BindingFlags.Public, null, _IntArg ? new[] { typeof(int) } : Type.EmptyTypes, null);
		}

		static void Wire(UnityEngine.UI.Button _Button, Component _Owner, MethodInfo _Method, string _Arg = null)
		{
			if (_Button != null && _Method != null && _Arg != null) _Button.onClick.AddListener(() => _Method.Invoke(_Owner, new object[] { int.Parse(_Arg) }));
			else if (_Button != null && _Method != null) _Button.onClick.AddListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), _Owner, _Method));
		}

		/// <summary>The blank sound, animation and sprite that a scene object's code may ask for.</summary>
		public static void Placeholders(GameObject _Object)
		{
			_Object.AddComponent<AudioSource>();
			_Object.AddComponent<Animator>();
			_Object.AddComponent<SpriteRenderer>();
		}

		public static object Create(Type _Type, string _Name, Transform _Parent, int _Depth)
		{
			if (_Type == typeof(GameObject))
			{
				GameObject go = Child(_Name, _Parent);
				Placeholders(go);
				return go;
			}
			if (_Type == typeof(AudioClip)) return new AudioClip(_Name, 0.5f);
			if (_Type == typeof(Sprite)) return new Sprite(_Name);
			if (_Type == typeof(Material)) return new Material(_Name);
			if (_Type == typeof(RuntimeAnimatorController)) return new RuntimeAnimatorController(_Name);
			if (typeof(Component).IsAssignableFrom(_Type) && !_Type.IsAbstract && _Type != typeof(Transform) && _Type != typeof(RectTransform))
			{
				// A component of the game's own (a panel, a sub-game) is filled in turn, one level deep.
				if (_Type.Assembly != typeof(GameObject).Assembly && _Depth > 0) return null;
				GameObject go = Child(_Name, _Parent);
				Component c = go.AddComponent(_Type);
				if (_Type == typeof(UnityEngine.UI.Button)) go.AddComponent<UnityEngine.UI.Image>();
				if (_Type.Assembly != typeof(GameObject).Assembly) Fill(c, _Depth + 1);
				return c;
			}
			return null;
		}

		public static GameObject Child(string _Name, Transform _Parent)
		{
			GameObject go = new GameObject(_Name);
			go.transform.SetParent(_Parent, false);
			return go;
		}
	}
}
