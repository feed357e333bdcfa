// Plays the part of the Unity player: the scene table, the frame loop and the typed commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	public static class Player
	{
		/// <summary>The scene the player starts with: the one holding CLoading.</summary>
		public const string BootScene = "Loading";

		/// <summary>Fills the scene table and loads the boot scene, as the Unity player starts the first scene.</summary>
		public static void Start(string _Scene = BootScene)
		{
			Scenes.Register();
			SceneManager.LoadScene(_Scene);
			Frames(1);
		}

		public static void Frames(int _Count)
		{
			for (int i = 0; i < _Count; i++) Engine.Frame();
		}

		public static void Wait(float _Seconds)
		{
			double end = Time.time + _Seconds - 1e-6;
			while (Time.time < end) Engine.Frame();
		}

		/// <summary>Runs one typed command and answers with the screen (or with what went wrong).</summary>
		public static string Execute(string _Line)
		{
			string[] parts = _Line.Trim().Split(new[] { ' ' }, 2);
			string command = parts[0], arg = parts.Length > 1 ? parts[1].Trim() : "";
			try
			{
				switch (command)
				{
					case "press": return Press(arg) ?? Screen();
					case "click": return Click(arg) ?? Screen();
					case "toggle": return Toggle(arg) ?? Screen();
					case "wait":
						float seconds;
						if (!float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
							return "wait takes a number of seconds";
						Wait(seconds);
						return Screen();
					case "screen": Frames(1); return Screen();
					default: return "commands: press NAME, click NAME, toggle NAME, wait SECONDS, screen, quit";
				}
			}
			catch (Exception e)
			{
				return "error: " + (e.InnerException ?? e).Message;
			}
		}

		static IEnumerable<T> Active<T>() where T : Component
		{
			return Engine.GameObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>());
		}

		static IEnumerable<Button> Pressable() { return Active<Button>().Where(b => b.isActiveAndEnabled && b.interactable); }

		static string Press(string _Name)
		{
			Button button = Pressable().FirstOrDefault(b => b.name == _Name);
			if (button == null) return "no button '" + _Name + "' to press; buttons: " + string.Join(", ", Pressable().Select(b => b.name).Distinct());
			button.onClick.Invoke();
			Frames(1);
			return null;
		}

		static string Click(string _Name)
		{
			// like Unity, only an object with an enabled collider gets mouse clicks
			GameObject target = Engine.GameObjects.FirstOrDefault(g => g.activeInHierarchy && g.name == _Name && g.GetComponents<Collider2D>().Any(c => c.enabled));
			if (target == null) return "nothing named '" + _Name + "' to click; clickable: " + string.Join(", ", Engine.GameObjects.Where(g => g.activeInHierarchy && g.GetComponents<Collider2D>().Any(c => c.enabled)).Select(g => g.name));
			target.SendMessage("OnMouseDown", null, SendMessageOptions.DontRequireReceiver);
			target.SendMessage("OnMouseUp", null, SendMessageOptions.DontRequireReceiver);
			Frames(1);
			return null;
		}

		static string Toggle(string _Name)
		{
			UnityEngine.UI.Toggle toggle = Active<UnityEngine.UI.Toggle>().FirstOrDefault(t => t.name == _Name && t.interactable);
			if (toggle == null) return "no toggle '" + _Name + "'; toggles: " + string.Join(", ", Active<UnityEngine.UI.Toggle>().Select(t => t.name));
			toggle.isOn = !toggle.isOn;
			Frames(1);
			return null;
		}

		/// <summary>The symbols a slot machine shows, top row first, by their type name (empty when no slot is shown).</summary>
		public static string[][] SymbolGrid()
		{
			CSlotMachineBase machine = Active<CSlotMachineBase>().FirstOrDefault();
			if (machine == null) return new string[0][];
			Vector2 cell = (Vector2)machine.GetType().GetMethod("GetCellSize").Invoke(machine, null);
			CSymbolBase[] symbols = Active<CSymbolBase>().ToArray();
			return Enumerable.Range(0, CSlotMachineBase.SymbolsCount).Select(row => Enumerable.Range(0, CSlotMachineBase.ReelsCount).Select(reel =>
			{
				Vector2 pos = machine.CoordToPos(new Vector2(reel, CSlotMachineBase.SymbolsCount - 1 - row));
				CSymbolBase symbol = symbols.FirstOrDefault(s => Mathf.Abs(s.transform.position.x - pos.x) < cell.x / 2 && Mathf.Abs(s.transform.position.y - pos.y) < cell.y / 2);
				return symbol == null ? "-" : symbol.GetType().GetField("Type").GetValue(symbol).ToString();
			}).ToArray()).ToArray();
		}

		static IEnumerable<string> Grid() { return SymbolGrid().Select(r => "| " + string.Join(" ", r.Select(n => n.PadRight(10))) + "|"); }

		/// <summary>What the screen shows: the scene, every active text by object name, the buttons that can be pressed.</summary>
		public static string Screen()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("== scene " + SceneManager.GetActiveScene().name + " (time " + Time.time.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + " s)");
			// the copies a game makes of one text (e.g. the pay lines' numbers) stand on one line
			var texts = Active<Component>().Where(c => (c is Text || c is TMP_Text) && ((Behaviour)c).enabled)
				.Select((c, i) => new { c.name, i, text = (c is Text t ? t.text : ((TMP_Text)c).text) ?? "" }).Where(x => x.text.Length > 0);
			foreach (var group in texts.GroupBy(x => x.name.EndsWith("(Clone)") ? x.name : x.name + "#" + x.i))
				sb.AppendLine("  " + group.First().name + ": " + string.Join(", ", group.Select(x => x.text.Replace("\n", " | "))));
			foreach (string row in Grid()) sb.AppendLine("  " + row);
			UnityEngine.UI.Toggle[] toggles = Active<UnityEngine.UI.Toggle>().Where(t => t.isActiveAndEnabled && t.interactable).ToArray();
			if (toggles.Length > 0) sb.AppendLine("  toggles: " + string.Join(", ", toggles.Select(t => t.name + (t.isOn ? " (on)" : ""))));
			sb.Append("  buttons: " + string.Join(", ", Pressable().Select(b => b.name).Distinct()));
			return sb.ToString();
		}
	}
}
