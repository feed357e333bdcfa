// The lobby and the screens it leads to, built in code: "Lobby" (MenuControllerScript with its update, debug, preview
// and favorites panels, and the slot list's entry that it copies once a game), "FreeCredits" (CFortuneWheel) and
// "Leaderboard" (CLeaderboard). Fields are filled as in Scenes; buttons with no field come from Scenes.MethodButtons.
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	public static class LobbyScenes
	{
		public static void Register()
		{
			SceneManager.SceneBuilders["Lobby"] = BuildLobby;
			SceneManager.SceneBuilders["FreeCredits"] = BuildFreeCredits;
			SceneManager.SceneBuilders["Leaderboard"] = () => { Scenes.Camera("MainCamera"); Screen<CLeaderboard>("Leaderboard", null, Leaderboard); };
		}

		static void BuildLobby() { Lobby(Scenes.Camera("MainCamera")); }

		// The wheel with its reward-day markers (one a line of rewarddays.txt, a text showing that line) and the timer's
		// texts on the time image, which the wheel hides while a spin can be made.
		static void BuildFreeCredits()
		{
			Scenes.Camera("MainCamera");
			CFortuneWheel wheel = Screen<CFortuneWheel>("FreeCredits", w =>
			{
				w.Wheel = Scenes.Child("Wheel", w.transform).transform;
				w.RewardDays = SlotScenes.Data("rewarddays.txt").Select(r =>
				{
					Text day = Scenes.Child("RewardDay", w.transform).AddComponent<Text>();
					day.text = string.Join(" ", r);
					return day.gameObject;
				}).ToList();
			});
			foreach (Text t in new[] { wheel.TimeText, wheel.TimeTextBg }) t.transform.SetParent(wheel.TimeImage.transform, false);
		}

		/// <summary>The lobby's controller with its panels (the tournament screens, panels of the lobby, hold one too).</summary>
		public static MenuControllerScript Lobby(Camera camera)
		{
			MenuControllerScript menu = Screen<MenuControllerScript>("Lobby", m =>
			{
				m.SlotButtonBase = SlotButton();
				// the debug panel moves the scene's main camera
				m.DebugController = Scenes.Child("DebugController", m.transform).AddComponent<DebugControllerScript>();
				m.DebugController.MainCamera = camera;
				Scenes.Fill(m.DebugController, 1);
				Scenes.MethodButtons(m.DebugController);
			});
			// the slot list opens with SlotsButton; the update dialog holds its text, image and button
			menu.SlotsContentParent.SetActive(false);
			UpdateControllerScript update = menu.UpdateController;
			foreach (Component c in new Component[] { update.MessageText, update.MessageRawImage, update.PlayAppButton })
				c.transform.SetParent(update.ContentParent.transform, false);
			update.ContentParent.SetActive(false);
			return menu;
		}

		// The slot list's entry (a prefab): a button with the game's name on it.
		static Button SlotButton()
		{
			GameObject go = new GameObject("SlotButton");
			Engine.MakeAsset(go);
			go.AddComponent<Image>();
			Scenes.Child("NameText", go.transform).AddComponent<Text>();
			return go.AddComponent<Button>();
		}

		// The leaderboard's toggles and pages, one a board of the server stand-in (named after the board); the panel prefab
		// and the pages' contents as on the tournament screens.
		static object Leaderboard(Type _Type, string _Name, Transform _Parent, int _Depth)
		{
			if (_Type == typeof(List<Toggle>)) return TournamentScenes.Toggles(LeaderboardServer.GetBoards(), _Parent);
			if (_Type == typeof(List<ScrollRect>)) return LeaderboardServer.GetBoards().Select(b => (ScrollRect)TournamentScenes.Create(typeof(ScrollRect), b + "Page", _Parent, _Depth)).ToList();
			return TournamentScenes.Create(_Type, _Name, _Parent, _Depth);
		}

		// A screen's controller on an object with its sound, its fields set by _Set and then filled (by _Create's rules if
		// given), and its buttons.
		static T Screen<T>(string _Name, Action<T> _Set = null, Func<Type, string, Transform, int, object> _Create = null) where T : Component
		{
			GameObject go = new GameObject(_Name);
			Scenes.Placeholders(go);
			T controller = go.AddComponent<T>();
			_Set?.Invoke(controller);
			Scenes.Fill(controller, 0, _Create ?? Scenes.Create);
			Scenes.MethodButtons(controller);
			return controller;
		}
	}
}
