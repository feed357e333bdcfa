/*
 * Drives a line-pay slot machine scene. It spins the reels, collects the symbols where they land,
 * scores pay lines and scatters, and cycles the win animations. It also switches between the base
 * game, a free-spin bonus game, a risk game that doubles or clears the pending win, and a
 * tournament mode. Control runs from StartSpin to the reels, back through OnSymbolFinished and
 * OnSymbolStopped, and after a short delay into CheckPayLines. CheckPayLines either starts the
 * Update-timed ShowWonEffect/HideWonEffect cycle or goes on to the next auto or bonus spin.
 * Credits, bet index, active line count, pending win and bonus state are shared by all these paths
 * and are persisted through SavePlayerStates, which Start needs LoadPlayerStates to have read
 * before Init restores them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Start fetches this AudioSource as m_Audio, which plays the reel, win, scatter and waiting
/// sounds.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineBookOfAztec : CSlotMachineBase
{
	/// <summary>
	/// LeftToRight scores each line from its first cell and starts the reels in index order; the
	/// other value walks both in reverse.
	/// </summary>
	public ECheckPayLinesType CheckType;
	/// <summary>
	/// Used only outside tournaments, and only when no saved BetIndex exists.
	/// </summary>
	public int DefaultBetIndex;

	/// <summary>
	/// InitReels reads ReelsCount entries from this array and from BonusReel, so both must hold at
	/// least that many reels.
	/// </summary>
	public CReelBookOfAztec[] BaseReel;
	public CReelBookOfAztec[] BonusReel;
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
	/// Per-line bet amounts indexed by m_BetLineIndex outside tournaments; SetBetLineIndex and
	/// CheckCredits keep the index inside this array.
	/// </summary>
	public int[] BetLineConfig;
	public CBonusGameBookOfAztec m_BonusGame;
	public CRiskGameBookOfAztec m_RiskGame;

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
	/// <summary>
	/// Indexed by m_ScatterCount - 1 in OnSymbolFinished, so it needs a clip for each wild count
	/// that can reach that sound.
	/// </summary>
	public List<AudioClip> Scatters;
	/// <summary>
	/// IconsWonShort and IconsWonLong are indexed by the integer value of the winning symbol type.
	/// </summary>
	public List<AudioClip> IconsWonShort;
	public List<AudioClip> IconsWonLong;
	public AudioClip IconsWonScatter;
	public AudioClip IconsWonBonus;
	public AudioClip IconsSetBonus;
	public AudioClip RiskWon;
	public AudioClip RiskLost;
	public AudioClip WaitingTakeWon;
	public GameObject BonusBackgroundGroup;

	public CAdsSystem m_AdsSystem;
	public GameObject DebugPanel;

	/// <summary>
	/// Points at either m_Reels_Base or m_Reels_Bonus, as chosen by SetCurrentReel; all spin and
	/// stop code goes through it.
	/// </summary>
	private CReelBookOfAztec[] m_Reels;
	private CReelBookOfAztec[] m_Reels_Base;
	private CReelBookOfAztec[] m_Reels_Bonus;
	private CPayLine[] m_PayLines;
	/// <summary>
	/// The landed symbol for each [reel, row], filled by OnSymbolFinished; scoring and the bonus
	/// expansion read it after every reel has reported.
	/// </summary>
	private CSymbolBookOfAztec[,] m_Symbols;
	/// <summary>
	/// Symbols still moving: the sum of the reels' StartSpin results, decremented by
	/// OnSymbolStopped. A value above zero means a spin is running, which disables the bet
	/// controls.
	/// </summary>
	private int m_SpinedSymbolsCount;
	/// <summary>
	/// Rows reported per reel in the current spin; a reel has fully landed when its entry reaches
	/// SymbolsCount.
	/// </summary>
	private int[] m_SpinedReels;
	/// <summary>
	/// Per-row counters that hand out successive label offsets; only InitPayLines resets them.
	/// </summary>
	private int[] m_LeftLabelPositionYOffsets;
	private int[] m_RightLabelPositionYOffsets;
	private List<CWonLineBookOfAztec> m_WonLines;
	/// <summary>
	/// Which entry of m_WonLines the win cycle is currently showing.
	/// </summary>
	private int m_WonLinesIndex;
	private bool m_IsWonEffectEnabled;
	/// <summary>
	/// Seconds since the last accepted button click; Update stops adding to it once it reaches
	/// ButtonDisabledTime.
	/// </summary>
	private float m_ButtonDisabledTimeout;
	private float m_WonEffectTime;
	/// <summary>
	/// How long the current win effect stays up, set in ShowWonEffect and checked in Update.
	/// </summary>
	private float m_EffectTimeout;
	private bool m_CanShowStopSpinButton;
	private float m_ShowStopSpinButtonTime;
	private bool m_IsAutoSpin;
	private bool m_WasBonusGamePlaing;
	private bool m_IsRiskGameActive;
	/// <summary>
	/// ST_WILD symbols landed so far this spin; they drive the scatter stop sounds and the extended
	/// spin.
	/// </summary>
	private int m_ScatterCount;
	/// <summary>
	/// Lets the extended scatter spin start at most once per spin; it is cleared when that spin
	/// triggers or when the player stops the reels.
	/// </summary>
	private bool m_CanContinueSpin;
	private bool m_IsWaitingEnabled;
	private Coroutine m_WaitingCoroutine;
	private AudioSource m_Audio;
	private AudioSource m_BonusBackAudio;

	public int DefaultCredits = 1000;
	public float SpinSpeed = 0.5f;
	public float SpinTime = 2.0f;
	public float ScatterSpinSpeed = 0.7f;
	public float ScatterSpinTime = 1.5f;
	/// <summary>
	/// Integer Random.Range excludes its upper bound, so offsets run from RandMin to RandMax - 1
	/// (-5 to 4 by default); Start overwrites both from UserManager.
	/// </summary>
	public int RandMin = -5;
	public int RandMax = 5;
	/// <summary>
	/// Static, so every instance and every caller of GetCellSize share one cell size.
	/// </summary>
	public static Vector2 CellSize = new Vector2(1.42f, 1.28f);
	public static int LabelOnSymbol = 5;
	/// <summary>
	/// Per-reel percent chance during bonus spins that a reel keeps its natural stop. With 2, only
	/// rolls 0 and 1 out of 0..99 keep it; every other roll routes the offset through
	/// GetSpinOffsetWithoutScatter.
	/// </summary>
	public int ChanceGetScatterInBonusGame = 2;
	public float ReelDelayTime = 0.4f;
	public float ShowStopSpinButtonTimeOut = 1.6f;
	/// <summary>
	/// Free spins granted per scatter trigger; a retrigger inside the bonus adds this to the spins
	/// left.
	/// </summary>
	public int BonusSpinCount = 10;
	public float BonusSetingIconTimeout = 0.25f;
	public float BonusPlayEffectTimeout = 0.3f;
	public float AutoSpinTimeout = 0.5f;
	public float ExitTimeout = 1.0f;

	/// <summary>
	/// Base-game line wins this long or longer get the WT_EXTRA effect, the long sound and
	/// ExtraWonEffectTime.
	/// </summary>
	private int ExtraWonEffectIconCount = 5;
	private float ButtonDisabledTime = 0.3f;
	/// <summary>
	/// Per-line display time for every pass of the win cycle after the first.
	/// </summary>
	private float WonEffectShowSecondTime = 1.0f;
	private float WonEffectTime = 2.0f;
	private float ExtraWonEffectTime = 4.0f;
	private float ScatterEffectTime = 6.0f;

	//Param
	private bool m_IsWonEffectShowFirstTime = true;
	/// <summary>
	/// Held as obscured values in memory. m_BonusIconType is -1 when nothing has been saved.
	/// </summary>
	private ObscuredInt m_Credits = 0;
	private ObscuredInt m_BetLineIndex = 0;
	private ObscuredInt m_ActivePayLinesCount = 0;
	private ObscuredInt m_WinSum = 0;
	private ObscuredBool m_IsBonusGameActive = false;
	private ObscuredInt m_BonusIconType = -1;
	private ObscuredInt m_BonusSpinCount = 0;
	private float PlayWaitingEffectTime = 2.0f;

	/// <summary>
	/// With ET_Grayscale, the symbols that did not win are greyed and darkened while wins are
	/// shown; any other value skips darkening the symbols.
	/// </summary>
	private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

	//Tournaments
	[HideInInspector] public AudioSource m_ButtonsAudio;
	/// <summary>
	/// Read from prefs in LoadPlayerStates. When true, bets use m_TournamentBet, spins don't charge
	/// credits, and saves go to m_TournamentGame.
	/// </summary>
	public ObscuredBool m_IsTournamentActive = false;
	public CTournamentGame m_TournamentGame;
	private int m_TournamentBet = 10;

	/// <summary>
	/// Runs once: it shows banners, keeps the screen awake, and renders at 10 fps while loading;
	/// Init later raises this to 40 fps with vsync.
	/// </summary>
	private void Start()
    {
		if (m_AdsSystem != null)
		{
			m_AdsSystem.ShowBanners();			
		}

		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 10;

		// Forces all four scene cameras to the base class's DisplayAspect, so reels, icons, lines
		// and UI share one projection.
		GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

		m_Audio = GetComponent<AudioSource>();
		m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
		m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

		// The spin randomisation and the bonus scatter chance come from UserManager and override
		// the inspector values.
		RandMin = UserManager.Instance.SlotSpinRandMin;
		RandMax = UserManager.Instance.SlotSpinRandMax;
		ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

		// The key has to be set before LoadPlayerStates reads any obscured pref, so values decode
		// with the same key used to save them.
		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
		LoadPlayerStates();

		Init();
	}

	/// <summary>
	/// Pay lines and reels are built before the symbol grid and the sub-games, because restoring a
	/// bonus spin below already needs reels to spin.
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

		// Restores an interrupted bonus game: with spins left, the bonus panel reloads and the
		// next free spin starts at once. A bonus with zero spins left is cleared and the base
		// reels are shown.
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
				SetCurrentReel(false);
			}
		}

		if (m_IsTournamentActive)
		{
			m_TournamentGame.StartGame();
		}
		
		// A win left pending from an earlier session outside a bonus is credited on load; for
		// example, 1000 credits plus a pending 40 become 1040, and the win resets to 0.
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

		m_WonLines = new List<CWonLineBookOfAztec>();
		m_IsAutoSpin = false;
		m_ScatterCount = 0;

		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 40;
	}

	/// <summary>
	/// Advances three independent timers each frame: the click debounce, the delay before the
	/// stop-spin button appears, and the current win effect.
	/// </summary>
	private void Update()
	{
		if (m_ButtonDisabledTimeout < ButtonDisabledTime)
		{
			m_ButtonDisabledTimeout += Time.deltaTime;
		}

		if (m_CanShowStopSpinButton)
		{
			m_ShowStopSpinButtonTime = m_ShowStopSpinButtonTime + Time.deltaTime;
			if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
			{
				StopSpinButton.gameObject.SetActive(true);
				m_ShowStopSpinButtonTime = 0.0f;
				m_CanShowStopSpinButton = false;
			}
		}


		// The rest runs only during a win cycle; once the current line has been shown longer than
		// m_EffectTimeout, HideWonEffect moves to the next line.
		if (!m_IsWonEffectEnabled)
        {
			return;
        }

		m_WonEffectTime = m_WonEffectTime + Time.deltaTime;
		if (m_WonEffectTime > m_EffectTimeout)
		{
			HideWonEffect();
		}
	}

	#region PayLines

	/// <summary>
	/// Creates one CPayLine child per configured line and passes each its index and the total
	/// count; all label offset counters start from zero.
	/// </summary>
	private void InitPayLines()
	{
        m_LeftLabelPositionYOffsets = new int[SymbolsCount];
		m_RightLabelPositionYOffsets = new int[SymbolsCount];

		for (int i = 0; i < SymbolsCount; i++)
		{
            m_LeftLabelPositionYOffsets[i] = 0;
			m_RightLabelPositionYOffsets[i] = 0;
		}

		int count = PayLinesConfig.GetLinesCount();
		m_PayLines = new CPayLine[count];

        for (int i = 0; i < count; ++i)
        {
			CPayLine pl = Instantiate(PayLineBase);
			pl.Init(this, i, count, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX);
			pl.transform.SetParent(transform);
			m_PayLines[i] = pl;
		}
    }

	/// <summary>
	/// Builds a fresh line from arbitrary scatter cells for each scatter win, flagged true with
	/// index and count 0, so it isn't one of m_PayLines.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
		CPayLine line = Instantiate(PayLineBase);
		line.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX);
		line.transform.SetParent(transform);
		return line;
	}
	#endregion

	#region Symbols

	private void InitSymbols()
    {
		m_Symbols = new CSymbolBookOfAztec[ReelsCount, SymbolsCount];
    }

	/// <summary>
	/// Reels call this once per landed symbol; rows outside 0..SymbolsCount-1 are ignored. It
	/// stores the symbol, counts wilds, and on a reel's last row picks that reel's stop sound.
	/// </summary>
	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolBookOfAztec _Symbol)
	{
		if(_SymbolIndex < 0 || _SymbolIndex >= SymbolsCount)
        {
			return;
        }

		m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
		m_SpinedReels[_ReelIndex]++;

		// ST_WILD is counted here as the scatter symbol as well.
		if (_Symbol.GetSymbolType() == ESymbolTypeBookOfAztec.ST_WILD)
        {
			m_ScatterCount++;
        }

		int ReelsCount = m_Reels.Length;

		if (m_SpinedReels[_ReelIndex] == SymbolsCount)
		{
			bool IsScatter = false;

			for (int i = 0; i < SymbolsCount; i++)
            {
				if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeBookOfAztec.ST_WILD)
				{
					IsScatter = true;
					break;
				}
			}
			
			// The scatter sound plays only if the wilds so far plus the reels still to land could
			// reach three. With 5 reels, a first wild on reel index 2 gives 1 + 5 - 3 = 3, so
			// Scatters[0] plays; on index 4 it gives 1, so the plain stop sound plays.
			bool CanPlayScatter = IsScatter && (m_ScatterCount + ReelsCount - (_ReelIndex + 1) >= 3);
			AudioClip ReelAudioClip = CanPlayScatter ? Scatters[m_ScatterCount - 1] : ReelStop;
			m_Audio.PlayOneShot(ReelAudioClip);

			// Once two wilds are down and reels remain, each later reel keeps spinning at
			// ScatterSpinSpeed with growing delays (1.5, 2.25 and 3.0 s with the defaults). The
			// spin-bonus sound starts when the current clip ends.
			if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < ReelsCount - 1)
			{
				StartCoroutine(DelayAction(ReelAudioClip.length, () =>
				{
					m_Audio.Stop();
					m_Audio.PlayOneShot(ReelSpinBonus);
				}));

				float delay = ScatterSpinTime;
				for (int i = _ReelIndex; i < ReelsCount - 1; i++)
				{
					m_Reels[i + 1].СontinueSpin(delay, ScatterSpinSpeed);
					delay += ScatterSpinTime / 2;
				}

				m_CanContinueSpin = false;
			}
		}
	}

	/// <summary>
	/// Each stopped symbol lowers the shared counter. The last one stops the audio, waits the
	/// length of the stop clip, then scores the spin and hides the stop button.
	/// </summary>
	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolBookOfAztec _Symbol)
	{
		m_SpinedSymbolsCount--;
		if (m_SpinedSymbolsCount > 0)
        {
			return;
        }

		m_Audio.Stop();
		StartCoroutine(DelayAction(ReelStop.length, () =>
		{
			CheckPayLines();
			StopSpinButton.gameObject.SetActive(false);
			m_CanShowStopSpinButton = false;
		}));
	}

	/// <summary>
	/// Called when the bonus panel closes. The first flag says whether a bonus was already running
	/// when the panel opened; the second says whether the bonus has ended.
	/// </summary>
	public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
	{
		bool WasBonusGameActive = _IsBonusGameActive;
		m_IsBonusGameActive = !_IsBonusGameFinished;
		SavePlayerStates();

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		m_IsAutoSpin = false;

		// An ended bonus marks a bonus as played, so the next Take or closed risk game can show a
		// video ad. It also clears the bonus symbol and starts the Take/Risk prompt.
		if (_IsBonusGameFinished)
		{
			m_WasBonusGamePlaing = true;
			SetBonusIconType(ESymbolTypeBookOfAztec.ST_INVALID);
			PlayWaitingTakeWon();
			return;
		}

		// On a retrigger inside the bonus, the expanding-symbol sequence plays first and the spin
		// waits for its returned duration; otherwise the first free spin starts right away.
		if (WasBonusGameActive)
		{
			float time = CheckBonusGameIcon();
			StartCoroutine(DelayAction(time, () => StartSpin()));
		}
		else
		{
			StartSpin();
		}
	}
	#endregion

	#region BaseGame

	/// <summary>
	/// Resets the scatter tracking and hides the previous win. It then pays for the spin, starts
	/// every reel with a staggered delay, and records how many symbols must report back before
	/// scoring.
	/// </summary>
	public void StartSpin()
	{
		m_ScatterCount = 0;
		m_CanContinueSpin = true;
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		// A bonus spin uses up a free spin, a tournament spin goes through m_TournamentGame, and a
		// base spin charges bet times lines (bet 2 on 10 lines costs 20).
		if (m_IsBonusGameActive)
		{
			m_BonusSpinCount--;
			m_BonusGame.SetSpinCountText(m_BonusSpinCount);
		}
		else if(m_IsTournamentActive)
        {
			m_TournamentGame.Spin();
		}
		else
        {
			m_Credits = m_Credits - GetBet() * m_ActivePayLinesCount;
			CreditsText.text = m_Credits.ToString();

			m_WasBonusGamePlaing = false;
		}
		SpinButton.interactable = false;

		// Manual spins allow the stop button after ShowStopSpinButtonTimeOut and offer auto play;
		// auto and bonus spins don't.
		if (!m_IsAutoSpin && !m_IsBonusGameActive)
		{
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0.0f;
			AutoButton.gameObject.SetActive(true);
		}

		m_SpinedSymbolsCount = 0;
		int count = m_Reels.Length;
		for (int i = 0; i < count; ++i)
		{
			// For RightToLeft the reels are visited in reverse, but the delay still uses i, so the
			// first reel in pay order always stops first.
			int ReelIndex = CheckType == ECheckPayLinesType.LeftToRight ? i : count - 1 - i;

			int spinOffset = UnityEngine.Random.Range(RandMin, RandMax);
			if (m_IsBonusGameActive && UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
			{
				spinOffset = m_Reels[ReelIndex].GetSpinOffsetWithoutScatter(spinOffset);
			}

			// Each reel returns how many symbols it will report, and OnSymbolStopped counts these
			// down to zero.
			m_SpinedSymbolsCount += m_Reels[ReelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, spinOffset);
			m_SpinedReels[i] = 0;
		}

		// Saving after the charge means a restart mid-spin already sees the deducted credits.
		UpdateBetLineControls();
		SavePlayerStates();

		if(!m_IsBonusGameActive)
			m_Audio.PlayOneShot(ReelSpin);
	}

	/// <summary>
	/// Stops every reel at once and clears m_CanContinueSpin, so no extended scatter spin can start
	/// after a manual stop.
	/// </summary>
	public void StopSpin()
	{
		m_Audio.Stop();
		StopSpinButton.gameObject.SetActive(false);
		m_CanShowStopSpinButton = false;
		m_CanContinueSpin = false;

		foreach(CReelBookOfAztec r in m_Reels)
		{
			r.StopSpin();
		}
	}

	public float GetSpinSpeed()
	{
		return SpinSpeed;
	}

	public Vector2 GetCellSize()
	{
		return CellSize;
	}

	public int GetReelsCount()
	{
		return ReelsCount;
	}

	public int GetWinSum()
    {
		return m_WinSum;
    }

	public int GetBet()
	{
		return GetBetByIndex(m_BetLineIndex);
	}

	/// <summary>
	/// During a tournament every index returns the fixed tournament bet.
	/// </summary>
	public int GetBetByIndex(int BetIndex)
    {
		if (!m_IsTournamentActive)
        {
			return BetLineConfig[BetIndex];
        }
		else
        {
			return m_TournamentBet;
        }
	}

	public override bool IsBonusGameActive()
	{
		return m_IsBonusGameActive;
	}

	public void SetBonusIconType(ESymbolTypeBookOfAztec _BonusType)
    {
		m_BonusIconType = (int)_BonusType;
    }

	public ESymbolTypeBookOfAztec GetBonusIconType()
	{
		return (ESymbolTypeBookOfAztec)(int)m_BonusIconType;
	}

	public int GetBonusSpinCount()
	{
		return m_BonusSpinCount;
	}

	/// <summary>
	/// Initialises both reel sets, parents them to this object and gives each a random start
	/// offset, then shows the set that matches the loaded bonus state.
	/// </summary>
	private void InitReels()
	{
		m_Reels_Base = new CReelBookOfAztec[ReelsCount];
		m_Reels_Bonus = new CReelBookOfAztec[ReelsCount];
		m_SpinedReels = new int[ReelsCount];

		for (int i = 0; i < ReelsCount; ++i)
        {
			CReelBookOfAztec r = BaseReel[i];
			r.Init(this, i);
			r.GetComponent<Transform>().SetParent(transform);
			r.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
			m_Reels_Base[i] = r;
		}

		for (int i = 0; i < ReelsCount; ++i)
		{
			CReelBookOfAztec r = BonusReel[i];
			r.Init(this, i);
			r.GetComponent<Transform>().SetParent(transform);
			r.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
			m_Reels_Bonus[i] = r;
		}

		SetCurrentReel(m_IsBonusGameActive);
	}

	public void SetCurrentReel(bool IsBonusGameActive)
    {
		if (!IsBonusGameActive)
        {
			Debug.Log("SET BASE REELS");
			m_Reels = m_Reels_Base;
			SetVisibleStatusReel(m_Reels_Base, true);
			SetVisibleStatusReel(m_Reels_Bonus, false);
        }
        else
        {
			Debug.Log("SET BONUS REELS");
			m_Reels = m_Reels_Bonus;
			SetVisibleStatusReel(m_Reels_Base, false);
			SetVisibleStatusReel(m_Reels_Bonus, true);
		}
    }

	/// <summary>
	/// Toggles the symbol objects of each reel; the reel objects themselves stay active.
	/// </summary>
	private void SetVisibleStatusReel(CReelBookOfAztec[] ReelList, bool IsVisible)
	{
		foreach (CReelBookOfAztec r in ReelList)
		{
			foreach (CSymbolBookOfAztec s in r.m_Symbols)
			{
				s.gameObject.SetActive(IsVisible);
			}
		}
	}
	#endregion

	#region Save&Load

	/// <summary>
	/// Ignored during the click debounce or when outside 1..m_PayLines.Length. The old active lines
	/// are hidden before the new count's lines are shown, so a decrease leaves no stale line
	/// visible.
	/// </summary>
	private void SetActivePayLinesCount(int _Count)
	{
		if (!IsButtonClickEnabled())
        {
			return;
        }

		if (_Count < 1 || _Count > m_PayLines.Length)
		{
			return;
		}

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		for (int i = 0; i < m_ActivePayLinesCount; ++i)
		{
			m_PayLines[i].HideLine();
		}

		m_ActivePayLinesCount = _Count;
		for (int i = 0; i < m_ActivePayLinesCount; ++i)
		{
			m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);
		}

		UpdateBetLineControls();
		TryUpdateMenuInfo();
		m_ButtonsAudio.PlayOneShot(Lines);
		SavePlayerStates();
	}

	/// <summary>
	/// Ignored during the click debounce or when out of the BetLineConfig bounds; it cancels any
	/// running win cycle before applying the new bet.
	/// </summary>
	private void SetBetLineIndex(int _Index)
	{
		if (!IsButtonClickEnabled())
		{
			return;
		}

		if (_Index < 0 || _Index >= BetLineConfig.Length)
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
	/// Refreshes the bet, lines and per-line texts, then enables each bet control only when its
	/// change is allowed and affordable.
	/// </summary>
	private void UpdateBetLineControls()
	{
		BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();

		LinesText.text = m_ActivePayLinesCount.ToString();
		BetLineText.text = GetBet().ToString();

		// Increasing lines needs the next total to be affordable: at bet 5 with 9 lines and 48
		// credits, 5 * 10 = 50 > 48, so the button is disabled.
		bool HasIncActivePayLinesButtonHasEnabling = m_ActivePayLinesCount < m_PayLines.Length && GetBet() * (m_ActivePayLinesCount + 1) <= m_Credits;
		bool HasIncBetLineButtonHasEnabling = m_BetLineIndex < BetLineConfig.Length - 1 && GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount <= m_Credits;
		// All four controls stay off during auto play, bonus, win effects, the risk game, a
		// running spin, or while a win has not been taken.
		bool HasButtonsHasEnabling = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

		IncLinesButton.interactable = HasButtonsHasEnabling && HasIncActivePayLinesButtonHasEnabling;
		IncBetLineButton.interactable = HasButtonsHasEnabling && HasIncBetLineButtonHasEnabling;
		DecLinesButton.interactable = HasButtonsHasEnabling && m_ActivePayLinesCount > 1;
		DecBetLineButton.interactable = HasButtonsHasEnabling && m_BetLineIndex > 0;


		// Lines beyond the active count are always hidden here, which covers counts lowered by
		// CheckCredits.
		for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; ++i)
		{
			m_PayLines[i].HideLine();
		}
	}

	/// <summary>
	/// Hidden in tournaments, where bets and lines are fixed; hiding also removes every pay line
	/// from view.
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
			for (int i = 0; i < m_PayLines.Length; ++i)
			{
				m_PayLines[i].HideLine();
			}
		}
    }

	private void TryUpdateMenuInfo()
	{
		if (!m_MenuInfo.isActiveAndEnabled) return;

		m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
	}

    /// <summary>
    /// Centres the grid on its middle cell using integer halves. With 5 reels, reel 0 maps to (0 -
    /// 2) * 1.42 = -2.84 and reel 2 maps to 0.
    /// </summary>
    public override Vector2 CoordToPos(Vector2 _Coord)
	{
        Vector2 pos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x,
								(_Coord.y - SymbolsCount / 2) * CellSize.y);

	    return pos;
	}

	/// <summary>
	/// Each call on a row hands out the next offset, alternating around the centre. Successive
	/// counters 0, 1, 2, 3, 4 give 0, -s, +s, -2s and +2s, where s = 1.28 / 5 = 0.256 by default,
	/// so line labels on one row don't overlap.
	/// </summary>
	public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float size = CellSize.y / LabelOnSymbol;
        int index = m_LeftLabelPositionYOffsets[_SymbolIndex];
        m_LeftLabelPositionYOffsets[_SymbolIndex] = index + 1;
        if (index % 2 != 0)
        {
            index = -index - 1;
        }

        return index / 2 * size;
    }

    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float size = CellSize.y / LabelOnSymbol;
        int index = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex] = index + 1;
        if (index % 2 != 0)
        {
            index = index * -1 - 1;
        }

        return index / 2 * size;
    }

	/// <summary>
	/// Scores the landed grid: each active line is paid either on its run of one symbol type or on
	/// its leading wild run, whichever pays more. All ST_WILD symbols anywhere are then paid as a
	/// scatter. It finishes by choosing what happens next: game over, the win cycle, the bonus
	/// expansion, or the next auto spin.
	/// </summary>
	private void CheckPayLines()
    {
        m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;

        m_WonLines.Clear();

        for (int i = 0; i < m_ActivePayLinesCount; ++i)
        {
			List<int> PayLineCellIndices = new List<int>();
			List<CSymbolBookOfAztec> PayLineSymbols = new List<CSymbolBookOfAztec>();
			List<int> PayLineWildCellIndices = new List<int>();
			List<CSymbolBookOfAztec> PayLineWildSymbols = new List<CSymbolBookOfAztec>();

			Vector2[] LineConfig = PayLinesConfig.GetLineCells(i);
			int startIndex = CheckType == ECheckPayLinesType.LeftToRight ? 0 : LineConfig.Length - 1;

			CSymbolBookOfAztec currentSymbol = m_Symbols[(int)LineConfig[startIndex].x, (int)LineConfig[startIndex].y];
			ESymbolTypeBookOfAztec currentSymbolType = currentSymbol.GetSymbolType();
			// When a line starts with a wild, symbolType stays ST_INVALID until the first
			// non-wild, and the run takes that symbol's type.
			ESymbolTypeBookOfAztec symbolType = currentSymbolType == ESymbolTypeBookOfAztec.ST_WILD ? ESymbolTypeBookOfAztec.ST_INVALID : currentSymbolType;

			PayLineCellIndices.Add(startIndex);
			PayLineSymbols.Add(currentSymbol);

			if (currentSymbolType == ESymbolTypeBookOfAztec.ST_WILD)
            {
				PayLineWildCellIndices.Add(startIndex);
				PayLineWildSymbols.Add(currentSymbol);
			}

			for (int j = 1; j < LineConfig.Length; ++j)
            {
				int CellIndex = CheckType == ECheckPayLinesType.LeftToRight ? j : startIndex - j;
				CSymbolBookOfAztec nextSymbol = m_Symbols[(int)LineConfig[CellIndex].x, (int)LineConfig[CellIndex].y];
				ESymbolTypeBookOfAztec nextSymbolType = nextSymbol.GetSymbolType();

				// The run ends at the first symbol that is neither wild nor the taken type; while
				// no type has been taken yet, nothing ends it.
				if (symbolType != ESymbolTypeBookOfAztec.ST_INVALID && symbolType != nextSymbolType && nextSymbolType != ESymbolTypeBookOfAztec.ST_WILD)
				{
					break;
				}

				if (nextSymbolType != ESymbolTypeBookOfAztec.ST_WILD)
				{
					symbolType = nextSymbolType;
					currentSymbol = nextSymbol;
				}

				PayLineCellIndices.Add(CellIndex);
				PayLineSymbols.Add(nextSymbol);

				// Count == j only while every earlier cell was wild, so the wild list holds just
				// the wild run starting at the first cell.
				if (nextSymbolType == ESymbolTypeBookOfAztec.ST_WILD && PayLineWildCellIndices.Count == j)
                {
					PayLineWildCellIndices.Add(CellIndex);
					PayLineWildSymbols.Add(nextSymbol);
				}
			
			}

			// For the cells W W A A B: the run is 4 cells valued as A, the wild run is 2, and the
			// loop stops at B.
			int PayLineCount = PayLineCellIndices.Count;
			int MinLuneSize = currentSymbol.GetMinSize();

			int WildPayLineCount = PayLineWildCellIndices.Count;
			int WildMinLuneSize = GetReelsCount();
			// With no leading wild, the wild threshold defaults to ReelsCount, which a wild run of
			// 0 never meets.
			if(WildPayLineCount != 0)
            {
				WildMinLuneSize = PayLineWildSymbols[0].GetMinSize();
			}

			// A line is skipped only when both runs are shorter than their own minimum sizes.
			if (PayLineCount < MinLuneSize && WildPayLineCount < WildMinLuneSize)
            {
				continue;
            }

			//current
			int LineSum = currentSymbol.GetCost(PayLineCount) * GetBet();
			//wild
			int WildLineSum = 0;
			// The symbol run pays cost times bet; the wild run pays cost times bet times the
			// number of active lines.
			if (WildPayLineCount != 0)
            {
				WildLineSum = PayLineWildSymbols[0].GetCost(WildPayLineCount) * GetBet() * m_ActivePayLinesCount;
			}

			// The larger sum is paid and animated, and a tie goes to the wild run. Only runs of
			// ExtraWonEffectIconCount or more get the extra effect.
			if (LineSum > WildLineSum)
			{
				float ShowTime = WonEffectTime;
				EWonType WType = EWonType.WT_BASE;
				AudioClip WonSound = IconsWonShort[(int)symbolType];

				if (PayLineCount >= ExtraWonEffectIconCount)
				{
					ShowTime = ExtraWonEffectTime;
					WType = EWonType.WT_EXTRA;
					WonSound = IconsWonLong[(int)symbolType];
				}

				// Greys the grid only before the first win line of this result is added.
				SetGreyscaleIconMode();

				foreach (CSymbolBookOfAztec _Symbol in PayLineSymbols)
				{
					_Symbol.ShowWonEffect(WType);
				}

				m_WonLines.Add(new CWonLineBookOfAztec(LineSum, m_PayLines[i], PayLineCellIndices, PayLineSymbols, ShowTime, WType, m_Audio, WonSound));
				m_WinSum += LineSum;
			}
			else
            {
				SetGreyscaleIconMode();

				foreach (CSymbolBookOfAztec _Symbol in PayLineSymbols)
				{
					_Symbol.ShowWonEffect(EWonType.WT_BASE);
				}

				m_WonLines.Add(new CWonLineBookOfAztec(WildLineSum, m_PayLines[i], PayLineWildCellIndices, PayLineWildSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, IconsWonShort[0]));
				m_WinSum += WildLineSum;
			}
		}

		//Scatter
		List<Vector2> ScatterCells = new List<Vector2>();
		// Scatter wins ignore lines: every ST_WILD cell counts, and the scatter indexes are simply
		// 0..n-1 in scan order.
		List<int> ScatterIndexes = new List<int>();
		List<CSymbolBookOfAztec> ScatterSymbols = new List<CSymbolBookOfAztec>();
		int ScatterCount = 0;

		for (int i = 0; i < ReelsCount; ++i)
		{
			for (int j = 0; j < SymbolsCount; ++j)
			{
				CSymbolBookOfAztec Symbol = m_Symbols[i, j];

				if(Symbol.GetSymbolType() == ESymbolTypeBookOfAztec.ST_WILD)
                {
					ScatterCells.Add(new Vector2(i, j));
					ScatterSymbols.Add(Symbol);
					ScatterIndexes.Add(ScatterCount++);
				}
			}
		}

		// A scatter win is appended after all line wins and blocks Take and Risk, because it leads
		// into the bonus game.
		if(ScatterSymbols.Count > 0 && ScatterSymbols[0].GetMinSize() <= ScatterCount)
        {
			SetGreyscaleIconMode();

			CPayLine Line = CreateScatterLine(ScatterCells);
			int Winscat = ScatterSymbols[0].GetCost(ScatterCount) * GetBet() * m_ActivePayLinesCount;
			m_WonLines.Add(new CWonLineBookOfAztec(Winscat, Line, ScatterIndexes, ScatterSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, IconsWonScatter));
			m_WinSum += Winscat;

			TakeButton.interactable = false;
			RiskButton.interactable = false;
		}

		WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);
		SavePlayerStates();

		// Outside tournaments, a balance that can no longer cover even one line at the lowest bet
		// ends here in GameOver.
		if (!m_IsTournamentActive && !CheckCredits())
		{
			return;
		}

		if (m_IsBonusGameActive)
        {
			m_BonusGame.SetWinText(m_WinSum);
		}

		// With no wins, an ended tournament stops here.
		if(m_WonLines.Count == 0 && !CheckTournamentsGame())
        {
			return;
        }

		if (!m_IsAutoSpin)
		{
			SpinButton.interactable = true;
			AutoButton.gameObject.SetActive(false);
		}

		// Wins start the cycle. A bonus spin without wins runs the bonus expansion and then either
		// continues or finishes. Auto play without wins banks nothing and respins after
		// AutoSpinTimeout.
		if (m_WonLines.Count > 0)
		{
			if (!m_IsAutoSpin)
			{
				TakeButton.gameObject.SetActive(true);
				RiskButton.gameObject.SetActive(true);
			}

			m_IsWonEffectShowFirstTime = true;
			ShowAllWonEffects();
		}
		else if (m_IsBonusGameActive)
		{
			float time = CheckBonusGameIcon();
			StartCoroutine(DelayAction(time, () => OnBonusEffectFinished()));
		}
		else if(m_IsAutoSpin)
        {
			TakeWin();
			StartCoroutine(DelayAction(AutoSpinTimeout, () => StartSpin()));
		}
	}

	/// <summary>
	/// Exits once m_WonLines is non-empty, so the grid is greyed at most once per result even
	/// though every win calls this.
	/// </summary>
	private void SetGreyscaleIconMode()
	{
		if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0) return;

		foreach (CSymbolBookOfAztec _Symbol in m_Symbols)
		{
			if (_Symbol == null) continue;
			_Symbol.SetGrayScaleMode();
		}
	}

	/// <summary>
	/// Restarts the win cycle from the first line and pauses the bonus background music while wins
	/// play.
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
	/// Stops any playing sound and resets every pay line and symbol to its normal look; null cells
	/// are skipped because m_Symbols can be partly empty before the first spin lands.
	/// </summary>
	private void HideAllWonEffects()
    {
        if (m_Audio.isPlaying)
        {
			m_Audio.Stop();
		}

		foreach(CPayLine pl in m_PayLines)
        {
			pl.HideOutLines();
			pl.SetLabelBaseColor();
		}

		foreach (CSymbolBookOfAztec _Symbol in m_Symbols)
		{
			if (_Symbol == null) continue;
			_Symbol.SetBaseColor();
			_Symbol.HideWonEffect();
		}
	}

	/// <summary>
	/// The first pass shows each line for its own time (2, 4 or 6 s); later passes use
	/// WonEffectShowSecondTime. A scatter line first clears every symbol effect so only the scatter
	/// shows.
	/// </summary>
	private void ShowWonEffect()
	{
		SetDarkColor();

		CWonLineBookOfAztec Line = m_WonLines[m_WonLinesIndex];
		m_EffectTimeout = m_IsWonEffectShowFirstTime ? Line.GetShowTime() : WonEffectShowSecondTime;

		if (Line.IsScatter())
        {
			foreach (CSymbolBookOfAztec _Symbol in m_Symbols)
			{
				_Symbol.HideWonEffect();
			}
		}

		Line.ShowWonEffect(m_IsWonEffectShowFirstTime);
	}

	/// <summary>
	/// Hides the current line and advances; while lines remain it shows the next one. After the
	/// last line it resets the labels and decides what follows.
	/// </summary>
	private void HideWonEffect()
	{
		m_WonEffectTime = 0.0f;

		bool IsScatter = m_WonLines[m_WonLinesIndex].IsScatter();
		m_WonLines[m_WonLinesIndex].HideWonEffect(false);
		m_WonLinesIndex++;

		if (m_WonLinesIndex < m_WonLines.Count)
        {
			ShowWonEffect();
			return;
		}


		m_IsWonEffectEnabled = false;
		bool IsFirstTimeWin = m_IsWonEffectShowFirstTime;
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

		// CheckPayLines appends the scatter line last, so the flag on the final line decides
		// whether the bonus starts.
		if (IsScatter)
		{
			SetDarkColor();

			// A fresh trigger sets the free spins to BonusSpinCount, and a retrigger adds them to
			// those left.
			if (!m_IsBonusGameActive)
            {
				m_BonusSpinCount = BonusSpinCount;
			}
			else
            {
				m_BonusSpinCount += BonusSpinCount;
			}
			
			// ShowPanel receives the bonus flag before it is set, which tells it whether this is a
			// fresh trigger or a retrigger.
			m_BonusGame.ShowPanel(m_IsBonusGameActive, false);

			if (m_IsTournamentActive && !m_IsBonusGameActive)
            {
				m_TournamentGame.SetUIVisible(false, true);
			}

			m_IsBonusGameActive = true;
			SavePlayerStates();
		}
		else if (m_IsBonusGameActive)
		{
			float time = CheckBonusGameIcon();
			StartCoroutine(DelayAction(time, () => OnBonusEffectFinished()));
		}
		else if (m_IsAutoSpin)
        {
			TakeWin();

			if (!CheckTournamentsGame())
			{
				return;
			}

			StartCoroutine(DelayAction(AutoSpinTimeout, () => StartSpin()));
		}
		else
		{
			// Manual play keeps looping the wins until the player takes or risks them; the waiting
			// prompt starts only after the first full pass.
			ShowAllWonEffects();

			if(IsFirstTimeWin)
            {
				PlayWaitingTakeWon();
			}
		}
	}

	/// <summary>
	/// Darkens the symbols only in grayscale mode, while the pay line labels are always darkened.
	/// </summary>
	private void SetDarkColor()
	{
		if (m_CheatEffectType == EEffectType.ET_Grayscale)
		{
			foreach (CSymbolBookOfAztec _Symbol in m_Symbols)
			{
				_Symbol.SetDarkColor();
			}
		}

		foreach (CPayLine pl in m_PayLines)
		{
			pl.SetLabelDarkColor();
		}
	}

	/// <summary>
	/// Ends the bonus with its spins at zero and returns control to Take/Risk, with auto play
	/// unavailable.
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
	/// Runs the callback after the given seconds in a coroutine; callers queue several of these to
	/// script timed sequences.
	/// </summary>
	private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}

	/// <summary>
	/// Expands the bonus symbol. Each reel that shows it turns fully into it, and every active line
	/// is then paid for it one by one. Nothing happens when fewer reels than the symbol's minimum
	/// size show it. The return value is the total sequence time, so callers can delay the next
	/// step by it.
	/// </summary>
	private float CheckBonusGameIcon()
    {
		HideAllWonEffects();

		List<Vector2> BonusIconCells = new List<Vector2>();
		List<int> BonusIndexes = new List<int>();
		List<CSymbolBookOfAztec> BonusIconSymbols = new List<CSymbolBookOfAztec>();

		for (int i = 0; i < ReelsCount; ++i)
        {
			for (int j = 0; j < SymbolsCount; ++j)
            {
				CSymbolBookOfAztec Symbol = m_Symbols[i, j];

				if (Symbol.GetSymbolType() != GetBonusIconType())
				{
					continue;
				}

				BonusIconSymbols.Add(Symbol);
				// Every matching symbol is collected for its animator and cost, but each reel is
				// recorded only once, so BonusIconCount counts reels rather than symbols.
				if (BonusIndexes.Contains(i))
				{
					continue;
				}
				BonusIconCells.Add(new Vector2(i, j));
				BonusIndexes.Add(i);
			}
		}

		int BonusIconCount = BonusIndexes.Count;
		// The count check runs first, so BonusIconSymbols[0] exists whenever it is read.
		if (BonusIconCount == 0 || BonusIconCount < BonusIconSymbols[0].GetMinSize())
		{
			return 0.0f;
		}

		foreach (CSymbolBookOfAztec _Symbol in m_Symbols)
		{
			_Symbol.HideWonEffect();
		}

		if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
			foreach (CSymbolBookOfAztec _Symbol in BonusIconSymbols)
			{
				_Symbol.SetDefaultMode();
			}
		}

		RuntimeAnimatorController BonusAnimatorController = BonusIconSymbols[0].GetAnimatorController();

		float time = 0.0f;

		// time is still 0 here, so every non-bonus symbol greys on the next frame.
		for (int i = 0; i < ReelsCount; ++i)
		{
			for (int j = 0; j < SymbolsCount; ++j)
			{
				CSymbolBookOfAztec Icon = m_Symbols[i, j];

				if (Icon.GetSymbolType() == GetBonusIconType())
				{
					continue;
				}

				StartCoroutine(DelayAction(time, () =>
				{
					Icon.SetGrayScaleMode();
				}));
			}
		}

		// Within each bonus reel, every other cell is converted from the bottom row upward, each
		// step BonusSetingIconTimeout later. Two reels of three rows with one bonus symbol each
		// convert four cells, ending at 1.0 s.
		foreach (Vector2 Cell in BonusIconCells)
		{
			for (int j = SymbolsCount - 1; j >= 0; --j)
			{
				CSymbolBookOfAztec Icon = m_Symbols[(int)Cell.x, j];

				if (Icon.GetSymbolType() != GetBonusIconType())
				{
					time += BonusSetingIconTimeout;
					StartCoroutine(DelayAction(time, () => { Icon.SetDefaultMode(); }));
					StartCoroutine(DelayAction(time, () => { Icon.SetBonusAnimatorController(BonusAnimatorController); }));
					StartCoroutine(DelayAction(time, () => { m_Audio.PlayOneShot(IconsSetBonus); }));
				}
			}
		}

		List<CWonLineBookOfAztec> BonusWonLines = new List<CWonLineBookOfAztec>();
		// Each line pays cost times bet, where the cost depends on the number of reels showing the
		// symbol.
		int BonusIconSum = BonusIconSymbols[0].GetCost(BonusIconCount) * GetBet();
		List<CSymbolBookOfAztec> BonusSymbols = new List<CSymbolBookOfAztec>();

		// For each active line it collects that line's symbols on the bonus reels; these are the
		// cells flashed once the expansion ends.
		for (int i = 0; i < m_ActivePayLinesCount; ++i)
		{
			Vector2[] LineConfig = PayLinesConfig.GetLineCells(i);

			List<CSymbolBookOfAztec> BonusLineSymbols = new List<CSymbolBookOfAztec>();

			for (int j = 0; j < BonusIconCells.Count; ++j)
			{
				for (int l = 0; l < LineConfig.Length; ++l)
				{
					Vector2 LineConfigCell = BonusIconCells[j];
					if (LineConfigCell.x == LineConfig[l].x)
					{
						CSymbolBookOfAztec symbol = m_Symbols[(int)LineConfig[l].x, (int)LineConfig[l].y];
						BonusLineSymbols.Add(symbol);
						BonusSymbols.Add(symbol);
					}
				}
			}
			BonusWonLines.Add(new CWonLineBookOfAztec(BonusIconSum, m_PayLines[i], BonusIndexes, BonusLineSymbols, 0.0f, EWonType.WT_BONUS, m_Audio, IconsWonBonus));
		}

		for (int i = 0; i < BonusSymbols.Count; ++i)
		{
            CSymbolBookOfAztec SpecialIcon = BonusSymbols[i];
			StartCoroutine(DelayAction(time + BonusPlayEffectTimeout, () =>
			{
				SpecialIcon.ShowWonEffect(EWonType.WT_BONUS);
			}));
		}

		// Each line is shown BonusPlayEffectTimeout after the previous one and adds BonusIconSum
		// to the win when it appears.
		for (int i = 0; i < BonusWonLines.Count; ++i)
		{
			CWonLineBookOfAztec Line = BonusWonLines[i];

			time += BonusPlayEffectTimeout;
			StartCoroutine(DelayAction(time, () =>
			{
				SetDarkColor();

			}));
            StartCoroutine(DelayAction(time, () =>
            {
				Line.ShowWonEffect(false); m_WinSum += BonusIconSum;
				WinText.text = m_WinSum.ToString();
				SetTournamentsWin(m_WinSum);
				m_BonusGame.SetWinText(m_WinSum);
            }));
            StartCoroutine(DelayAction(time + BonusPlayEffectTimeout, () =>
            {
				Line.HideWonEffect(false);
            }));
		}

		// Total time is the expansion time plus one step per line plus one; for example 1.0 + 10 *
		// 0.3 + 0.3 = 4.3 s for ten lines.
		time += BonusPlayEffectTimeout;
		StartCoroutine(DelayAction(time, () => { HideAllWonEffects(); }));

		SavePlayerStates();

		return time;
	}

	/// <summary>
	/// Runs when a bonus spin's outcome has been shown: with no spins left the bonus ends,
	/// otherwise the next free spin starts.
	/// </summary>
	private void OnBonusEffectFinished()
    {
		if (m_BonusSpinCount <= 0)
		{
			FinishBonusGame();
		}
		else
		{
			StartSpin();
		}
	}
    #endregion

    #region RiskGame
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
	/// Opens the info menu after stopping any win cycle and updates its pay table for the current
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
	/// Only sets the flag and swaps buttons; the next spin is started later by CheckPayLines or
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
	/// If wins are still cycling, Take, Risk and Spin come back so the player can collect by hand.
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
	/// Closes an open risk game first, then banks the win and may show a post-bonus video ad.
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
	/// Grants one free spin and opens the bonus panel through the same steps that a scatter trigger
	/// uses.
	/// </summary>
	public void OnCheatBonusButtonClick()
	{
		m_BonusSpinCount = 1;
		m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
		if (m_IsTournamentActive && !m_IsBonusGameActive)
        {
			m_TournamentGame.SetUIVisible(false, true);
		}
		m_IsBonusGameActive = true;
	}

	public void OnCheatSwitchEffectButtonClick()
	{
		DebugPanel.SetActive(!DebugPanel.activeSelf);
	}

	/// <summary>
	/// Stops the win cycle and the waiting prompt before the risk panel opens, because both would
	/// otherwise keep animating over it.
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
	/// Adds the pending win to credits and reports it to the tournament, then rechecks
	/// affordability and tournament end.
	/// </summary>
	private void TakeWin()
    {
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		m_Credits += m_WinSum;
		if (m_WinSum > 0 && m_Credits > 0)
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

	public void OnRiskGameCardSelected()
	{
		TakeButton.interactable = false;
		RiskButton.interactable = false;
	}

	/// <summary>
	/// A loss zeroes the win and offers only closing; a dead heat keeps it unchanged; a win doubles
	/// it (40 becomes 80).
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
		}
		else
		{
			TakeButton.interactable = true;
			PlayWaitingTakeWon();

			if (_Result == ERiskResult.RR_DeadHeat)
			{
				return;
			}

			m_WinSum *= 2;
			WinText.text = m_WinSum.ToString();
			SetTournamentsWin(m_WinSum);
			SavePlayerStates();
			m_Audio.PlayOneShot(RiskWon);
		}
	}

	public void OnRiskGameHided()
	{
		CheckCredits();
		CheckTournamentsGame();
	}

	/// <summary>
	/// Waits ExitTimeout so the close sound can play, and shuts down ads before the scene change.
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
	/// Lowers the bet, then the line count, to the highest values that the credits plus the pending
	/// win cover. With 50 available, bets [1, 2, 5, 10] at index 3 and 20 lines: 200, 100 and then
	/// 40 are tried, so index 1 is chosen and 20 lines still fit. If no line count fits even at the
	/// lowest bet, the game ends.
	/// </summary>
	private bool CheckCredits()
    {
		if (m_IsTournamentActive)
		{
			return true;
		}

		bool IsCorrectParam = false;
		int MoneyCount = m_Credits + m_WinSum;

		for (int i = m_BetLineIndex; i >= 0; i--)
		{
			if (GetBetByIndex(i) * m_ActivePayLinesCount <= MoneyCount || i == 0)
			{
				m_BetLineIndex = i;
				break;
			}
		}


		for (int i = m_ActivePayLinesCount; i >= 1; i--)
		{
			if (GetBet() * i <= MoneyCount)
			{
				m_ActivePayLinesCount = i;
				IsCorrectParam = true;
				break;
			}
		}

		UpdateBetLineControls();

		if (!IsCorrectParam)
        {
			GameOver();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Disables every control and shows the game-over menu, or the tournament-over menu with its
	/// score.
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
			m_MenuInfo.ShowGameOverMenu();
		else
		{
			m_TournamentGame.GameOver();
			m_MenuInfo.ShowTournamentOverMenu(m_TournamentGame.GetScore());
		}
	}
	#endregion

    #region Tournaments

	/// <summary>
	/// Accepts a click only when ButtonDisabledTime has passed since the last accepted one, and
	/// restarts the wait on acceptance.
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
			return;
		m_TournamentGame.SetWin(_Win);
	}

	private void AddTournamentsScore(int _Score)
	{
		if (!m_IsTournamentActive)
			return;
		m_TournamentGame.AddScore(_Score);
	}

	/// <summary>
	/// Ends a tournament only outside a bonus game, so a running bonus always finishes first.
	/// </summary>
	private bool CheckTournamentsGame()
	{
		if (m_IsTournamentActive && !m_IsBonusGameActive && !m_TournamentGame.CanContinueGame())
		{
			m_IsAutoSpin = false;
			GameOver();
			return false;
		}

		return true;
	}

    /// <summary>
    /// When time runs out during a win cycle, a spin or a bonus, the end is deferred to the later
    /// CheckTournamentsGame calls.
    /// </summary>
    public override void OnTournamentTimeFinushed()
    {
        if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
		{
			return;
		}
		CheckTournamentsGame();

	}

	#endregion

	#region EnvProtect

	/// <summary>
	/// Outside tournaments, the bonus state goes to obscured prefs and the bet, lines, win and
	/// credits go through UserManager; in tournaments everything is handed to m_TournamentGame.
	/// </summary>
	public override void SavePlayerStates()
	{
		if (!m_IsTournamentActive)
		{
			ObscuredPrefs.SetBool("IsBonusGameActive", m_IsBonusGameActive);
			ObscuredPrefs.SetInt("BonusIconType", m_BonusIconType);
			ObscuredPrefs.SetInt("BonusSpinCount", m_BonusSpinCount);
			ObscuredPrefs.Save();

			UserManager.Instance.SetLinesCount(m_ActivePayLinesCount);
			UserManager.Instance.SetBetIndex(m_BetLineIndex);
			UserManager.Instance.SetWinSum(m_WinSum);

			UserManager.Instance.SaveUserStates(m_Credits);
		}
		else
			m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
	}

	/// <summary>
	/// Each missing key falls back to its default. Tournaments start from DefaultCredits at bet
	/// index 0 and take the bet and bonus state from the current tournament record.
	/// </summary>
	private void LoadPlayerStates()
    {
		m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

		if (!m_IsTournamentActive)
		{
			m_Credits = ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : (int)DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex") ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
			m_WinSum = ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0;
			m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
			m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : -1;
			m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount") ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
		}
        else
        {
            CCurrentTournamentData CurrentTournament = UserManager.Instance.GetCurrentTournament();
            
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;
			m_TournamentBet = CurrentTournament.m_Bet;
			m_WinSum = CurrentTournament.m_WinSum;
			m_IsBonusGameActive = CurrentTournament.m_IsBonusGameActive;
			m_BonusIconType = CurrentTournament.m_BonusIconType;
			m_BonusSpinCount = CurrentTournament.m_BonusSpinCount;

			m_TournamentGame.LoadPlayerStates(CurrentTournament.m_ID, CurrentTournament.m_Score, CurrentTournament.m_SpinCount, CurrentTournament.m_TimeLeft);
		}
	}
    #endregion

    //Ads

	private void TryShowVideoAds()
	{
		// Shows at most one video per finished bonus, because the flag is cleared before the ad.
		if (!m_WasBonusGamePlaing)
		{
			return;
		}
		else
		{
			m_WasBonusGamePlaing = false;
		}

		if (m_AdsSystem != null)
		{
			m_AdsSystem.ShowVideo();
		}
	}

    #region VisualEffects

    /// <summary>
    /// Does nothing once the waiting prompt is off, so steps still queued from the last loop can't
    /// change the sprites after it stops.
    /// </summary>
    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        if (!m_IsWaitingEnabled) return;

        TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }

    /// <summary>
    /// Stops the pending restart of any earlier loop, so only one waiting loop reschedules itself.
    /// </summary>
    private void PlayWaitingTakeWon()
    {
        TakeButton.interactable = true;
        RiskButton.interactable = true;

        m_IsWaitingEnabled = true;
        if (m_WaitingCoroutine != null) StopCoroutine(m_WaitingCoroutine);
        PlayWaitingEffect();
    }

    /// <summary>
    /// Alternates the Take and Risk sprites at 0, 0.5, 1.0 and 1.5 s with the defaults, plays the
    /// waiting sound, and reschedules itself every PlayWaitingEffectTime while enabled.
    /// </summary>
    private void PlayWaitingEffect()
    {
        if (!m_IsWaitingEnabled) return;

        float time = 0.0f;
        int StepCount = 4;

        for (int i = 0; i < StepCount; ++i)
        {
            time = PlayWaitingEffectTime / StepCount * i;
            bool IsTakeEnabled = i % 2 == 0;
            StartCoroutine(DelayAction(time, () =>
            {
                SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
            }));

        }
        m_Audio.PlayOneShot(WaitingTakeWon);
        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () => { PlayWaitingEffect(); }));
    }

    /// <summary>
    /// The sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite ignores
    /// calls once the flag is off.
    /// </summary>
    private void StopWaitingEfect()
    {
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }
    #endregion
}
