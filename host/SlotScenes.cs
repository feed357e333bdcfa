// One generic builder for a slot game's scene: the machine CSlotMachine<Game> and, by reflection over its public
// fields, the reels and their strips, symbols with their pay table, pay lines, bet steps, bonus and risk games,
// the menu, texts and buttons wired to the machine. Data the code cannot supply is read from host/data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	/// <summary>
	/// Build makes a whole slot scene, and the other members serve it. Create is the rule Fill
	/// applies to each empty field, Symbols caches one set of symbol prefabs per symbol type, and
	/// Row and Data read the files under data. s_Symbols and s_Game are set at the start of Build,
	/// so Symbols and Row rely on Build having begun.
	/// </summary>
	public static class SlotScenes
	{
		/// <summary>"Slot1", which the tournament info screen loads, is this game's scene under a second name.</summary>
		public const string Slot1Game = "LuckyCoin";

		/// <summary>
		/// Each reel's BaseSymbols strip has this many entries, filled by repeating one round of
		/// symbols.
		/// </summary>
		const int StripLength = 120;

		/// <summary>Every slot game the build holds, by scene name (the machine class without "CSlotMachine").</summary>
		public static IEnumerable<string> Games
		{
			get
			{
				// Takes the types in the game assembly that derive from CSlotMachineBase and whose
				// names start with "CSlotMachine", strips that prefix and sorts them by name; for
				// example CSlotMachineLuckyCoin yields "LuckyCoin".
				return typeof(CSlotMachineBase).Assembly.GetTypes()
					.Where(t => t.IsSubclassOf(typeof(CSlotMachineBase)) && t.Name.StartsWith("CSlotMachine"))
					.Select(t => t.Name.Substring("CSlotMachine".Length)).OrderBy(n => n);
			}
		}

		public static void Register()
		{
			foreach (string game in Games)
			{
				// A copy of the loop variable gives each lambda its own game name.
				string name = game;
				SceneManager.SceneBuilders[name] = () => Build(name);
			}
			// "Slot1" builds the same machine as Slot1Game's own scene.
			SceneManager.SceneBuilders["Slot1"] = () => Build(Slot1Game);
		}

		/// <summary>
		/// Symbol prefabs by symbol type; they are shared by every reel strip and by the menu's pay
		/// table.
		/// </summary>
		static Dictionary<Type, Component[]> s_Symbols;
		/// <summary>
		/// The game being built; Row uses it to prefer rows that start with this game's name.
		/// </summary>
		static string s_Game;

		public static CSlotMachineBase Build(string _Game)
		{
			// Cleared on each Build, so a new scene gets symbol prefabs made for its own game.
			s_Symbols = new Dictionary<Type, Component[]>();
			s_Game = _Game;
			foreach (string camera in new[] { "MainCamera", "IconsCamera", "LinesCamera", "UICamera" }) Scenes.Camera(camera);
			new GameObject("Canvas").AddComponent<Canvas>();

			Type type = typeof(CSlotMachineBase).Assembly.GetType("CSlotMachine" + _Game);
			GameObject go = new GameObject(_Game);
			CSlotMachineBase machine = (CSlotMachineBase)go.AddComponent(type);
			// Fill runs first, so values from fields.txt (game, field, value) override it;
			// ChangeType with the invariant culture turns a value such as "1.5" into the field's
			// type.
			Fill(machine);
			foreach (string[] row in Data("fields.txt").Where(r => r[0] == _Game))
			{
				FieldInfo field = type.GetField(row[1]);
				field.SetValue(machine, Convert.ChangeType(row[2], field.FieldType, CultureInfo.InvariantCulture));
			}
			// Runs after Fill because each row points at a field of the bonus game, which Fill has
			// already created.
			foreach (string[] row in Data("animations.txt").Where(r => r[0] == _Game)) Animation(machine, row);
			// The first word of each hidden.txt row names a field; if the machine has it, its
			// object starts inactive, whether the field holds a component or a GameObject.
			foreach (FieldInfo field in Data("hidden.txt").Select(r => type.GetField(r[0])).Where(f => f != null))
				((field.GetValue(machine) as Component)?.gameObject ?? field.GetValue(machine) as GameObject)?.SetActive(false);
			return machine;
		}

		// The slot rules first, then the generic ones of Scenes.
		static void Fill(Component _Owner, int _Depth = 0) { Scenes.Fill(_Owner, _Depth, Create); }

		static object Create(Type _Type, string _Name, Transform _Parent, int _Depth)
		{
			// The element type of an array, or the first type argument of a generic type; null for
			// any other type.
			Type element = _Type.IsArray ? _Type.GetElementType() : _Type.IsGenericType ? _Type.GetGenericArguments()[0] : null;
			// Reels come before the generic rules: one component per reel, named after the field
			// plus its index, each built and filled through Component.
			if (element != null && element.Name.StartsWith("CReel"))
				return Collection(_Type, Enumerable.Range(0, CSlotMachineBase.ReelsCount).Select(i => Component(element, _Name + i, _Parent, _Depth)));
			// a reel's strip; elsewhere (a book's icons) the plain symbols, one each
			if (element != null && element.IsSubclassOf(typeof(CSymbolBase)))
				return Collection(_Type, _Name == "BaseSymbols" ? Strip(element, _Parent.GetSiblingIndex()) : Symbols(element).Where(s => s.name.Split('_')[1].All(char.IsDigit)));
			// An int[] field with "Bet" in its name gets the first row of bets.txt, each number
			// truncated to int.
			if (_Type == typeof(int[]) && _Name.Contains("Bet")) return Numbers(Data("bets.txt")[0]).Select(n => (int)n).ToArray();
			// Words 5 to 7 of each lines.txt row are a line's red, green and blue, the same
			// columns PayLineConfig reads.
			if (_Type == typeof(Color[])) return Data("lines.txt").Select(l => Numbers(l)).Select(n => new Color(n[5], n[6], n[7])).ToArray();
			if (element == typeof(AudioClip)) return Collection(_Type, Enumerable.Range(0, 16).Select(i => new AudioClip(_Name + i, 0.5f)));
			// One card per ECardType except CT_Joker, each with a sprite named after its type.
			if (element == typeof(CCardData)) return Collection(_Type, Enum.GetValues(typeof(ECardType)).Cast<ECardType>().Where(t => t != ECardType.CT_Joker).Select(t => new CCardData { m_Type = t, m_Sprite = new Sprite(t.ToString()) }));
			if (element == typeof(CCard)) return Collection(_Type, Enumerable.Range(0, 4).Select(i => Component(typeof(CCard), _Name + i, _Parent, _Depth)));
			if (element == typeof(CTournamentParticipantUI)) return Collection(_Type, Enumerable.Range(0, 5).Select(i => Component(element, _Name + i, _Parent, _Depth)));
			// A collection of engine components gets one per reel, built by the generic rules.
			if (element != null && typeof(Component).IsAssignableFrom(element) && element.Assembly == typeof(GameObject).Assembly)
				return Collection(_Type, Enumerable.Range(0, CSlotMachineBase.ReelsCount).Select(i => Scenes.Create(element, _Name + i, _Parent, _Depth)));
			if (_Type == typeof(CPayLine)) return PayLine(_Parent);
			if (_Type == typeof(CPayLineConfig)) return PayLineConfig(_Parent);
			if (_Type == typeof(CMenuInfo)) return MenuInfo(_Parent);
			// Components of the game's own are made and filled down to depth 1. At depth 2 Create
			// returns null and Fill leaves the field unset, so the machine (depth 0), its child
			// (1) and a grandchild (2) are made, and the grandchild's component fields stay empty.
			if (typeof(Component).IsAssignableFrom(_Type) && _Type.Assembly == typeof(CSlotMachineBase).Assembly && !_Type.IsAbstract)
				return _Depth < 2 ? Component(_Type, _Name, _Parent, _Depth) : null;
			return Scenes.Create(_Type, _Name, _Parent, _Depth);
		}

		/// <summary>
		/// Collects the items into a List of the element type. A list field gets that list; an
		/// array field gets a copy of it.
		/// </summary>
		static object Collection(Type _Type, IEnumerable _Items)
		{
			Type element = _Type.IsArray ? _Type.GetElementType() : _Type.GetGenericArguments()[0];
			IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
			foreach (object item in _Items) list.Add(item);
			if (!_Type.IsArray) return list;
			Array array = Array.CreateInstance(element, list.Count);
			list.CopyTo(array, 0);
			return array;
		}

		static Component Component(Type _Type, string _Name, Transform _Parent, int _Depth)
		{
			GameObject go = Scenes.Child(_Name, _Parent);
			Scenes.Placeholders(go);
			Component c = go.AddComponent(_Type);
			// what is clicked (a risk card) has a collider, as Unity needs for OnMouseDown/OnMouseUp
			if (_Type.GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) != null) go.AddComponent<BoxCollider2D>();
			// Fills the new component one level deeper with the slot rules, so the depth limit in
			// Create is reached.
			Fill(c, _Depth + 1);
			return c;
		}

		// --- symbols and strips ------------------------------------------------------------------------------------------

		// One prefab a symbol type: its Type, Prefix and PayData (ST_RINGOFF a ring), a sprite, an Animator and its last frame.
		static Component[] Symbols(Type _SymbolType)
		{
			// Each symbol type's prefabs are built only once per Build.
			if (s_Symbols.TryGetValue(_SymbolType, out Component[] found)) return found;
			Type enumType = _SymbolType.GetField("Type").FieldType;
			List<Component> symbols = new List<Component>();
			GameObject assets = new GameObject("Symbols");
			Engine.MakeAsset(assets);
			foreach (object value in Enum.GetValues(enumType))
			{
				// Enum values below zero get no prefab.
				if ((int)value < 0) continue;
				GameObject go = Scenes.Child(value.ToString(), assets.transform);
				Scenes.Placeholders(go);
				go.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController("Symbol");
				Component symbol = go.AddComponent(_SymbolType);
				_SymbolType.GetField("Type").SetValue(symbol, value);
				// Prefix, PayData and IsRingType are set only when the symbol type has those
				// fields.
				_SymbolType.GetField("Prefix")?.SetValue(symbol, value.ToString());
				_SymbolType.GetField("PayData")?.SetValue(symbol, PayData(value.ToString()));
				_SymbolType.GetField("IsRingType")?.SetValue(symbol, value.ToString() == "ST_RINGOFF");
				// Depth 1, so any game components the symbol holds are left unset.
				Scenes.Fill(symbol, 1);
				symbols.Add(symbol);
			}
			return s_Symbols[_SymbolType] = symbols.ToArray();
		}

		static CPayData[] PayData(string _Symbol)
		{
			// A paytable row is the symbol followed by words COUNT=COST; for example "S 3=10 4=50"
			// gives two pays, (3, 10) and (4, 50).
			string[] row = Row("paytable.txt", _Symbol);
			return row.Skip(1).Select(p => p.Split('=')).Select(p => new CPayData { Count = int.Parse(p[0]), Cost = int.Parse(p[1]) }).ToArray();
		}

		// A round of the strip holds each symbol as often as reels.txt says; it is repeated, shifted by the reel.
		static IEnumerable<Component> Strip(Type _SymbolType, int _Reel)
		{
			List<Component> round = new List<Component>();
			foreach (Component symbol in Symbols(_SymbolType))
				for (int i = int.Parse(Row("reels.txt", symbol.name)[1]); i > 0; i--) round.Add(symbol);
			// spread the copies of a symbol over the round
			round = round.Select((s, i) => new { s, i }).OrderBy(x => x.i % 2).ThenBy(x => x.i).Select(x => x.s).ToList();
			// Shifts each reel by three: reel 1 starts at round[3] and wraps around the round
			// until 120 entries are filled.
			return Enumerable.Range(0, StripLength).Select(i => round[(i + _Reel * 3) % round.Count]);
		}

		// --- pay lines and menu --------------------------------------------------------------------------------------------

		static CPayLine PayLine(Transform _Parent)
		{
			// The pay line is an asset that serves as the template for drawn lines, so it is not
			// placed under _Parent.
			GameObject go = new GameObject("PayLine");
			Engine.MakeAsset(go);
			CPayLine line = go.AddComponent<CPayLine>();
			line.SegmentBase = Scenes.Child("Segment", go.transform);
			line.SegmentBase.AddComponent<LineRenderer>();
			line.DotBase = Scenes.Child("Dot", go.transform);
			line.DotBase.AddComponent<SpriteRenderer>();
			line.OutLineBase = Scenes.Controller<COutLine>("OutLine", go.transform);
			line.OutLineBase.FrameSprite = line.OutLineBase.gameObject.AddComponent<SpriteRenderer>();
			line.LabelImageBase = Scenes.Child("LineLabel", go.transform).AddComponent<Image>();
			line.LabelTextBase = Scenes.Child("LineNumber", go.transform).AddComponent<Text>();
			return line;
		}

		static CPayLineConfig PayLineConfig(Transform _Parent)
		{
			CPayLineConfig config = Scenes.Child("PayLinesConfig", _Parent).AddComponent<CPayLineConfig>();
			List<string[]> lines = Data("lines.txt");
			config.LinesCount = lines.Count;
			// Each pay line owns one block of cells, ReelsCount times SymbolsCount of them, in
			// m_Cells.
			int cells = CSlotMachineBase.ReelsCount * CSlotMachineBase.SymbolsCount;
			for (int line = 0; line < lines.Count; line++)
			{
				float[] n = Numbers(lines[line]);
				for (int reel = 0; reel < CSlotMachineBase.ReelsCount; reel++)
					config.m_Cells[line * cells + (int)n[reel] * CSlotMachineBase.ReelsCount + reel] = true;
				config.m_Colors[line] = new Color(n[5], n[6], n[7]);
			}
			config.m_ScatterColor = Color.yellow;
			return config;
		}

		// The menu with two info pages; the first holds the pay table: one text a pay of each symbol.
		static CMenuInfo MenuInfo(Transform _Parent)
		{
			// Scenes.Controller fills MenuInfo's fields first, so InfoPanel exists before the
			// pages are placed under it.
			CMenuInfo menu = Scenes.Controller<CMenuInfo>("MenuInfo", _Parent);
			menu.InfoPages = new[] { Scenes.Child("PayTablePage", menu.InfoPanel.transform), Scenes.Child("RulesPage", menu.InfoPanel.transform) };
			menu.PayTableInfo = menu.InfoPages[0].AddComponent<CPayTableInfo>();
			menu.PayTableInfo.m_PayInfoObjects = new List<CPayTableInfo.CPayTableInfoObgect>();
			CSlotMachineBase machine = _Parent.GetComponent<CSlotMachineBase>();
			// Finds the symbol class by changing CSlotMachine to CSymbol in the machine's type
			// name; if there is no such class, the pay table stays empty.
			Type symbolType = machine.GetType().Assembly.GetType(machine.GetType().Name.Replace("CSlotMachine", "CSymbol"));
			foreach (CSymbolBase symbol in symbolType == null ? new Component[0] : Symbols(symbolType))
			{
				CPayData[] pays = symbol.GetPayData();
				if (pays == null) continue;
				menu.PayTableInfo.m_PayInfoObjects.Add(new CPayTableInfo.CPayTableInfoObgect
				{
					m_Symbol = symbol,
					m_PayDataTexts = pays.Select(p => Scenes.Child("Pay " + symbol.name + " x" + p.Count, menu.InfoPages[0].transform).AddComponent<TMPro.TextMeshProUGUI>()).ToList()
				});
			}
			return menu;
		}

		// An animated object of the bonus game: its state's length and events, and the component relaying them.
		static void Animation(CSlotMachineBase _Machine, string[] _Row)
		{
			// An animations.txt row is the game, a field of the bonus game, a state, its length
			// and events written NAME@TIME; the bonus game is the first component under the
			// machine, inactive ones included, whose type name starts with CBonusGame.
			Component bonusGame = _Machine.GetComponentsInChildren<Component>(true).First(c => c.GetType().Name.StartsWith("CBonusGame"));
			GameObject animated = (GameObject)bonusGame.GetType().GetField(_Row[1]).GetValue(bonusGame);
			Animator animator = animated.GetComponent<Animator>();
			// An existing controller is kept, so several rows for one object add states to the
			// same controller.
			animator.runtimeAnimatorController = animator.runtimeAnimatorController ?? new RuntimeAnimatorController(_Row[1]);
			animator.runtimeAnimatorController.SetState(_Row[2], float.Parse(_Row[3], CultureInfo.InvariantCulture),
				_Row.Skip(4).Select(e => e.Split('@')).Select(e => (float.Parse(e[1], CultureInfo.InvariantCulture), e[0])).ToArray());
			// The relay is the first type in the assembly whose BonusGameController field has the
			// bonus game's type; an existing relay is reused and pointed at the bonus game.
			Type relay = bonusGame.GetType().Assembly.GetTypes().First(t => t.GetField("BonusGameController")?.FieldType == bonusGame.GetType());
			Component component = animated.GetComponent(relay) ?? animated.AddComponent(relay);
			relay.GetField("BonusGameController").SetValue(component, bonusGame);
		}

		// --- data ------------------------------------------------------------------------------------------------------

		static readonly Dictionary<string, List<string[]>> s_Data = new Dictionary<string, List<string[]>>();

		/// <summary>The rows of a data file beside the host: words split by white space, '#' comments left out.</summary>
		public static List<string[]> Data(string _File)
		{
			// Each file is read once and its rows are kept for later calls.
			if (s_Data.TryGetValue(_File, out List<string[]> rows)) return rows;
			string path = Path.Combine(AppContext.BaseDirectory, "data", _File);
			// Text from '#' onward is dropped, then blank lines are dropped, and each remaining
			// line is split on any run of white space.
			return s_Data[_File] = File.ReadAllLines(path).Select(l => l.Split('#')[0].Trim()).Where(l => l.Length > 0)
				.Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToList();
		}

		static string[] Row(string _File, string _Key)
		{
			List<string[]> rows = Data(_File);
			IEnumerable<string[]> game = rows.Where(r => r[0] == s_Game).Select(r => r.Skip(1).ToArray());
			// Rows for the current game, with the game word removed, are tried before all rows,
			// first for the key and then for "normal". For example, "Game S 4" beats "S 2", and
			// with no row for S the "normal" row is used; First throws if neither exists.
			return new[] { _Key, "normal" }.SelectMany(k => game.Concat(rows).Where(r => r[0] == k)).First();
		}

		/// <summary>
		/// Parses with the invariant culture, so "0.5" reads the same under any locale.
		/// </summary>
		static float[] Numbers(string[] _Row) { return _Row.Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray(); }
	}
}
