// The tournament screens: the list (TournamentsMenu), one tournament's info (TournamentInfo, which a row's Info opens)
// and the history (TournamentsHistory). Each is its controller, filled by reflection over its fields; TournamentInfo's
// NotEnoughCreditPanel holds its text and starts hidden.
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	public static class TournamentScenes
	{
		static readonly Dictionary<string, string> s_Controllers = new Dictionary<string, string>
		{
			{ "TournamentsMenu", "CTournamentsMenu" }, { "TournamentInfo", "CTournamentInfo" }, { "TournamentsHistory", "CTournamentHistory" }
		};

		static Type Controller(string _Scene) { return typeof(CSlotMachineBase).Assembly.GetType(s_Controllers[_Scene]); }

		public static void Register()
		{
			foreach (string scene in s_Controllers.Keys)
			{
				Type type = Controller(scene);
				SceneManager.SceneBuilders[scene] = () => Build(type);
			}
		}

		static void Build(Type _Controller)
		{
			Scenes.Camera("MainCamera");
			GameObject go = new GameObject(_Controller.Name);
			go.AddComponent<AudioSource>();
			Component controller = go.AddComponent(_Controller);
			Scenes.Fill(controller, 0, Create);
			// TournamentInfo's panel for too few credits holds its message (texts.txt) and starts hidden
			if (controller is CTournamentInfo info)
			{
				string[] row = SlotScenes.Data("texts.txt").First(r => r[0] == "NotEnoughCreditPanel");
				Scenes.Child(row[1], info.NotEnoughCreditPanel.transform).AddComponent<Text>().text = string.Join(" ", row.Skip(2));
				info.NotEnoughCreditPanel.SetActive(false);
			}
		}

		// The type toggles and their pages, one a tournament type of the server's list (toggles named after the types);
		// a field XBase is a prefab; a scroll view has its content.
		public static object Create(Type _Type, string _Name, Transform _Parent, int _Depth)
		{
			if (_Type == typeof(MenuControllerScript)) return LobbyScenes.Lobby(UnityEngine.Object.FindObjectOfType<Camera>());
			if (_Type == typeof(List<Toggle>)) return Toggles(Types(), _Parent);
			if (_Type == typeof(List<RectTransform>)) return Types().Select(t => (RectTransform)Scenes.Child(t + "Page", _Parent).transform).ToList();
			if (_Type == typeof(ScrollRect))
			{
				ScrollRect scroll = Scenes.Child(_Name, _Parent).AddComponent<ScrollRect>();
				scroll.content = (RectTransform)Scenes.Child("Content", scroll.transform).transform;
				return scroll;
			}
			if (_Name.EndsWith("Base") && typeof(MonoBehaviour).IsAssignableFrom(_Type))
			{
				GameObject prefab = new GameObject(_Name);
				Engine.MakeAsset(prefab);
				Component c = prefab.AddComponent(_Type);
				Scenes.Fill(c, _Depth + 1);
				return c;
			}
			return Scenes.Create(_Type, _Name, _Parent, _Depth);
		}

		/// <summary>One toggle a name, named after it, in one group under _Parent.</summary>
		public static List<Toggle> Toggles(IEnumerable<string> _Names, Transform _Parent)
		{
			ToggleGroup group = _Parent.gameObject.AddComponent<ToggleGroup>();
			return _Names.Select(n => { Toggle toggle = Scenes.Child(n, _Parent).AddComponent<Toggle>(); toggle.group = group; return toggle; }).ToList();
		}

		static IEnumerable<string> Types() { return TournamentServer.GetTournaments().Select(t => t.Type); }
	}
}
