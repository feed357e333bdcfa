/*
 * Runs one slot machine scene. It loads either saved player state or a running tournament, then
 * spins the reels. Symbols are collected into a reel-by-row grid as the reels report them. Once
 * every reel has stopped, CheckPayLines scores the active pay lines and any scatters, adds the
 * result to a pending win, and queues one won-line entry per payout. Update then shows those
 * entries one at a time, and after each full pass the code decides whether to enter or continue
 * bonus spins, auto-spin again, or wait for Take or Risk. Credits, win, bet and bonus state go
 * through SavePlayerStates after nearly every change.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineKefa : CSlotMachineBase
{
	/// <summary>
	/// Grid cell size in world units. CoordToPos uses it to place cells, and the label offset
	/// methods divide its height into label steps.
	/// </summary>
	public static Vector2 CellSize = new Vector2(1.4f, 1.29f);
	/// <summary>
	/// Number of label steps per cell height. With the default cell height of 1.29 each label step
	/// is 1.29 / 5 = 0.258.
	/// </summary>
	public static int LabelOnSymbol = 5;

	public int DefaultCredits = 1000;
	public float SpinSpeed = 0.5f;
	public float SpinTime = 2.0f;
	public float ScatterSpinSpeed = 0.7f;
	public float ScatterSpinTime = 1.5f; 

	/// <summary>
	/// Bounds for the random reel offset. Start overwrites both with values from UserManager.
	/// Unity's integer Random.Range excludes the maximum, so the defaults give offsets from -5 to
	/// 4.
	/// </summary>
	public int RandMin = -5;
	public int RandMax = 5;
	
	/// <summary>
	/// Percent chance, during bonus spins, that a reel is left free to land a scatter. With 2, only
	/// rolls 0 and 1 out of 0–99 skip GetSpinOffsetWithoutScatter.
	/// </summary>
	public int ChanceGetScatterInBonusGame = 2;
	public float ReelDelayTime = 0.4f;
	public float ShowStopSpinButtonTimeOut = 1.6f;
	/// <summary>
	/// Spins granted on entering a bonus, and added again on each retrigger during one.
	/// </summary>
	public int BonusSpinCount = 10;

	public ECheckPayLinesType CheckType;
	public int DefaultBetIndex;
	public CReelKefa[] BaseReel;
	public CPayLine PayLineBase;
	public CPayLineConfig PayLinesConfig;
	public CMenuInfo m_MenuInfo;
	public Image BaseUIPanelImage;
	public TextMeshProUGUI LinesText;
	public TextMeshProUGUI CreditsText;
	public TextMeshProUGUI BetText;
	public TextMeshProUGUI BetLineText;
	public TextMeshProUGUI WinText;
	public Button InfoButton;
	public Button AutoButton;
	public Button StopAutoButton;
	public Button RiskButton;
	public Button CloseRiskButton;
	public Button DecBetLineButton;
	public Button IncBetLineButton;
	public Button DecLinesButton;
	public Button IncLinesButton;
	public Button TakeButton;
	public Button SpinButton;
	public Button StopSpinButton;
	public Sprite TakeButtonEnabledSprite;
	public Sprite TakeButtonDisabledSprite;
	public Sprite RiskButtonEnabledSprite;
	public Sprite RiskButtonDisabledSprite;
	/// <summary>
	/// Bet per line for each bet index. CheckCredits walks it downward to find an affordable entry.
	/// </summary>
	public int[] BetLineConfig;
	public float BonusSetingIconTimeout = 0.25f;
	public float BonusPlayEffectTimeout = 0.3f;
	public float AutoSpinTimeout = 0.5f;
	public float ExitTimeout = 1.0f;
	public CBonusGameKefa m_BonusGame;
	public CRiskGameKefa m_RiskGame;

	/// <summary>
	/// Cell-count thresholds for won lines: 3 or fewer cells use the short sound, 4 the middle
	/// sound, and 5 or more the long sound with the extra effect.
	/// </summary>
	private int ShortWonEffectIconCount = 3;
	private int ExtraWonEffectIconCount = 5;
	private float ButtonDisabledTime = 0.3f;
	private float WonEffectShowSecondTime = 1.0f;
	private float WonEffectTime = 2.0f;
	private float ExtraWonEffectTime = 4.0f;
	private float ScatterEffectTime = 6.0f;
	/// <summary>
	/// On the first pass each won line shows for its own time; later passes use
	/// WonEffectShowSecondTime.
	/// </summary>
	private bool m_IsWonEffectShowFirstTime = true;

	public AudioClip ReelSpin;
	public AudioClip ReelSpinBonus;
	public AudioClip ReelStop;
	public AudioClip AutoStart;
	public AudioClip AutoStop;
	public AudioClip BackClose;
	public AudioClip Bet;
	public AudioClip InfoClose;
	public AudioClip InfoNext;
	public AudioClip Lines;
	public AudioClip TakeWon;
	public GameObject ButtonsAudio;
	public List<AudioClip> Scatters;
	public List<AudioClip> IconsWonShort;
	public List<AudioClip> IconsWonMiddle;
	public List<AudioClip> IconsWonLong;
	public AudioClip IconsWonScatter;
	public AudioClip IconsWonScatterLong;
	public AudioClip RiskWon;
	public AudioClip RiskLost;
	public AudioClip WaitingTakeWon;

	public GameObject BonusBackgroundGroup;
	public CAdsSystem m_AdsSystem;
	public bool IsScatterSupported;

	/// <summary>
	/// m_Symbols is indexed [reel, row] and is filled only by OnSymbolFinished.
	/// m_SpinedSymbolsCount counts symbol stops still pending for the current spin.
	/// </summary>
	private CReelKefa[] m_Reels;
	private CPayLine[] m_PayLines;
	private CSymbolKefa[,] m_Symbols;
	/// <summary>
	/// Sum of the values returned by the reels' StartSpin. OnSymbolStopped counts it down, and it
	/// reaching zero means the spin is over.
	/// </summary>
	private int m_SpinedSymbolsCount;
	/// <summary>
	/// Per reel, how many rows have reported in OnSymbolFinished. A reel is complete when its count
	/// equals SymbolsCount.
	/// </summary>
	private int[] m_SpinedReels;
	/// <summary>
	/// Per-row counters of how many labels have been placed, so each new label gets the next
	/// alternating offset.
	/// </summary>
	private int[] m_LeftLabelPositionYOffsets;
	private int[] m_RightLabelPositionYOffsets;
	private List<CWonLineKefa> m_WonLines;
	/// <summary>
	/// Index into m_WonLines of the entry currently on display.
	/// </summary>
	private int m_WonLinesIndex;
	private bool m_IsWonEffectEnabled;
	/// <summary>
	/// Seconds since the last accepted button click, checked against ButtonDisabledTime.
	/// </summary>
	private float m_ButtonDisabledTimeout;
	private float m_WonEffectTime;
	/// <summary>
	/// How long the current won-line entry stays visible before Update calls HideWonEffect.
	/// </summary>
	private float m_EffectTimeout;
	private bool m_CanShowStopSpinButton;
	private float m_ShowStopSpinButtonTime;
	private bool m_IsAutoSpin;
	/// <summary>
	/// Money-like values use the anti-cheat library's obscured types; they are read and written
	/// like plain ints and bools.
	/// </summary>
	private ObscuredInt m_Credits = 0;
	private ObscuredInt m_BetLineIndex = 0;
	private ObscuredInt m_ActivePayLinesCount = 0;
	private ObscuredInt m_WinSum = 0;
	private AudioSource m_Audio;
	private AudioSource m_BonusBackAudio;
	private ObscuredBool m_IsBonusGameActive = false;
	private ObscuredInt m_BonusIconType = -1;
	private ObscuredInt m_BonusSpinCount = 0;
	/// <summary>
	/// Set when a bonus round finishes. It is cleared by a paid spin or by TryShowVideoAds, so a
	/// video ad can follow at most once per bonus round.
	/// </summary>
	private bool m_WasBonusGamePlaing;
	private bool m_IsRiskGameActive;
	private int m_ScatterCount;
	/// <summary>
	/// Lets the scatter reel extension in OnSymbolFinished happen at most once per spin.
	/// </summary>
	private bool m_CanContinueSpin;
	private bool m_IsWaitingEnabled;
	private Coroutine m_WaitingCoroutine;
	private float PlayWaitingEffectTime = 2.0f;
	/// <summary>
	/// Only ET_Grayscale is compared against. While it holds, SetGreyscaleIconMode and SetDarkColor
	/// also recolour the symbols.
	/// </summary>
	private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;
	
	[HideInInspector]
	public AudioSource m_ButtonsAudio;
	public CTournamentGame m_TournamentGame;
	public ObscuredBool m_IsTournamentActive = false;
	/// <summary>
	/// Fixed bet used in tournaments in place of BetLineConfig.
	/// </summary>
	private int m_TournamentBet = 10;

	public GameObject DebugPanel;

	
	/// <summary>
	/// Start order matters: the crypto key is set before LoadPlayerStates reads ObscuredPrefs, and
	/// state must be loaded before Init builds controls from it.
	/// </summary>
	private void Start()
	{
		if (m_AdsSystem != null)
		{
			m_AdsSystem.ShowBanners();
		}
		// Keeps the screen awake and holds the frame rate at 10 while loading; Init restores vsync
		// and 40 fps as its last step.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 10;
		// Forces the same aspect on the four cameras, found by object name.
		GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;
		m_Audio = GetComponent<AudioSource>();
		if (BonusBackgroundGroup != null)
		{
			m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
		}
		if (ButtonsAudio)
		{
			m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();
		}

		// Spin randomness and the bonus scatter chance come from UserManager and replace the
		// inspector values.
		RandMin = UserManager.Instance.SlotSpinRandMin;
		RandMax = UserManager.Instance.SlotSpinRandMax;
		ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
		LoadPlayerStates();
		Init();
	}

	/// <summary>
	/// Builds pay lines, reels and the symbol grid, then initialises the sub-games and pushes the
	/// loaded state into the UI. Pay lines must exist before SetBaseGameControlsVisible, because it
	/// may hide them.
	/// </summary>
	private void Init()
	{
		InitPayLines();
		InitReels();
		InitSymbols();
		m_BonusGame.Init(this);
		m_RiskGame.Init(this);
		m_TournamentGame.Init(this);
		m_MenuInfo.Init(this);

		SetBaseGameControlsVisible(!m_IsTournamentActive);
		// A saved bonus with spins left resumes at once by spinning. A saved bonus with no spins
		// left is dropped.
		if (m_IsBonusGameActive)
		{
			if (m_BonusSpinCount > 0)
			{
				m_BonusGame.LoadGame();
				StartSpin();
			}
			else
			{
				m_IsBonusGameActive = false;
			}
		}
		if (m_IsTournamentActive)
		{
			m_TournamentGame.StartGame();
		}
		// A win left pending from an earlier session is credited now. For example, 900 credits and
		// a saved win of 40 become 940 credits and a win of 0.
		if (!m_IsBonusGameActive && m_WinSum > 0)
		{
			m_Credits += m_WinSum;
			AddTournamentsScore(m_WinSum);
			m_WinSum = 0;
		}
		WinText.text = m_WinSum.ToString();
		CreditsText.text = m_Credits.ToString();
		BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
		BetLineText.text = GetBet().ToString();
		UpdateBetLineControls();

		m_WonLines = new List<CWonLineKefa>();
		m_IsAutoSpin = false;
		m_ScatterCount = 0;

		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 40;
	}

	
	/// <summary>
	/// Per-frame timers. One advances the click cooldown. One shows the stop button 1.6 s into a
	/// manual spin. One moves the won-line display to the next entry once the current entry's
	/// timeout passes.
	/// </summary>
	private void Update()
	{
		if (m_ButtonDisabledTimeout < ButtonDisabledTime)
		{
			m_ButtonDisabledTimeout += Time.deltaTime;
		}
		if (m_CanShowStopSpinButton)
		{
			m_ShowStopSpinButtonTime += Time.deltaTime;
			if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
			{
				StopSpinButton.gameObject.SetActive(true);
				m_ShowStopSpinButtonTime = 0.0f;
				m_CanShowStopSpinButton = false;
			}
		}
		if (!m_IsWonEffectEnabled)
		{
			return;
		}
		m_WonEffectTime += Time.deltaTime;
		if (m_WonEffectTime > m_EffectTimeout)
		{
			HideWonEffect();
		}
	}

	/// <summary>
	/// Starts a spin. Bonus spins are free and decrement the remaining count; tournaments delegate
	/// to the tournament game; otherwise bet × lines is deducted. For example, a bet of 5 on 10
	/// lines takes 50 credits.
	/// </summary>
	public void StartSpin()
	{
		m_ScatterCount = 0;
		m_CanContinueSpin = true;
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		if (m_IsBonusGameActive)
		{
			m_BonusSpinCount--;
			m_BonusGame.SetSpinCountText(m_BonusSpinCount);
		}
		else if (m_IsTournamentActive)
		{
			m_TournamentGame.Spin();
		}
		else
		{
			m_Credits -= GetBet() * m_ActivePayLinesCount;
			CreditsText.text = m_Credits.ToString();
			m_WasBonusGamePlaing = false;
		}

		SpinButton.interactable = false;
		// The stop button is only scheduled for manual, non-bonus spins; Update reveals it after
		// the timeout.
		if (!m_IsAutoSpin && !m_IsBonusGameActive)
		{
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0.0f;
			AutoButton.gameObject.SetActive(true);
		}

		m_SpinedSymbolsCount = 0;
		int cReel = m_Reels.Length;
		for (int i = 0; i < cReel; i++)
		{
			// For right-to-left checking the reels are walked from the last one, so the reel order
			// gets the smallest delay argument. With 5 reels and a 0.4 s delay, reel 4 gets 0 and
			// reel 0 gets 1.6.
			int index = (CheckType == ECheckPayLinesType.LeftToRight) ? i : (cReel - 1 - i);
			int randOffset = Random.Range(RandMin, RandMax);
			// Outside the small chance, bonus spins replace the random offset with one that avoids
			// scatters.
			if (m_IsBonusGameActive && Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
			{
				randOffset = m_Reels[index].GetSpinOffsetWithoutScatter(randOffset);
			}
			m_SpinedSymbolsCount += m_Reels[index].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, randOffset);
			// Resets the per-reel landing counters that OnSymbolFinished fills back up to
			// SymbolsCount.
			m_SpinedReels[i] = 0;
		}
		UpdateBetLineControls();
		SavePlayerStates();
		if (!m_IsBonusGameActive)
		{
			m_Audio.PlayOneShot(ReelSpin);
		}
	}

	/// <summary>
	/// Clears audio and the stop button, blocks the scatter extension, and asks every reel to stop.
	/// The final result still arrives through OnSymbolStopped.
	/// </summary>
	public void StopSpin()
	{
		m_Audio.Stop();
		StopSpinButton.gameObject.SetActive(false);
		m_CanShowStopSpinButton = false;
		m_CanContinueSpin = false;
		foreach (CReelKefa reel in m_Reels)
		{
			reel.StopSpin();
		}
	}

	public float GetSpinSpeed() { return this.SpinSpeed; }
	public Vector2 GetCellSize() { return CellSize; }
	public int GetReelsCount() { return CSlotMachineBase.ReelsCount; }
	public int GetWinSum() { return m_WinSum; }
	public int GetBet() { return GetBetByIndex(m_BetLineIndex); }
	/// <summary>
	/// In a tournament the fixed tournament bet is returned for any index, so next-bet checks see
	/// the same value.
	/// </summary>
	public int GetBetByIndex(int BetIndex) 
	{
		if (m_IsTournamentActive)
		{
			return m_TournamentBet;
		}
		return BetLineConfig[BetIndex]; 
	}
	public override bool IsBonusGameActive() { return m_IsBonusGameActive; }
	public void SetBonusIconType(ESymbolTypeKefa _BonusType) { m_BonusIconType = (int)_BonusType; }
	/// <summary>
	/// The bonus icon type is stored as an int, which is -1 when unset.
	/// </summary>
	public ESymbolTypeKefa GetBonusIconType() { return (ESymbolTypeKefa)(int)m_BonusIconType; }
	public int GetBonusSpinCount() { return m_BonusSpinCount; }


	/// <summary>
	/// Takes the scene's BaseReel objects, which must number at least ReelsCount. It parents them
	/// under the machine and shifts each by a random offset so the opening screen varies.
	/// </summary>
	private void InitReels()
	{
		m_Reels = new CReelKefa[CSlotMachineBase.ReelsCount];
		m_SpinedReels = new int[CSlotMachineBase.ReelsCount];
		for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
		{
			CReelKefa reel = BaseReel[i];
			reel.Init(this, i);
			reel.GetComponent<Transform>().SetParent(this.transform);
			reel.MoveOn(Random.Range(RandMin, RandMax));
			m_Reels[i] = reel;
		}
	}

	/// <summary>
	/// Zeroes the label counters per row, then instantiates one CPayLine per configured line. Each
	/// receives its index, the total line count, its colour and its cells.
	/// </summary>
	private void InitPayLines()
	{
		m_LeftLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
		m_RightLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
		for (int i = 0; i < CSlotMachineBase.SymbolsCount; i++)
		{
			m_LeftLabelPositionYOffsets[i] = 0;
			m_RightLabelPositionYOffsets[i] = 0;
		}

		// The number of configured lines is the upper bound for the active line count in
		// SetActivePayLinesCount.
		int count = PayLinesConfig.GetLinesCount();
		m_PayLines = new CPayLine[count];
		for (int i = 0; i < count; i++)
		{
			CPayLine pl = Instantiate(PayLineBase);
			pl.Init(this, i, count, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false,
				PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
			pl.GetComponent<Transform>().SetParent(this.transform);
			m_PayLines[i] = pl;
		}
	}

	/// <summary>
	/// Instantiates a new line object through the scatter cells, marked as a scatter line with
	/// index 0 and count 0. CheckPayLines calls it for each scatter win.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
	{
		CPayLine pl = Instantiate(PayLineBase);
		pl.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true,
			PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
		pl.GetComponent<Transform>().SetParent(this.transform);
		return pl;
	}


	private void InitSymbols()
	{
		m_Symbols = new CSymbolKefa[CSlotMachineBase.ReelsCount, CSlotMachineBase.SymbolsCount];
	}

	
	/// <summary>
	/// Called by a reel as each symbol lands. Rows outside the visible grid are ignored. It records
	/// the symbol and counts scatters, and once a reel has all rows it chooses the stop sound. When
	/// a second scatter has landed it extends the spins of the later reels.
	/// </summary>
	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolKefa _Symbol)
	{
		if ((_SymbolIndex < 0) || (_SymbolIndex >= CSlotMachineBase.SymbolsCount))
		{
			return;
		}
		m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
		m_SpinedReels[_ReelIndex]++;
		if (_Symbol.GetSymbolType() == ESymbolTypeKefa.ST_SCATTER)
		{
			m_ScatterCount++;
		}

		int reelCount = m_Reels.Length;
		if (m_SpinedReels[_ReelIndex] != CSlotMachineBase.SymbolsCount)
		{
			return;
		}
		
		bool hasCurReelScatter = false;
		for (int j = 0; j < CSlotMachineBase.SymbolsCount; j++)
		{
			if (m_Symbols[_ReelIndex, j].GetSymbolType() == ESymbolTypeKefa.ST_SCATTER)
			{
				hasCurReelScatter = true;
				break;
			}
		}

		// A scatter sound plays only if this reel holds a scatter and three scatters are still
		// reachable. Reachable means scatters so far plus reels still to report is at least 3. For
		// example, with 5 reels, after reel 1 with 1 scatter: 1 + 5 - 1 - 1 = 4.
		bool HasWinScatterLine = (hasCurReelScatter && ((m_ScatterCount + reelCount) - _ReelIndex - 1 >= 3));
		AudioClip clip = HasWinScatterLine ? Scatters[m_ScatterCount - 1] : ReelStop;
		m_Audio.PlayOneShot(clip);
		// The extension needs continuation still allowed, at least two scatters so far, and a reel
		// after this one.
		if (!m_CanContinueSpin || m_ScatterCount < 2 || _ReelIndex >= reelCount - 1)
		{
			return;
		}
		
		// After the scatter clip ends, the spin sound switches to the bonus spin sound.
		StartCoroutine(DelayAction(clip.length, () => 
		{
			m_Audio.Stop();
			m_Audio.PlayOneShot(ReelSpinBonus);
		}));

		// Each following reel spins longer than the one before: with ScatterSpinTime 1.5, the next
		// reels get 1.5, 2.25, 3.0 and so on.
		float deltaTime = ScatterSpinTime;
		for (int i = _ReelIndex; i < reelCount - 1; i++)
		{
			m_Reels[i + 1].СontinueSpin(deltaTime, ScatterSpinSpeed);
			deltaTime += (ScatterSpinTime / 2.0f);
		}
		m_CanContinueSpin = false;
	}
	
	/// <summary>
	/// Counts down pending symbol stops. At zero, all reels have stopped, and scoring waits for the
	/// reel stop clip to finish.
	/// </summary>
	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolKefa _Symbol)
	{
		m_SpinedSymbolsCount--;
		if (m_SpinedSymbolsCount > 0) return;

		m_Audio.Stop();
		StartCoroutine(DelayAction(ReelStop.length, () => 
		{
			CheckPayLines();
			StopSpinButton.gameObject.SetActive(false);
			m_CanShowStopSpinButton = false;
		}));
	}

	/// <summary>
	/// Scores the spin. Each active line is walked from its start end per CheckType. Leading wilds
	/// take on the first real symbol, and the run breaks at a scatter or a mismatch. The larger of
	/// the full-run payout and the wild-only prefix payout is kept. Scatters anywhere on the grid
	/// are scored last. The method then routes to the win display, bonus continuation or auto-spin.
	/// </summary>
	private void CheckPayLines()
	{
		// Bonus spins triple every payout.
		float oldCioff = (IsBonusGameActive()) ? 3.0f : 1.0f;
		m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;
		m_WonLines.Clear();

		for (int lineIndex = 0; lineIndex < m_ActivePayLinesCount; lineIndex++)
		{
			List<int> cellIndexes = new List<int>();
			List<CSymbolKefa> cellSymbols = new List<CSymbolKefa>();
			List<int> wildIndexes = new List<int>();
			List<CSymbolKefa> wildSymbols = new List<CSymbolKefa>();

			Vector2[] cellCoords = PayLinesConfig.GetLineCells(lineIndex);
			int startIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : (cellCoords.Length - 1);
			bool hasWild = false;
			CSymbolKefa startSymbol = m_Symbols[(int)cellCoords[startIndex].x, (int)cellCoords[startIndex].y];
			ESymbolTypeKefa firstType = startSymbol.GetSymbolType();
			// A line that starts with a wild has no symbol yet (ST_INVALID), so the first non-wild
			// cell decides what the line pays for.
			ESymbolTypeKefa symbol = (firstType == ESymbolTypeKefa.ST_WILD) ? ESymbolTypeKefa.ST_INVALID : firstType;
			cellIndexes.Add(startIndex);
			cellSymbols.Add(startSymbol);
			if (firstType == ESymbolTypeKefa.ST_WILD)
			{
				wildIndexes.Add(startIndex);
				wildSymbols.Add(startSymbol);
				hasWild = true;
			}
			
			for (int cellIndex = 1; cellIndex < cellCoords.Length; cellIndex++)
			{
				int index = (CheckType == ECheckPayLinesType.LeftToRight) ? cellIndex : (startIndex - cellIndex);
				CSymbolKefa cellSymbol = m_Symbols[(int)cellCoords[index].x, (int)cellCoords[index].y];
				ESymbolTypeKefa cellType = cellSymbol.GetSymbolType();
				// A scatter never joins a line. A line whose start symbol is a scatter stops after
				// that one cell.
				if ((cellType == ESymbolTypeKefa.ST_SCATTER) || (symbol == ESymbolTypeKefa.ST_SCATTER))
				{
					break;
				}
				if ((symbol != ESymbolTypeKefa.ST_INVALID) && (symbol != cellType) && (cellType != ESymbolTypeKefa.ST_WILD))
				{
					break;
				}

				// startSymbol follows the last non-wild cell, and GetMinSize and GetCost are taken
				// from it.
				if (cellType != ESymbolTypeKefa.ST_WILD)
				{
					symbol = cellType;
					startSymbol = cellSymbol;
				}
				else
				{
					hasWild = true;
				}
				cellIndexes.Add(index);
				cellSymbols.Add(cellSymbol);

				// A wild counts as part of the wild-only prefix only while every cell so far was a
				// wild. That is when the prefix count equals the position.
				if ((cellType == ESymbolTypeKefa.ST_WILD) && (wildIndexes.Count == cellIndex))
				{
					wildIndexes.Add(index);
					wildSymbols.Add(cellSymbol);
				}
			}
			int cellCount = cellIndexes.Count;
			int minSize = startSymbol.GetMinSize();

			int wildCellCount = wildIndexes.Count;
			int reelCount = GetReelsCount();
			// If there is a wild prefix, reelCount is reused to hold the wild symbol's minimum run
			// length.
			if (wildCellCount > 0)
			{
				reelCount = wildSymbols[0].GetMinSize();
			}
			// The line pays nothing only when both the full run and the wild prefix are shorter
			// than their minimums.
			if ((cellCount < minSize) && (wildCellCount < reelCount))
			{
				continue;
			}
			// Any wild in the run doubles the payout. For example, with W W K K Q, a bet of 2 and
			// no bonus, the run is 4 cells of K. If K's cost for 4 is 20, the full run pays 20 × 2
			// × 2 = 80, which is then compared with W's cost for 2 × 2.
			int coff = hasWild ? 2 : 1;
			int winSum = startSymbol.GetCost(cellCount) * GetBet() * coff * (int)oldCioff;
			int winSumWild = 0;
			if (wildCellCount > 0)
			{
				winSumWild = wildSymbols[0].GetCost(wildCellCount) * GetBet() * (int)oldCioff;
			}
			// Ties go to the wild-only branch below.
			if (winSum > winSumWild)
			{
				float showTime = WonEffectTime;
				EWonType wonType = EWonType.WT_BASE;
				// A line made only of wilds is scored as wild, so the sound lists are indexed by
				// the wild type. Sound lists are indexed by the symbol enum value.
				if (symbol == ESymbolTypeKefa.ST_INVALID) symbol = ESymbolTypeKefa.ST_WILD;
				AudioClip winSound = IconsWonShort[(int)symbol];
				if ((cellCount > ShortWonEffectIconCount) && (cellCount < ExtraWonEffectIconCount))
				{
					showTime = WonEffectTime;
					wonType = EWonType.WT_BASE;
					winSound = IconsWonMiddle[(int)symbol];
				}
				else if (cellCount >= ExtraWonEffectIconCount)
				{
					showTime = ExtraWonEffectTime;
					wonType = EWonType.WT_EXTRA;
					winSound = IconsWonLong[(int)symbol];
				}

				SetGreyscaleIconMode();
				foreach (CSymbolKefa cs in cellSymbols)
				{
					cs.ShowWonEffect(wonType);
				}
				m_WonLines.Add(new CWonLineKefa(winSum, m_PayLines[lineIndex], cellIndexes, cellSymbols, showTime, wonType, m_Audio, winSound));
				m_WinSum += winSum;
				continue;
			}

			// The wild prefix paid more. The whole run is highlighted, but the won-line entry
			// records only the wild cells and the wild payout.
			SetGreyscaleIconMode();
			AudioClip wildWinSound = IconsWonShort[(int)ESymbolTypeKefa.ST_WILD];
			if ((wildCellCount > ShortWonEffectIconCount) && (wildCellCount < ExtraWonEffectIconCount))
			{
				wildWinSound = IconsWonMiddle[(int)ESymbolTypeKefa.ST_WILD];
			}
			else if (wildCellCount >= ExtraWonEffectIconCount)
			{
				wildWinSound = IconsWonLong[(int)ESymbolTypeKefa.ST_WILD];
			}
			foreach (CSymbolKefa ws in cellSymbols)
			{
				ws.ShowWonEffect(EWonType.WT_BASE);
			}
			m_WonLines.Add(new CWonLineKefa(winSumWild, m_PayLines[lineIndex], wildIndexes, wildSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, wildWinSound));
			m_WinSum += winSumWild;
		}

		// Scatters are gathered reel by reel, so iconIndex ends as the total scatter count. Their
		// payout is multiplied by the active line count. For example, 3 scatters at bet 1 on 20
		// lines pay cost(3) × 20.
		List<Vector2> scatterCells = new List<Vector2>();
		List<int> scatterIndexes = new List<int>();
		List<CSymbolKefa> scatterSymbols = new List<CSymbolKefa>();
		int iconIndex = 0;
		for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
		{
			for (int j = 0; j < CSlotMachineBase.SymbolsCount; j++)
			{
				CSymbolKefa buff = m_Symbols[i, j];
				if (buff.GetSymbolType() != ESymbolTypeKefa.ST_SCATTER)
				{
					continue;
				}
				scatterCells.Add(new Vector2(i, j));
				scatterSymbols.Add(buff);
				scatterIndexes.Add(iconIndex++);
			}
		}
		if ((scatterSymbols.Count > 0) && (scatterSymbols[0].GetMinSize() <= iconIndex))
		{
			SetGreyscaleIconMode();
			CPayLine pl = CreateScatterLine(scatterCells);
			int winSum = scatterSymbols[0].GetCost(iconIndex) * GetBet() * m_ActivePayLinesCount * (int)oldCioff;
			// Three or more scatters make a WT_SCATTER entry, which HideWonEffect turns into bonus
			// spins. Fewer pay as a base win.
			AudioClip winSound = (iconIndex >= 3) ? IconsWonScatterLong : IconsWonScatter;
			if (iconIndex >= 3)
			{
				m_WonLines.Add(new CWonLineKefa(winSum, pl, scatterIndexes, scatterSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, winSound));
			}
			else
			{
				m_WonLines.Add(new CWonLineKefa(winSum, pl, scatterIndexes, scatterSymbols, ScatterEffectTime, EWonType.WT_BASE, m_Audio, winSound));
				foreach (CSymbolKefa buff in scatterSymbols)
				{
					buff.ShowWonEffect(EWonType.WT_BASE);
				}
			}
			m_WinSum += winSum;
		}

		// The win is shown, reported and saved before the credit check, so a game over still keeps
		// it stored.
		WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);
		SavePlayerStates();
		if (!m_IsTournamentActive && !CheckCredits())
		{
			return;
		}
		if (m_IsBonusGameActive)
		{
			m_BonusGame.SetWinText(m_WinSum);
		}

		// The tournament check runs only when nothing was won. It ends a finished tournament
		// before re-enabling spinning.
		if ((m_WonLines.Count == 0) && !CheckTournamentsGame())
		{
			return;
		}

		if (!m_IsAutoSpin)
		{
			SpinButton.interactable = true;
			AutoButton.gameObject.SetActive(false);
		}
		// With wins, Take and Risk appear for manual play, and the display cycle starts from the
		// first entry.
		if (m_WonLines.Count > 0)
		{
			if (!m_IsAutoSpin)
			{
				TakeButton.gameObject.SetActive(true);
				RiskButton.gameObject.SetActive(true);
			}
			
			m_IsWonEffectShowFirstTime = true;
			ShowAllWonEffects();
			return;
		}

		// With no wins, bonus spins continue and auto-spin takes the win and respins after
		// AutoSpinTimeout. Manual play just waits with Spin re-enabled.
		if (m_IsBonusGameActive)
		{
			float time = CheckBonusGameIcon();
			StartCoroutine(DelayAction(time, () => 
			{
				OnBonusEffectFinished();
			}));
		}
		else if (m_IsAutoSpin)
		{
			TakeWin();
			StartCoroutine(DelayAction(AutoSpinTimeout, () => 
			{
				StartSpin();
			}));
		}
	}

	/// <summary>
	/// Greys the whole grid once per scoring pass, only before the first won line is added, so
	/// later winners are not greyed again.
	/// </summary>
	private void SetGreyscaleIconMode()
	{
		if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
		{
			return;
		}
		CSymbolKefa[,] symbols = m_Symbols;
		int length = symbols.GetLength(0);
		int length2 = symbols.GetLength(1);
		for (int i = 0; i < length; i++)
		{
			for (int j = 0; j < length2; j++)
			{
				CSymbolKefa symbol = symbols[i, j];
				if (symbol != null)
				{
					symbol.SetGrayScaleMode();
				}
			}
		}
	}
	
	/// <summary>
	/// Restarts the won-line cycle at the first entry and pauses bonus background audio while it
	/// runs.
	/// </summary>
	private void ShowAllWonEffects()
	{
		m_IsWonEffectEnabled = true;
		m_WonEffectTime = 0.0f;
		m_WonLinesIndex = 0;
		if (m_IsBonusGameActive)
		{
			m_BonusBackAudio.Pause();
		}
		ShowWonEffect();
	}

	/// <summary>
	/// Clears every highlight: pay line outlines and labels, symbol colours and effects, and each
	/// won line.
	/// </summary>
	private void HideAllWonEffects()
	{
		if (m_Audio.isPlaying)
		{
			m_Audio.Stop();
		}
		foreach (CPayLine pl in m_PayLines)
		{
			pl.HideOutLines();
			pl.SetLabelBaseColor();
		}
		CSymbolKefa[,] symbols = m_Symbols;
		int length = symbols.GetLength(0);
		int length2 = symbols.GetLength(1);
		for (int i = 0; i < length; i++)
		{
			for (int j = 0; j < length2; j++)
			{
				CSymbolKefa symbol = symbols[i, j];
				if (symbol != null)
				{
					symbol.SetBaseColor();
					symbol.HideWonEffect();
				}
			}
		}

		// StartSpin can run from Init before m_WonLines is created, so a null list is skipped
		// here.
		if (m_WonLines == null)
		{
			return;
		}
		foreach (CWonLineKefa wonLine in m_WonLines)
		{
			wonLine.HideWonEffect(false);
		}
	}

	/// <summary>
	/// Dims the grid and labels, then shows the current entry. It lasts its own time on the first
	/// pass (2 s base, 4 s extra, 6 s scatter) and 1 s on later passes.
	/// </summary>
	private void ShowWonEffect()
	{
		SetDarkColor();
		CWonLineKefa wonLine = m_WonLines[m_WonLinesIndex];
		m_EffectTimeout = (m_IsWonEffectShowFirstTime) ? wonLine.GetShowTime() : WonEffectShowSecondTime;
		// Before a scatter entry, every symbol's effect is cleared so only the scatters stand out.
		if (wonLine.IsScatter())
		{
			CSymbolKefa[,] symbols = m_Symbols;
			int length = symbols.GetLength(0);
			int length2 = symbols.GetLength(1);
			for (int i = 0; i < length; i++)
			{
				for (int j = 0; j < length2; j++)
				{
					CSymbolKefa symbol = symbols[i, j];
					symbol.HideWonEffect();
				}
			}
		}

		wonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
	}

	/// <summary>
	/// Ends the current entry and shows the next one. After the last entry it resets the cycle and
	/// takes the next step. The scatter entry is always appended last, so isScatter at the end of a
	/// pass means the spin triggered a bonus, if scatters are supported.
	/// </summary>
	private void HideWonEffect()
	{
		m_WonEffectTime = 0.0f;
		bool isScatter = m_WonLines[m_WonLinesIndex].IsScatter() && IsScatterSupported;
		m_WonLines[m_WonLinesIndex].HideWonEffect(false);
		m_WonLinesIndex++;

		if (m_WonLinesIndex < m_WonLines.Count)
		{
			ShowWonEffect();
			return;
		}

		m_IsWonEffectEnabled = false;
		bool IsFirstTime = m_IsWonEffectShowFirstTime;
		m_IsWonEffectShowFirstTime = false;
		m_WonLinesIndex = 0;
		
		foreach (CPayLine pl in m_PayLines)
		{
			pl.HideOutLines();
			pl.SetLabelBaseColor();
		}

		if (m_IsBonusGameActive)
		{
			m_BonusBackAudio.Play();
		}
		if (isScatter)
		{
			SetDarkColor();
			// Entering a bonus sets the spin count; a retrigger adds to it. For example, 3 left +
			// 10 = 13.
			if (!m_IsBonusGameActive)
			{
				m_BonusSpinCount = BonusSpinCount;
			}
			else
			{
				m_BonusSpinCount += BonusSpinCount;
			}

			m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
			if (m_IsTournamentActive && !m_IsBonusGameActive)
			{
				m_TournamentGame.SetUIVisible(false, true);
			}
			// The flag is set after ShowPanel, so the panel still gets the state from before the
			// trigger.
			m_IsBonusGameActive = true;
			SavePlayerStates();
		}
		else if (m_IsBonusGameActive)
		{
			float time = CheckBonusGameIcon();
			StartCoroutine(DelayAction(time, () => 
			{
				OnBonusEffectFinished();
			}));
		}
		else if (m_IsAutoSpin)
		{
			TakeWin();
			// Auto-spin stops without respinning if the tournament has ended.
			if (!CheckTournamentsGame())
			{
				return;
			}
			StartCoroutine(DelayAction(AutoSpinTimeout, () => 
			{
				StartSpin();
			}));
		}
		else
		{
			// Manual play loops the win display at the shorter time. The Take/Risk flashing starts
			// only after the first full pass.
			ShowAllWonEffects();
			if (IsFirstTime)
			{
				PlayWaitingTakeWon();
			}
		}
	}

	/// <summary>
	/// Always dims the pay line labels; dims the symbols only in greyscale mode.
	/// </summary>
	private void SetDarkColor()
	{
		if (m_CheatEffectType == EEffectType.ET_Grayscale)
		{
			CSymbolKefa[,] symbols = m_Symbols;
			int length = symbols.GetLength(0);
			int length2 = symbols.GetLength(1);
			for (int i = 0; i < length; i++)
			{
				for (int j = 0; j < length2; j++)
				{
					CSymbolKefa symbol = symbols[i, j];
					symbol.SetDarkColor();
				}
			}
		}
		foreach (CPayLine pl in m_PayLines)
		{
			pl.SetLabelDarkColor();
		}
	}

	/// <summary>
	/// Closes the bonus round through the panel with the finished flag, clears the spin count and
	/// offers Take or Risk.
	/// </summary>
	private void FinishBonusGame()
	{
		m_BonusGame.ShowPanel(m_IsBonusGameActive, true);
		m_BonusSpinCount = 0;
		TakeButton.gameObject.SetActive(true);
		RiskButton.gameObject.SetActive(true);
		AutoButton.gameObject.SetActive(false);
		StopAutoButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Waits the given seconds on this component's coroutine runner, then runs the callback.
	/// </summary>
	private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}

	/// <summary>
	/// Saves state and returns a zero-second delay for the caller's DelayAction.
	/// </summary>
	private float CheckBonusGameIcon()
	{
		SavePlayerStates();
		return 0.0F;
	}

	/// <summary>
	/// Continues bonus spins while any remain; otherwise ends the bonus round.
	/// </summary>
	private void OnBonusEffectFinished()
	{
		if (m_BonusSpinCount > 0)
		{
			StartSpin();
		}
		else
		{
			FinishBonusGame();
		}
	}

	/// <summary>
	/// Enables Take and Risk and restarts the flashing loop. The previous repeat coroutine is
	/// stopped so only one loop runs.
	/// </summary>
	private void PlayWaitingTakeWon()
	{
		TakeButton.interactable = true;
		RiskButton.interactable = true;
		m_IsWaitingEnabled = true;
		if (m_WaitingCoroutine != null)
		{
			StopCoroutine(m_WaitingCoroutine);
		}
		PlayWaitingEffect();
	}

	/// <summary>
	/// Schedules four sprite toggles across PlayWaitingEffectTime: at 0, 0.5, 1.0 and 1.5 s with
	/// the default 2 s. Even steps light Take and odd steps light Risk. It then plays the sound and
	/// schedules itself again. The loop ends once m_IsWaitingEnabled is cleared.
	/// </summary>
	private void PlayWaitingEffect()
	{
		if (!m_IsWaitingEnabled)
		{
			return;
		}
		float deltaTime = 0.0F;
		int count = 4;
		for (int i = 0; i < count; i++)
		{
			deltaTime = (PlayWaitingEffectTime / count) * i;
			bool IsTakeEnabled = ((i % 2) == 0);
			StartCoroutine(DelayAction(deltaTime, () => 
			{
				SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
			}));
		}
		m_Audio.PlayOneShot(WaitingTakeWon);
		m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () => 
		{
			PlayWaitingEffect();
		}));
	}

	/// <summary>
	/// The sprites are restored before the flag is cleared, because SetTakeRiskButtonSprite ignores
	/// calls once waiting is off. Toggles still pending then do nothing.
	/// </summary>
	private void StopWaitingEfect()
	{
		SetTakeRiskButtonSprite(true, true);
		m_IsWaitingEnabled = false;
	}

	private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
	{
		if (!m_IsWaitingEnabled)
		{
			return;
		}
		TakeButton.image.sprite = (_IsTakeEnabled) ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
		RiskButton.image.sprite = (_IsRiskEnabled) ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
	}

	/// <summary>
	/// Outside tournaments, bonus fields go to ObscuredPrefs and lines, bet index, win and credits
	/// go to UserManager. In a tournament, win and bonus state go to the tournament game instead.
	/// </summary>
	public override void SavePlayerStates()
	{
		if (!m_IsTournamentActive)
		{
			ObscuredPrefs.SetBool("IsBonusGameActive", (bool)m_IsBonusGameActive);
			ObscuredPrefs.SetInt("BonusIconType", m_BonusIconType);
			ObscuredPrefs.SetInt("BonusSpinCount", m_BonusSpinCount);
			ObscuredPrefs.Save();
			UserManager.Instance.SetLinesCount(m_ActivePayLinesCount);
			UserManager.Instance.SetBetIndex(m_BetLineIndex);
			UserManager.Instance.SetWinSum(m_WinSum);
			UserManager.Instance.SaveUserStates(m_Credits);
		}
		else
		{
			m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
		}
		
	}

	/// <summary>
	/// The tournament flag picks the source. Normal play falls back to defaults for missing keys.
	/// Tournaments start from default credits, bet index 0 and the tournament's bet. Both always
	/// use the maximum line count.
	/// </summary>
	private void LoadPlayerStates()
	{
		m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

		if (!m_IsTournamentActive)
		{
			m_Credits = (ObscuredPrefs.HasKey("Credits")) ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = (ObscuredPrefs.HasKey("BetIndex")) ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
			m_WinSum = (ObscuredPrefs.HasKey("WinSum")) ? ObscuredPrefs.GetInt("WinSum") : 0;
			m_IsBonusGameActive = (ObscuredPrefs.HasKey("IsBonusGameActive")) ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
			m_BonusIconType = (ObscuredPrefs.HasKey("BonusIconType")) ? ObscuredPrefs.GetInt("BonusIconType") : -1;
			m_BonusSpinCount = (ObscuredPrefs.HasKey("BonusSpinCount")) ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
		}
		else
		{
			CCurrentTournamentData tournamentData = UserManager.Instance.GetCurrentTournament();
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;
			m_TournamentBet = tournamentData.m_Bet;
			m_WinSum = tournamentData.m_WinSum;
			m_IsBonusGameActive = tournamentData.m_IsBonusGameActive;
			m_BonusIconType = tournamentData.m_BonusIconType;
			m_BonusSpinCount = tournamentData.m_BonusSpinCount;
			m_TournamentGame.LoadPlayerStates(tournamentData.m_ID, tournamentData.m_Score, tournamentData.m_SpinCount, tournamentData.m_TimeLeft);
		}
	}

	/// <summary>
	/// Shows a video ad at most once after a bonus round, then clears the flag.
	/// </summary>
	private void TryShowVideoAds()
	{
		if (!m_WasBonusGamePlaing)
		{
			return;
		}

		m_WasBonusGamePlaing = false;
		if (m_AdsSystem != null)
		{
			m_AdsSystem.ShowVideo();
		}
	}
	
	/// <summary>
	/// Rejects clicks within ButtonDisabledTime (0.3 s) of the last accepted one. Accepting a click
	/// restarts the timer that Update advances.
	/// </summary>
	private bool IsButtonClickEnabled()
	{
		if (m_ButtonDisabledTimeout < ButtonDisabledTime)
		{
			return false;
		}
		m_ButtonDisabledTimeout = 0.0f;
		return true;
	}

	private void SetTournamentsWin(int _Win)
	{
		if (!m_IsTournamentActive)
		{
			return;
		}
		m_TournamentGame.SetWin(_Win);
	}

	private void AddTournamentsScore(int _Score)
	{
		if (!m_IsTournamentActive)
		{
			return;
		}
		m_TournamentGame.AddScore(_Score);
	}

	/// <summary>
	/// In a tournament outside bonus spins, stops auto-spin and ends the game when the tournament
	/// can no longer continue. Otherwise it returns true.
	/// </summary>
	private bool CheckTournamentsGame()
	{
		if (m_IsTournamentActive && !m_IsBonusGameActive)
		{
			if (!m_TournamentGame.CanContinueGame())
			{
				m_IsAutoSpin = false;
				GameOver();
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Lowers bet index and then line count until a spin fits in credits plus pending win. For
	/// example, with bets {1,2,5} at index 2, 10 lines and a budget of 30: 50 is too much and 20
	/// fits, so the index becomes 1. At bet index 0 with bet 1 and a budget of 5, lines drop from
	/// 10 to 5. If no line count fits, it is game over.
	/// </summary>
	private bool CheckCredits()
	{
		if (m_IsTournamentActive)
		{
			return true;
		}
		bool CanContinue = false;
		
		int Relance = m_Credits + m_WinSum;
		for (int BetLinesIndexTmp = m_BetLineIndex; BetLinesIndexTmp >= 0; BetLinesIndexTmp--)
		{
			// Index 0 is taken even when unaffordable, so the line search below always has a bet
			// to test.
			if (BetLineConfig[BetLinesIndexTmp] * m_ActivePayLinesCount <= Relance || BetLinesIndexTmp == 0)
			{
				m_BetLineIndex = BetLinesIndexTmp;
				break;
			}
		}
		for (int Lines = m_ActivePayLinesCount; Lines >= 1; Lines--)
		{
			if (GetBet() * Lines <= Relance)
			{
				m_ActivePayLinesCount = Lines;
				CanContinue = true;
				break;
			}
		}
		UpdateBetLineControls();
		if (!CanContinue)
		{
			GameOver();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Disables every control and shows the normal or tournament end menu.
	/// </summary>
	public void GameOver()
	{
		InfoButton.interactable = false;

		AutoButton.gameObject.SetActive(false);
		AutoButton.interactable = false;
		StopAutoButton.gameObject.SetActive(false);

		RiskButton.interactable = false;
		DecBetLineButton.interactable = false;
		IncBetLineButton.interactable = false;
		DecLinesButton.interactable = false;
		IncLinesButton.interactable = false;
		TakeButton.interactable = false;
		SpinButton.interactable = false;
		StopSpinButton.interactable = false;
		m_ButtonsAudio.PlayOneShot(InfoClose);

		if (!m_IsTournamentActive)
		{
			m_MenuInfo.ShowGameOverMenu();
		}
		else
		{
			m_TournamentGame.GameOver();
			m_MenuInfo.ShowTournamentOverMenu(m_TournamentGame.GetScore());
		}
	}

	/// <summary>
	/// Called when the bonus panel closes. A finished bonus leaves bonus mode, allows the ad and
	/// starts Take/Risk flashing. Otherwise spinning continues: immediately after entry, or through
	/// the save-and-delay step after a retrigger.
	/// </summary>
	public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
	{
		bool lastBonusState = _IsBonusGameActive;
		m_IsBonusGameActive = !_IsBonusGameFinished;
		SavePlayerStates();
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		m_IsAutoSpin = false;

		if (_IsBonusGameFinished)
		{
			m_WasBonusGamePlaing = true;
			SetBonusIconType(ESymbolTypeKefa.ST_INVALID);
			PlayWaitingTakeWon();
		}
		else
		{
			if (lastBonusState)
			{
				float time = CheckBonusGameIcon();
				StartCoroutine(DelayAction(time, () => 
				{
					StartSpin();
				}));
			}
			else
			{
				StartSpin();
			}
		}
	}

	/// <summary>
	/// Locks Take and Risk while a card choice is being resolved.
	/// </summary>
	public void OnRiskGameCardSelected()
	{
		TakeButton.interactable = false;
		RiskButton.interactable = false;
	}

	/// <summary>
	/// A loss zeroes the win and leaves only the close button. A dead heat keeps the win. A win
	/// doubles it, for example 40 to 80. Non-loss results restart the Take/Risk flashing.
	/// </summary>
	public void OnRiskGameFinished(ERiskResult _Result)
	{
		RiskButton.interactable = true;
		if (_Result == ERiskResult.RR_Lost)
		{
			TakeButton.interactable = false;
			RiskButton.gameObject.SetActive(false);
			CloseRiskButton.gameObject.SetActive(true);
			m_WinSum = 0;
			WinText.text = m_WinSum.ToString();
			SetTournamentsWin(m_WinSum);
			SavePlayerStates();
			m_Audio.PlayOneShot(RiskLost);
			return;
		}

		TakeButton.interactable = true;
		PlayWaitingTakeWon();
		if (_Result == ERiskResult.RR_DeadHeat)
		{
			return;
		}
		m_WinSum = m_WinSum * 2;
		WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);
		SavePlayerStates();
		m_Audio.PlayOneShot(RiskWon);
	}

	/// <summary>
	/// After the risk panel closes, bet and lines are re-fitted to the new credits plus win, and
	/// the tournament end is checked.
	/// </summary>
	public void OnRiskGameHided()
	{
		CheckCredits();
		CheckTournamentsGame();
	}

	/// <summary>
	/// Plays the close sound and waits ExitTimeout so it can be heard, then shuts ads down and
	/// loads the lobby.
	/// </summary>
	public override void ExitToLobby()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(DelayAction(ExitTimeout, () => 
		{
			if (m_AdsSystem != null)
			{
				m_AdsSystem.Shutdown();
			}
			SceneManager.LoadScene("Lobby");
		}));
	}

	/// <summary>
	/// Same as ExitToLobby, but it records this scene as the one to return to before loading free
	/// credits.
	/// </summary>
	public override void ExitToFreeCredits()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(DelayAction(ExitTimeout, () => 
		{
			if (m_AdsSystem != null)
			{
				m_AdsSystem.Shutdown();
			}
			UserManager.Instance.SetPreviorsScene("Slot1");
			SceneManager.LoadScene("FreeCredits");
		}));
	}

	/// <summary>
	/// Same as ExitToLobby, but loads the tournaments menu.
	/// </summary>
	public override void ExitToTournaments()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(DelayAction(ExitTimeout, () => 
		{
			if (m_AdsSystem != null)
			{
				m_AdsSystem.Shutdown();
			}
			SceneManager.LoadScene("TournamentsMenu");
		}));
	}

	/// <summary>
	/// The step methods pass a candidate value to the setters, which apply the debounce and range
	/// checks.
	/// </summary>
	public void IncActivePayLines()
	{
		SetActivePayLinesCount(m_ActivePayLinesCount + 1);
	}

	public void DecActivePayLines()
	{
		SetActivePayLinesCount(m_ActivePayLinesCount - 1);
	}

	public void IncBetLine()
	{
		SetBetLineIndex(m_BetLineIndex + 1);
	}

	public void DecBetLine()
	{
		SetBetLineIndex(m_BetLineIndex - 1);
	}

	/// <summary>
	/// Accepts 1 up to the configured line count. It hides the previously active lines, shows the
	/// new set, refreshes the controls and pay table, then saves.
	/// </summary>
	private void SetActivePayLinesCount(int _Count)
	{
		if (!IsButtonClickEnabled())
		{
			return;
		}
		if ((_Count < 1) || (_Count > m_PayLines.Length))
		{
			return;
		}

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		for (int i = 0; i < m_ActivePayLinesCount; i++)
		{
			m_PayLines[i].HideLine();
		}
		m_ActivePayLinesCount = _Count;
		for (int i = 0; i < m_ActivePayLinesCount; i++)
		{
			m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);
		}
		UpdateBetLineControls();
		TryUpdateMenuInfo();
		m_ButtonsAudio.PlayOneShot(Lines);
		SavePlayerStates();
	}

	/// <summary>
	/// Accepts any index within BetLineConfig. It clears win effects, refreshes the controls and
	/// pay table, then saves.
	/// </summary>
	private void SetBetLineIndex(int _Index)
	{
		if (!IsButtonClickEnabled())
		{
			return;
		}
		if ((_Index < 0) || (_Index >= BetLineConfig.Length))
		{
			return;
		}
		m_BetLineIndex = _Index;
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		UpdateBetLineControls();
		TryUpdateMenuInfo();
		m_ButtonsAudio.PlayOneShot(Bet);
		SavePlayerStates();
	}
	
	/// <summary>
	/// Refreshes bet texts and enables the step buttons. Increases are allowed only if the next
	/// total fits in credits alone. For example, 45 credits, bet 5 and 8 lines: one more line costs
	/// 45 and is allowed. Every change is blocked during auto, bonus, effects, risk, spinning, or
	/// while a win is pending.
	/// </summary>
	private void UpdateBetLineControls()
	{
		BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
		LinesText.text = m_ActivePayLinesCount.ToString();
		BetLineText.text = GetBet().ToString();

		bool IsIncLineEnabled = (m_ActivePayLinesCount < m_PayLines.Length) && (!((GetBet() * (m_ActivePayLinesCount + 1)) > m_Credits));
		bool IsIncBetEnabled = (m_BetLineIndex < (BetLineConfig.Length - 1)) && (!((GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount) > m_Credits));
		bool IsIncMenuEnabled = (!m_IsAutoSpin) && (!m_IsBonusGameActive) && (!m_IsWonEffectEnabled) && (!m_IsRiskGameActive) && (m_SpinedSymbolsCount <= 0) && (m_WinSum == 0);
		IncLinesButton.interactable = IsIncMenuEnabled && IsIncLineEnabled;
		IncBetLineButton.interactable = IsIncMenuEnabled && IsIncBetEnabled;
		DecLinesButton.interactable = IsIncMenuEnabled && (m_ActivePayLinesCount > 1);
		DecBetLineButton.interactable = IsIncMenuEnabled && (m_BetLineIndex > 0);

		// Lines beyond the active count are kept hidden.
		for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
		{
			m_PayLines[i].HideLine();
		}
	}

	/// <summary>
	/// Tournaments hide the base betting UI and every pay line.
	/// </summary>
	private void SetBaseGameControlsVisible(bool _IsVisible)
	{
		BaseUIPanelImage.gameObject.SetActive(_IsVisible);
		LinesText.gameObject.SetActive(_IsVisible);
		BetText.gameObject.SetActive(_IsVisible);
		BetLineText.gameObject.SetActive(_IsVisible);
		CreditsText.gameObject.SetActive(_IsVisible);
		WinText.gameObject.SetActive(_IsVisible);
		DecBetLineButton.gameObject.SetActive(_IsVisible);
		IncBetLineButton.gameObject.SetActive(_IsVisible);
		DecLinesButton.gameObject.SetActive(_IsVisible);
		IncLinesButton.gameObject.SetActive(_IsVisible);
		if (!_IsVisible)
		{
			for (int i = 0; i < m_PayLines.Length; i++)
			{
				m_PayLines[i].HideLine();
			}
		}
	}

	/// <summary>
	/// Updates the pay table only while the info menu is active.
	/// </summary>
	private void TryUpdateMenuInfo()
	{
		if (!m_MenuInfo.isActiveAndEnabled)
		{
			return;
		}
		m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
	}

	/// <summary>
	/// Converts grid coordinates to a position centred on the middle cell, using integer halves.
	/// For example, with 5 reels and 3 rows, (0,0) gives (-2 × 1.4, -1 × 1.29) = (-2.8, -1.29).
	/// </summary>
	public override Vector2 CoordToPos(Vector2 _Coord)
	{
		Vector2 newPos = new Vector2((_Coord.x - CSlotMachineBase.ReelsCount / 2) * CellSize.x, 
			(_Coord.y - CSlotMachineBase.SymbolsCount / 2) * CellSize.y);
		return newPos;
	}

	/// <summary>
	/// Each call for a row returns the next offset in the sequence 0, -1, +1, -2, +2 times a step
	/// of 0.258 by default, so labels spread out from the centre. The counters are reset only in
	/// InitPayLines.
	/// </summary>
	public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
	{
		float offset = CellSize.y / LabelOnSymbol;
		int step = m_LeftLabelPositionYOffsets[_SymbolIndex];
		m_LeftLabelPositionYOffsets[_SymbolIndex] = step + 1;
		if (step % 2 != 0)
		{
			step = -step - 1;
		}
		return (step / 2) * offset;
	}

	/// <summary>
	/// Same alternating sequence as the left side, with its own per-row counters.
	/// </summary>
	public override float GetRightLabelPositionYOffset(int _SymbolIndex)
	{
		float offset = CellSize.y / LabelOnSymbol;
		int step = m_RightLabelPositionYOffsets[_SymbolIndex];
		m_RightLabelPositionYOffsets[_SymbolIndex] = step + 1;
		if (step % 2 != 0)
		{
			step = (step * (-1)) - 1;
		}
		return (step / 2) * offset;
	}

	/// <summary>
	/// Debug entry into bonus mode with one spin. It follows the scatter branch of HideWonEffect,
	/// without dimming or saving.
	/// </summary>
	public void OnCheatBonusButtonClick()
	{
		if (!IsScatterSupported)
		{
			return;
		}

		m_BonusSpinCount = 1;
		m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
		if (m_IsTournamentActive && !m_IsBonusGameActive)
		{
			m_TournamentGame.SetUIVisible(false, true);
		}
		m_IsBonusGameActive = true;
	}

	/// <summary>
	/// Toggles the debug panel.
	/// </summary>
	public void OnCheatSwitchEffectButtonClick()
	{
		DebugPanel.SetActive(!DebugPanel.activeSelf);
	}

	/// <summary>
	/// Clears win effects before opening the info menu, then syncs the pay table with the current
	/// bet and lines.
	/// </summary>
	public void OnInfoButtonClick()
	{
		if (!IsButtonClickEnabled())
		{
			return;
		}

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		m_MenuInfo.ShowInfoMenu();
		TryUpdateMenuInfo();
		m_ButtonsAudio.PlayOneShot(InfoClose);
	}
	
	/// <summary>
	/// Turns on auto-spin. It takes effect at the next result decision in CheckPayLines or
	/// HideWonEffect.
	/// </summary>
	public void OnAutoButtonClick()
	{
		if (!IsButtonClickEnabled())
		{
			return;
		}

		m_IsAutoSpin = true;
		AutoButton.gameObject.SetActive(false);
		StopAutoButton.gameObject.SetActive(true);
		SpinButton.interactable = false;
		StopSpinButton.gameObject.SetActive(false);
		m_CanShowStopSpinButton = false;
		m_ButtonsAudio.PlayOneShot(AutoStart);
	}

	/// <summary>
	/// If a win is on display, Take, Risk and Spin are restored for manual play. Otherwise the Auto
	/// button returns.
	/// </summary>
	public void OnStopAutoButtonClick()
	{
		if (!IsButtonClickEnabled())
		{
			return;
		}

		m_IsAutoSpin = false;
		if (m_IsWonEffectEnabled)
		{
			AutoButton.gameObject.SetActive(false);
			TakeButton.gameObject.SetActive(true);
			RiskButton.gameObject.SetActive(true);
			SpinButton.interactable = true;
		}
		else
		{
			AutoButton.gameObject.SetActive(true);
		}
		StopAutoButton.gameObject.SetActive(false);
		m_ButtonsAudio.PlayOneShot(AutoStop);
	}
	
	/// <summary>
	/// Closes an open risk game first, then stops the flashing, hides the buttons, credits the win
	/// and offers a post-bonus ad.
	/// </summary>
	public void OnTakeButtonClick()
	{
		if (!IsButtonClickEnabled())
		{
			return;
		}

		if (m_IsRiskGameActive)
		{
			OnCloseRiskButtonClick();
		}
		StopWaitingEfect();
		TakeButton.gameObject.SetActive(false);
		RiskButton.gameObject.SetActive(false);
		TakeWin();
		TryShowVideoAds();
	}

	/// <summary>
	/// No click debounce here. It clears effects and opens the risk panel with the current win.
	/// </summary>
	public void OnRiskButtonClick()
	{
		m_IsRiskGameActive = true;
		StopWaitingEfect();
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		RiskButton.interactable = false;
		m_RiskGame.ShowPanel();
	}

	/// <summary>
	/// Closes the risk panel, hides Take and Risk but leaves them interactable for next time, and
	/// offers a post-bonus ad.
	/// </summary>
	public void OnCloseRiskButtonClick()
	{
		m_ButtonsAudio.PlayOneShot(InfoClose);
		m_IsRiskGameActive = false;
		m_RiskGame.HidePanel();
		RiskButton.gameObject.SetActive(false);
		RiskButton.interactable = true;
		CloseRiskButton.gameObject.SetActive(false);
		TakeButton.gameObject.SetActive(false);
		TakeButton.interactable = true;
		TryShowVideoAds();
	}

	/// <summary>
	/// Adds the pending win to credits. The display, score and save, and the reset of the win,
	/// happen only when the win and the credits are positive. It then re-fits bets and checks the
	/// tournament end.
	/// </summary>
	private void TakeWin()
	{
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		m_Credits += m_WinSum;
		if ((m_WinSum > 0) && (m_Credits > 0))
		{
			m_Audio.PlayOneShot(TakeWon);
			CreditsText.text = m_Credits.ToString();
			AddTournamentsScore(m_WinSum);
			m_WinSum = 0;
			WinText.text = m_WinSum.ToString();
			SetTournamentsWin(m_WinSum);
			SavePlayerStates();
		}
		CheckCredits();
		CheckTournamentsGame();
	}

	/// <summary>
	/// Called when tournament time ends. It does nothing while won lines remain listed, reels are
	/// still landing or bonus spins are active; otherwise it checks whether the tournament is over.
	/// </summary>
	public override void OnTournamentTimeFinushed()
	{
		if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
		{
			return;
		}
		CheckTournamentsGame();
	}
}
