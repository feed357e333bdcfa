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
			SceneManager.SceneBuilders["Lobby"] = () => { };
			SlotScenes.Register();
			TournamentScenes.Register();
		}

		// The boot scene: CLoading with its lock screen, and the main camera it sets the aspect of.
		static void BuildLoading()
		{
			Camera("MainCamera");
			Controller<CLoading>("Loading");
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
			List<string[]> rows = SlotScenes.Data("buttons.txt").Where(r => r.Length == 2 || r[0] == type.Name).ToList();
			foreach (string[] row in rows.Where(r => r.Length == 3 && type.GetField(r[1]) == null))
				Wire((UnityEngine.UI.Button)Create(typeof(UnityEngine.UI.Button), row[1], _Owner.transform, 0), _Owner, row[2]);
			foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => f.FieldType == typeof(UnityEngine.UI.Button)))
			{
				string[] row = rows.FirstOrDefault(r => r[r.Length - 2] == f.Name);
				Wire(f.GetValue(_Owner) as UnityEngine.UI.Button, _Owner, row != null ? row[row.Length - 1] : "On" + f.Name + "Click");
			}
		}

		static void Wire(UnityEngine.UI.Button _Button, Component _Owner, string _Method)
		{
			MethodInfo m = _Owner.GetType().GetMethod(_Method, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
			if (_Button != null && m != null) _Button.onClick.AddListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), _Owner, m));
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
