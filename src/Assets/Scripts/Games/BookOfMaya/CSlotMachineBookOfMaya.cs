/*
 * Runs one slot-machine scene. It charges the bet, spins either the base or the bonus reel set,
 * and gathers each landed symbol into a grid. It then scores pay lines and ST_WILD scatters, and
 * Update plays the won-line animations one after another. It hands off to the bonus, risk,
 * tournament and info objects, each initialized with this machine. Reels call back
 * OnSymbolFinished and OnSymbolStopped; after the last stop, CheckPayLines decides whether to show
 * wins, start or continue free spins, or auto-spin again. Credits, bet index, line count, pending
 * win and bonus state are saved after most changes, and Start must load them before Init builds
 * reels and lines.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;


[RequireComponent(typeof(AudioSource))]
public class CSlotMachineBookOfMaya : CSlotMachineBase
{
	/// <summary>
	/// Chooses the reading direction: LeftToRight walks reels and line cells from index 0, any
	/// other value from the last index, both when starting spins and when scoring lines.
	/// </summary>
	public ECheckPayLinesType CheckType;
	public int DefaultBetIndex;
	public CReelBookOfMaya[] BaseReel;
	public CReelBookOfMaya[] BonusReel;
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
	public int DefaultCredits = 1000;
	public int[] BetLineConfig;
	public float SpinSpeed = 0.5f;
	public float SpinTime = 2f;
	public float ScatterSpinSpeed = 0.7f;
	public float ScatterSpinTime = 1.5f;
	/// <summary>
	/// Bounds for each reel's random offset per spin; Start overwrites both from UserManager, and
	/// integer Random.Range excludes the maximum, so -5 and 5 give offsets -5 through 4.
	/// </summary>
	public int RandMin = -5;
	public int RandMax = 5;
	/// <summary>
	/// Percent chance in a bonus spin that a reel keeps its random offset; otherwise the reel
	/// adjusts it with GetSpinOffsetWithoutScatter.
	/// </summary>
	public int ChanceGetScatterInBonusGame = 2;

	public float ReelDelayTime = 0.4f;
    public float ShowStopSpinButtonTimeOut = 1.6f;
	[HideInInspector]
	public bool IsExtraBetActive = true;
	public int BonusSpinCount = 10;
	public float BonusSetingIconTimeout = 0.25f;
	public float BonusPlayEffectTimeout = 0.3f;
	public float AutoSpinTimeout = 0.5f;
	public float ExitTimeout = 1f;
	public CBonusGameBookOfMaya m_BonusGame;
	public CRiskGameBookOfMaya m_RiskGame;
	/// <summary>
	/// Minimum run length on a pay line that switches to the extra effect and the IconsWonLong
	/// sound.
	/// </summary>
	private int ExtraWonEffectIconCount = 5;
	private float ButtonDisabledTime = 0.3f;
	private float WonEffectShowSecondTime = 1f;
	private float WonEffectTime = 2f;
	private float ExtraWonEffectTime = 4f;
	private float ScatterEffectTime = 6f;
	/// <summary>
	/// True during the first pass over the won lines, when each line shows for its own time; later
	/// passes use WonEffectShowSecondTime.
	/// </summary>
	private bool m_IsWonEffectShowFirstTime = true;
	/// <summary>
	/// Money-like state uses ObscuredInt, which keeps the value encoded in memory but is used like
	/// an int.
	/// </summary>
	private ObscuredInt m_Credits = 0;
	private ObscuredInt m_BetLineIndex = 0;
	private ObscuredInt m_ActivePayLinesCount = 0;
	private ObscuredInt m_WinSum = 0;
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
	public List<AudioClip> IconsWonLong;
	public AudioClip IconsWonScatter;
	public AudioClip IconsWonBonus;
	public AudioClip IconsSetBonus;
	public AudioClip RiskWon;
	public AudioClip RiskLost;
	public AudioClip WaitingTakeWon;
	public AudioClip ExtraBetActivation;
	public AudioClip ExtraBetDeactivation;
	public GameObject BonusBackgroundGroup;
	public CAdsSystem m_AdsSystem;
	public Image BottonPanel;
	public Sprite BottonPanelDefault;
	public Sprite BottonPanelExtraBet;
	public GameObject DebugPanel;
	private ObscuredBool m_IsBonusGameActive = false;
	/// <summary>
	/// Symbol type chosen for the current bonus game, stored as int; ST_INVALID means none and is
	/// restored when the bonus ends.
	/// </summary>
	private ObscuredInt m_BonusIconType = (int)ESymbolTypeBookOfMaya.ST_INVALID;
	/// <summary>
	/// Free spins left; StartSpin decrements it before spinning, so a value of 1 means the current
	/// spin is the last.
	/// </summary>
	private ObscuredInt m_BonusSpinCount = 0;
	private float PlayWaitingEffectTime = 2f;
	/// <summary>
	/// Points at either m_Reels_Base or m_Reels_Bonus, set by SetCurrentReel; all spin and stop
	/// logic goes through it.
	/// </summary>
	private CReelBookOfMaya[] m_Reels;
	private CReelBookOfMaya[] m_Reels_Base;
	private CReelBookOfMaya[] m_Reels_Bonus;
	private CPayLine[] m_PayLines;
	private CSymbolBookOfMaya[,] m_Symbols;
	/// <summary>
	/// Number of symbols still moving across all reels, summed from each reel's StartSpin return;
	/// zero or less means the reels are at rest.
	/// </summary>
	private int m_SpinedSymbolsCount;
	/// <summary>
	/// Per reel, how many symbols have reported OnSymbolFinished in this spin; a reel is complete
	/// when it reaches SymbolsCount.
	/// </summary>
	private int[] m_SpinedReels;
	/// <summary>
	/// Per symbol row, how many pay-line labels are already placed on each side, so new labels
	/// stack without overlap.
	/// </summary>
	private int[] m_LeftLabelPositionYOffsets;
	private int[] m_RightLabelPositionYOffsets;
	/// <summary>
	/// Wins of the last scoring pass in display order: pay lines first, then the whole-grid scatter
	/// line if any.
	/// </summary>
	private List<CWonLineBookOfMaya> m_WonLines;
	/// <summary>
	/// Index of the won line now animating; HideWonEffect advances it when Update's timer runs out.
	/// </summary>
	private int m_WonLinesIndex;
	private bool m_IsWonEffectEnabled;
	/// <summary>
	/// Seconds since the last accepted button click; it stops growing once it passes
	/// ButtonDisabledTime.
	/// </summary>
	private float m_ButtonDisabledTimeout;
	private float m_WonEffectTime;
	private float m_EffectTimeout;
	private bool m_CanShowStopSpinButton;
	private float m_ShowStopSpinButtonTime;
	private bool m_IsAutoSpin;
	private bool m_WasBonusGamePlaing = false;
    private bool m_IsRiskGameActive;
    private int m_ScatterCount;
    /// <summary>
    /// Allows the scatter-suspense extension of the remaining reels at most once per spin; StopSpin
    /// clears it so a manual stop is not extended.
    /// </summary>
    private bool m_CanContinueSpin;
    private bool m_IsWaitingEnabled;
    private Coroutine m_WaitingCoroutine;
    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;
    private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;
    [HideInInspector] public AudioSource m_ButtonsAudio;
    public CTournamentGame m_TournamentGame;
    public ObscuredBool m_IsTournamentActive = false;
    private int m_TournamentBet = 10;
    /// <summary>
    /// Per reel, whether it held the bonus icon before the extra-bet respin; SpinExtraBetMode spins
    /// only the reels marked false.
    /// </summary>
    private List<bool> IndexReelWithBonusIcon;
    /// <summary>
    /// Symbols already turned into the bonus icon during this check; kept across the extra-bet
    /// respin so they are not greyed or converted twice.
    /// </summary>
    private List<CSymbolBookOfMaya> BonusSymbolOnReels;

	/// <summary>
	/// World size of one reel cell; CoordToPos and the label offsets use it.
	/// </summary>
	public static Vector2 CellSize = new Vector2(1.415f, 1.29f);
	/// <summary>
	/// Label slots per cell height, so each label step is CellSize.y / 5, about 0.258.
	/// </summary>
	public static int LabelOnSymbol = 5;

	/// <summary>
	/// The crypto key is set before LoadPlayerStates so the obscured reads decode with it. State is
	/// loaded before Init because Init builds the reels and restores the bonus from it.
	/// </summary>
	void Start()
	{
        if(m_AdsSystem != null)
        {
            m_AdsSystem.ShowBanners();
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 10;
		GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;
		m_Audio = GetComponent<AudioSource>();
		m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
		m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();
		// Spin tuning comes from UserManager and replaces the inspector values.
		RandMin = UserManager.Instance.SlotSpinRandMin;
		RandMax = UserManager.Instance.SlotSpinRandMax;
		ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;
		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
		LoadPlayerStates();
		IndexReelWithBonusIcon = new List<bool>();
		BonusSymbolOnReels = new List<CSymbolBookOfMaya>();
        Init();
	}

    /// <summary>
    /// Builds pay lines before reels and symbols and wires the child panels to this machine. It
    /// then resumes a saved bonus or tournament and refreshes all counters; the frame rate returns
    /// to 40 only at the end.
    /// </summary>
    void Init()
    {
        InitPayLines();
        InitReels();
        InitSymbols();
        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);
        m_MenuInfo.Init(this);
        SetBaseGameControlsVisible(!m_IsTournamentActive);
        // A saved bonus with spins left resumes at once with a spin; a saved bonus with none left
        // is dropped and the base reels are shown.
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

        //НЕ отказывать в начислениях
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
        m_WonLines = new List<CWonLineBookOfMaya>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

	/// <summary>
	/// Drives three timers with frame time: the click debounce, the delayed stop-spin button, and
	/// the per-line won-effect timeout that makes HideWonEffect step to the next line.
	/// </summary>
	void Update()
	{
		if (m_ButtonDisabledTimeout < ButtonDisabledTime)
		{
			m_ButtonDisabledTimeout += Time.deltaTime;
		}
		if (m_CanShowStopSpinButton)
		{
			m_ShowStopSpinButtonTime += Time.deltaTime;
			// The stop button appears only after ShowStopSpinButtonTimeOut seconds of a manual
			// spin, 1.6 by default.
			if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
			{
				StopSpinButton.gameObject.SetActive(true);
				m_ShowStopSpinButtonTime = 0f;
				m_CanShowStopSpinButton = false;
			}
		}

		if (m_IsWonEffectEnabled == false)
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
	/// Clears the last spin's effects, takes payment according to the game mode, and starts every
	/// reel of the active set with staggered delays. m_SpinedSymbolsCount collects how many symbol
	/// stops to wait for; OnSymbolStopped counts it down to trigger scoring.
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
			// Free spins cost nothing; the count drops before the spin and the bonus panel shows
			// what remains.
			--m_BonusSpinCount;
			m_BonusGame.SetSpinCountText(m_BonusSpinCount);
		}
		else if (m_IsTournamentActive)
		{
			m_TournamentGame.Spin();
		}
		else
		{
			// Base-game cost is bet times active lines, doubled with extra bet; for example, bet 5
			// on 10 lines with extra bet takes 100 credits.
			m_Credits -= GetBet() * m_ActivePayLinesCount * (IsExtraBetActive ? 2 : 1);
			CreditsText.text = m_Credits.ToString();
			m_WasBonusGamePlaing = false;
		}
		SpinButton.interactable = false;
		if (m_IsAutoSpin == false && m_IsBonusGameActive == false)
		{
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0f;
			AutoButton.gameObject.SetActive(true);
		}
		m_SpinedSymbolsCount = 0;
		int _ReelsCount = m_Reels.Length;
		for (int i = 0; i < _ReelsCount; ++i)
		{
			// Right-to-left reading starts from the last reel, but the delay still uses i, so the
			// first reel read gets the shortest delay.
			int Index = CheckType == ECheckPayLinesType.LeftToRight ? i : _ReelsCount - 1 - i;
			int SpinOffset = UnityEngine.Random.Range(RandMin, RandMax);
			if (m_IsBonusGameActive)
			{
				// Random.Range(0, 100) yields 0..99, so with a chance of 2 the offset is adjusted
				// on 98 of 100 rolls.
				if (UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
				{
					SpinOffset = m_Reels[Index].GetSpinOffsetWithoutScatter(SpinOffset);
				}
			}
			m_SpinedSymbolsCount += m_Reels[Index].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, SpinOffset);
			m_SpinedReels[i] = 0;
		}
		UpdateBetLineControls();
		SavePlayerStates();
		if (m_IsBonusGameActive == false)
		{
			m_Audio.PlayOneShot(ReelSpin);
		}
	}

	/// <summary>
	/// Respins only the reels marked false in IndexReelWithBonusIcon, with the same offset and
	/// bonus rules as StartSpin, and without charging or touching the UI. Skipped reels keep their
	/// symbols, so m_SpinedSymbolsCount counts only the respun reels.
	/// </summary>
	public void SpinExtraBetMode()
	{
		m_SpinedSymbolsCount = 0;
		int _ReelsCount = m_Reels.Length;
		for (int i = 0; i < _ReelsCount; ++i)
		{
			if (IndexReelWithBonusIcon[i] == false)
			{
				int Index = CheckType == ECheckPayLinesType.LeftToRight ? i : _ReelsCount - 1 - i;
				int SpinOffset = UnityEngine.Random.Range(RandMin, RandMax);
				if (m_IsBonusGameActive)
				{
					if (UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
					{
						SpinOffset = m_Reels[Index].GetSpinOffsetWithoutScatter(SpinOffset);
					}
				}
				
				m_SpinedSymbolsCount += m_Reels[Index].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, SpinOffset);
				m_SpinedReels[i] = 0;
			}
		}
	}

	/// <summary>
	/// A manual stop silences the spin sound, hides the stop button and forbids the scatter
	/// extension before asking each reel to stop.
	/// </summary>
	public void StopSpin()
	{
		m_Audio.Stop();
		StopSpinButton.gameObject.SetActive(false);
		m_CanShowStopSpinButton = false;
		m_CanContinueSpin = false;
		foreach (CReelBookOfMaya Reel in m_Reels)
		{
			Reel.StopSpin();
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

	/// <summary>
	/// Per-line bet: BetLineConfig at the current index in the base game, or the fixed
	/// m_TournamentBet in a tournament, where the index is ignored.
	/// </summary>
	public int GetBet()
	{
		return GetBetByIndex(m_BetLineIndex);
	}

	public int GetBetByIndex(int BetIndex)
	{
		if (m_IsTournamentActive == false)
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

	public void SetBonusIconType(ESymbolTypeBookOfMaya _BonusType)
	{
		m_BonusIconType = (int)_BonusType;
	}

	public ESymbolTypeBookOfMaya GetBonusIconType()
	{
		return (ESymbolTypeBookOfMaya)(int)m_BonusIconType;
	}

	public int GetBonusSpinCount()
	{
		return m_BonusSpinCount;
	}

	/// <summary>
	/// Initializes both reel sets with their index, parents them to this machine and moves each by
	/// a random offset, then shows the set that matches the loaded bonus state. BaseReel and
	/// BonusReel need at least ReelsCount entries.
	/// </summary>
	private void InitReels()
	{
		m_Reels_Base = new CReelBookOfMaya[ReelsCount];
		m_Reels_Bonus = new CReelBookOfMaya[ReelsCount];
		m_SpinedReels = new int[ReelsCount];
		for (int i = 0; i < ReelsCount; ++i)
		{
			var Reel = BaseReel[i];
			Reel.Init(this, i);
			Reel.GetComponent<Transform>().SetParent(transform);
			Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
			m_Reels_Base[i] = Reel;
		}
		for (int i = 0; i < ReelsCount; ++i)
		{
			var Reel = BonusReel[i];
			Reel.Init(this, i);
			Reel.GetComponent<Transform>().SetParent(transform);
			Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
			m_Reels_Bonus[i] = Reel;
		}
		SetCurrentReel(m_IsBonusGameActive);
	}

	/// <summary>
	/// Switches m_Reels between the two sets and shows only the chosen set's symbols.
	/// </summary>
	public void SetCurrentReel(bool IsBonusGameActive)
	{
		if (IsBonusGameActive == false)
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

	private void SetVisibleStatusReel(CReelBookOfMaya[] ReelList, bool IsVisible)
	{
		foreach (CReelBookOfMaya Reel in ReelList)
		{
			foreach (CSymbolBookOfMaya Symbol in Reel.m_Symbols)
			{
				Symbol.gameObject.SetActive(IsVisible);
			}
		}
	}

	/// <summary>
	/// Resets the label-stacking counters and instantiates one CPayLine per configured line from
	/// the template, passing its index, color and cells.
	/// </summary>
	private void InitPayLines()
	{
		m_LeftLabelPositionYOffsets = new int[SymbolsCount];
		m_RightLabelPositionYOffsets = new int[SymbolsCount];
		for (int i = 0; i < SymbolsCount; ++i)
		{
			m_LeftLabelPositionYOffsets[i] = 0;
			m_RightLabelPositionYOffsets[i] = 0;
		}

		int _PayLinesCount = PayLinesConfig.GetLinesCount();
		m_PayLines = new CPayLine[_PayLinesCount];
		for (int i = 0; i < _PayLinesCount; ++i)
		{
			var PayLine = Instantiate(PayLineBase);
			PayLine.Init(this, i, _PayLinesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), 
				false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
			PayLine.GetComponent<Transform>().SetParent(transform);
			m_PayLines[i] = PayLine;
		}
	}

	/// <summary>
	/// Builds a new pay-line object through the given cells with the scatter color and the scatter
	/// flag set; each whole-grid scatter win gets its own.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
	{
		var PayLine = Instantiate(PayLineBase);
		PayLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), 
			true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
		PayLine.GetComponent<Transform>().SetParent(transform);
		return PayLine;
	}

	/// <summary>
	/// Grid of landed symbols by reel and row; OnSymbolFinished fills it, so cells stay null until
	/// their symbol first lands.
	/// </summary>
	private void InitSymbols()
	{
		m_Symbols = new CSymbolBookOfMaya[ReelsCount, SymbolsCount];

	}

	/// <summary>
	/// Reels call this as each symbol lands. It records the symbol in the grid and counts ST_WILD
	/// symbols as scatters. When a reel's last symbol lands, it picks the stop sound and may
	/// stretch the remaining reels. Indexes outside 0..SymbolsCount-1 are ignored.
	/// </summary>
	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolBookOfMaya _Symbol)
	{
		if (_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount)
		{
			m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;

			m_SpinedReels[_ReelIndex] += 1;

            if (_Symbol.GetSymbolType() == ESymbolTypeBookOfMaya.ST_WILD)
            {
                ++m_ScatterCount;
            }
			
			int _ReelsCount = m_Reels.Length;
			if (m_SpinedReels[_ReelIndex] == SymbolsCount)
			{
                bool HasScatterIcon = false;
                for (int b = 0; b < SymbolsCount; ++b)
                {
                    if (m_Symbols[_ReelIndex, b].GetSymbolType() == ESymbolTypeBookOfMaya.ST_WILD)
                    {
                        HasScatterIcon = true;
                        break;
                    }
                }
                // The scatter sound plays only if this reel has one and three are still reachable:
                // with 5 reels, reel index 1 and one scatter so far, 1 + 5 - 1 - 1 = 4 ≥ 3, so
                // Scatters[0] plays.
                bool PlayScatterSound = HasScatterIcon && m_ScatterCount + _ReelsCount - _ReelIndex - 1 >= 3;
                AudioClip sound = PlayScatterSound ? Scatters[m_ScatterCount - 1] : ReelStop;
				m_Audio.PlayOneShot(sound);
				// After two scatters, once per spin and not on the last reel, every later reel
				// keeps spinning at ScatterSpinSpeed. With the defaults the following reels get
				// 1.5, 2.25 and 3.0 seconds, and the suspense sound starts when the stop sound
				// ends.
				if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < _ReelsCount - 1)
				{
					StartCoroutine(DelayAction(sound.length, () => {
						m_Audio.Stop();
						m_Audio.PlayOneShot(ReelSpinBonus);
					}));
					float _SpinTime = ScatterSpinTime;
					for (int r = _ReelIndex; r < _ReelsCount - 1; ++r)
					{
						m_Reels[r + 1].СontinueSpin(_SpinTime, ScatterSpinSpeed);
						_SpinTime += ScatterSpinTime / 2f;
					}
					m_CanContinueSpin = false;
				}
			}
		}
	}

	/// <summary>
	/// Counts down the symbols still moving; only the last one proceeds, and scoring waits for the
	/// length of the ReelStop clip.
	/// </summary>
	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolBookOfMaya _Symbol)
	{
		m_SpinedSymbolsCount -= 1;
		if (m_SpinedSymbolsCount > 0)
		{
			return;
		}
		m_Audio.Stop();
		StartCoroutine(DelayAction(ReelStop.length, () => {
			CheckPayLines();
			StopSpinButton.gameObject.SetActive(false);
			m_CanShowStopSpinButton = false;
		}));
	}

	/// <summary>
	/// Locks Take and Risk while a card round is being resolved.
	/// </summary>
	public void OnRiskGameCardSelected()
	{
		TakeButton.interactable = false;
		RiskButton.interactable = false;
	}

	/// <summary>
	/// Applies a risk round: a loss clears the pending win and leaves only the close button; a dead
	/// heat keeps the win; a win doubles it, so 40 becomes 80. When not lost, Take stays available
	/// and the blinking restarts.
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
			else
			{
				m_WinSum *= 2;
				WinText.text = m_WinSum.ToString();
				SetTournamentsWin(m_WinSum);
				SavePlayerStates();
				m_Audio.PlayOneShot(RiskWon);
			}
		}
	}

	public void OnRiskGameHided()
	{
		CheckCredits();
		CheckTournamentsGame();
	}

	/// <summary>
	/// The first argument tells whether a bonus was running when the panel opened, the second
	/// whether the panel announced its end. At the end, the post-bonus ad is armed, the bonus icon
	/// is cleared and the player chooses Take or Risk. On a retrigger during a bonus the bonus
	/// icons pay first and then a spin follows. On first entry the spin starts at once.
	/// </summary>
	public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
	{
		bool _WasBonusGameActive = _IsBonusGameActive;
		m_IsBonusGameActive = !_IsBonusGameFinished;
		SavePlayerStates();
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		m_IsAutoSpin = false;
		if (_IsBonusGameFinished)
		{
			m_WasBonusGamePlaing = true;
			SetBonusIconType(ESymbolTypeBookOfMaya.ST_INVALID);
			PlayWaitingTakeWon();
		}
		else
		{
			if (_WasBonusGameActive)
			{
				float waitTime = CheckBonusGameIcon();
				// -1 means an extra-bet respin was scheduled and will score itself, so no spin
				// starts here.
				if (waitTime != -1)
				{
					StartCoroutine(DelayAction(waitTime, () =>
					{
						StartSpin();
					}));
				}
				return;
			}
			StartSpin();
		}
	}

	/// <summary>
	/// Plays the close sound, then after ExitTimeout shuts down ads and loads the lobby; the delay
	/// lets the sound play.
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
	/// Same delayed exit, but records this scene as the previous one before opening the
	/// free-credits scene.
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
	/// At the maximum line count the plus button turns extra bet on instead of adding a line;
	/// otherwise it adds one line, bounded by SetActivePayLinesCount.
	/// </summary>
	public void IncActivePayLines()
	{
		if (m_ActivePayLinesCount == UserManager.Instance.MaxLines && IsExtraBetActive == false)
		{
			m_Audio.PlayOneShot(ExtraBetActivation);
			IsExtraBetActive = true;
			SetStatusExtraBetActive();
			UpdateBetLineControls();
			return;
		}
		SetActivePayLinesCount(m_ActivePayLinesCount + 1);
	}

	/// <summary>
	/// Mirror of IncActivePayLines: while extra bet is on, the first minus press only turns it off,
	/// and later presses remove lines.
	/// </summary>
	public void DecActivePayLines()
	{
		if (IsExtraBetActive == true)
		{
			m_Audio.PlayOneShot(ExtraBetDeactivation);
			IsExtraBetActive = false;
			SetStatusExtraBetActive();
			UpdateBetLineControls();
			return;
		}
		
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
	/// Grants 15 free spins and opens the bonus panel with the previous bonus flag, hiding the
	/// tournament UI when entering from the base game.
	/// </summary>
	public void OnCheatBonusButtonClick()
	{
		m_BonusSpinCount = 15;
		m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
		if(m_IsTournamentActive && !m_IsBonusGameActive)
        {
			m_TournamentGame.SetUIVisible(false, true);
        }
		m_IsBonusGameActive = true;
	}

	public void OnCheatSwitchEffectButtonClick()
	{
		DebugPanel.SetActive(!DebugPanel.activeSelf);
	}

	public void OnInfoButtonClick()
	{
		if (IsButtonClickEnabled() == false)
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
	/// Only sets auto mode; CheckPayLines and HideWonEffect then schedule StartSpin after each
	/// result.
	/// </summary>
	public void OnAutoButtonClick()
	{
		if (IsButtonClickEnabled() == false)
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
	/// If wins are still animating, Take and Risk return so the player can settle the win by hand;
	/// otherwise the auto button comes back.
	/// </summary>
	public void OnStopAutoButtonClick()
	{
		if (IsButtonClickEnabled() == false)
		{
			return;
		}
		m_IsAutoSpin = false;
		if (m_IsWonEffectEnabled == true)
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
	/// Closes an open risk game first, then stops the blinking, hides Take and Risk, and credits
	/// the win.
	/// </summary>
	public void OnTakeButtonClick()
	{
		if (IsButtonClickEnabled() == false)
		{
			return;
		}
		if (m_IsRiskGameActive == true)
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
	/// Clears the win animations and the blinking before opening the risk panel; Risk stays
	/// disabled until OnRiskGameFinished.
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
	/// Adds the pending win to credits; only a positive win updates the texts, tournament score and
	/// saved state. It then checks that a spin is still affordable and that the tournament can go
	/// on.
	/// </summary>
	void TakeWin()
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

	/// <summary>
	/// Lowers the bet index, then the line count, to fit credits plus pending win, and ends the
	/// game if not even one line fits. Example with bets 1, 2, 5 at index 2, 10 lines, extra bet on
	/// and 50 available: 5·10·2 = 100 fails and 2·10·2 = 40 fits, so index 1 with 10 lines. The bet
	/// loop stops at index 0 regardless of cost.
	/// </summary>
	bool CheckCredits()
	{
		if (m_IsTournamentActive == true)
		{
			return true;
		}
		bool IsDecBets = false;
		int CreditsWithWin = m_Credits + m_WinSum;
		for (int i = m_BetLineIndex; i >= 0; i--)
		{
			if (GetBetByIndex(i) * m_ActivePayLinesCount * (IsExtraBetActive ? 2 : 1) <= CreditsWithWin || i == 0)
			{
				m_BetLineIndex = i;
				break;
			}
		}
		for (int i = m_ActivePayLinesCount; i >= 1; i--)
		{
			if (GetBet() * i * (IsExtraBetActive ? 2 : 1) <= CreditsWithWin)
			{
				m_ActivePayLinesCount = i;
				IsDecBets = true;
				break;
			}
		}
		UpdateBetLineControls();
		if (IsDecBets == false)
		{
			GameOver();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Disables every control and shows either the regular or the tournament end menu.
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
		if (m_IsTournamentActive == false)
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
	/// Ignores clicks inside the debounce window and counts outside 1..number of lines. The old
	/// active lines are hidden before the new ones are shown, so exactly the first _Count lines are
	/// visible.
	/// </summary>
	void SetActivePayLinesCount(int _Count)
	{
		if (IsButtonClickEnabled() == false)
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
	/// Sets the bet index within BetLineConfig bounds, after the same debounce as the lines
	/// buttons.
	/// </summary>
	void SetBetLineIndex(int _Index)
	{
		if (IsButtonClickEnabled() == false)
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
	/// Refreshes the bet texts. Each plus/minus button is enabled only if the change is affordable
	/// and play is idle: no auto spin, bonus, won effect, risk game, moving reels or pending win.
	/// Lines beyond the active count are hidden.
	/// </summary>
	void UpdateBetLineControls()
	{
		BetText.text = (GetBet() * m_ActivePayLinesCount * (IsExtraBetActive ? 2 : 1)).ToString();
		LinesText.text = m_ActivePayLinesCount.ToString();
		BetLineText.text = GetBet().ToString();

		bool _IsIncLinesEnabled = m_ActivePayLinesCount < m_PayLines.Length && 
			GetBet() * (m_ActivePayLinesCount + 1) * (IsExtraBetActive ? 2 : 1) <= m_Credits;

		bool _IsIncBetLineEnabled = m_BetLineIndex < BetLineConfig.Length - 1 && 
			GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount * (IsExtraBetActive ? 2 : 1) <= m_Credits;
		
		bool _IsControlsEnabled = m_IsAutoSpin == false && 
			m_IsBonusGameActive == false && m_IsWonEffectEnabled == false && 
			m_IsRiskGameActive == false && 
			m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

		// At maximum lines with extra bet off, the plus button means enabling extra bet, so it
		// checks the doubled cost of the current lines.
		if(m_ActivePayLinesCount == UserManager.Instance.MaxLines && IsExtraBetActive == false)
        {
			_IsIncLinesEnabled = GetBet() * m_ActivePayLinesCount * 2 <= m_Credits;
        }
		IncLinesButton.interactable = _IsControlsEnabled && _IsIncLinesEnabled;
		IncBetLineButton.interactable = _IsControlsEnabled && _IsIncBetLineEnabled;
		DecLinesButton.interactable = _IsControlsEnabled && (m_ActivePayLinesCount > 1);
		DecBetLineButton.interactable = _IsControlsEnabled && (m_BetLineIndex > 0);

		for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; ++i)
		{
			m_PayLines[i].HideLine();
		}
	}

	/// <summary>
	/// Tournaments hide the base panel, the counters, the bet and line buttons, and every pay line.
	/// </summary>
	void SetBaseGameControlsVisible(bool _IsVisible)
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

	/// <summary>
	/// The pay table is updated only while the info menu is open.
	/// </summary>
	void TryUpdateMenuInfo()
	{
		if (m_MenuInfo.isActiveAndEnabled == false)
		{
			return;
		}
		m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
	}

	/// <summary>
	/// Maps a reel/row coordinate to a world position centered on the grid; the halves use integer
	/// division, so with 5 reels x = 0 gives (0 - 2) · 1.415 = -2.83.
	/// </summary>
	public override Vector2 CoordToPos(Vector2 _Coord)
	{
		Vector2 Pos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x,
			(_Coord.y - SymbolsCount / 2) * CellSize.y);
		return Pos;
	}

	/// <summary>
	/// Returns the next free label offset for a row, alternating around the center in label steps:
	/// successive calls give 0, -1, +1, -2, +2 steps (CurrentLabel 1 becomes -2, halved to -1).
	/// Each call uses up a slot; only InitPayLines resets the counters.
	/// </summary>
	public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
	{
		float _LabelSize = CellSize.y / LabelOnSymbol;
		int CurrentLabel = m_LeftLabelPositionYOffsets[_SymbolIndex];
		m_LeftLabelPositionYOffsets[_SymbolIndex] = CurrentLabel + 1;
		if (CurrentLabel % 2 != 0)
		{
			CurrentLabel = -CurrentLabel - 1;
		}
		return CurrentLabel / 2 * _LabelSize;
	}

	/// <summary>
	/// Same alternating stack for right-side labels, with its own counters.
	/// </summary>
	public override float GetRightLabelPositionYOffset(int _SymbolIndex)
	{
		float _LabelSize = CellSize.y / LabelOnSymbol;
		int CurrentLabel = m_RightLabelPositionYOffsets[_SymbolIndex];
		m_RightLabelPositionYOffsets[_SymbolIndex] = CurrentLabel + 1;
		if (CurrentLabel % 2 != 0)
		{
			CurrentLabel = CurrentLabel * -1 - 1;
		}
		return CurrentLabel / 2 * _LabelSize;
	}

	/// <summary>
	/// Scores the landed grid after the last symbol stops. Unless this pass follows an extra-bet
	/// respin, each active line is read from its first cell and paid as a symbol run or a leading
	/// wild run, whichever is worth more. Then all ST_WILD symbols on the grid pay as a scatter.
	/// After a credit check it shows the wins, continues the bonus, or continues auto play.
	/// </summary>
	void CheckPayLines()
	{
		m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;
		m_WonLines.Clear();

		// After an extra-bet respin only the bonus icons pay, so line and scatter scoring are
		// skipped and m_WonLines stays empty.
		if(m_BonusGame.IsExtraBetSpinned == false)
		{
			for (int _PayLineIndex = 0; _PayLineIndex < m_ActivePayLinesCount; ++_PayLineIndex)
			{
				List<int> _Ys = new List<int>();
				List<CSymbolBookOfMaya> _Symbols = new List<CSymbolBookOfMaya>();

				List<int> _ScatterYs = new List<int>();
				List<CSymbolBookOfMaya> _ScatterSymbols = new List<CSymbolBookOfMaya>();

				Vector2[] _LineCells = PayLinesConfig.GetLineCells(_PayLineIndex);
				int FirstIndex = CheckType == ECheckPayLinesType.LeftToRight ? 0 : _LineCells.Length - 1;

				CSymbolBookOfMaya _Symbol = m_Symbols[(int)_LineCells[FirstIndex].x, (int)_LineCells[FirstIndex].y];
				ESymbolTypeBookOfMaya _SymbolType = _Symbol.GetSymbolType();

				// A leading wild leaves the run type open (ST_INVALID), so the first non-wild
				// symbol fixes it.
				ESymbolTypeBookOfMaya _ValidSymbolType = _SymbolType == ESymbolTypeBookOfMaya.ST_WILD ? ESymbolTypeBookOfMaya.ST_INVALID : _SymbolType;
				_Ys.Add(FirstIndex);
				_Symbols.Add(_Symbol);
				if (_SymbolType == ESymbolTypeBookOfMaya.ST_WILD)
				{
					_ScatterYs.Add(FirstIndex);
					_ScatterSymbols.Add(_Symbol);
				}
				for (int i = 1; i < _LineCells.Length; i++)
				{
					int SymbolIndex = CheckType == ECheckPayLinesType.LeftToRight ? i : FirstIndex - i;
					CSymbolBookOfMaya symbol = m_Symbols[(int)_LineCells[SymbolIndex].x, (int)_LineCells[SymbolIndex].y];
					ESymbolTypeBookOfMaya symbolType = symbol.GetSymbolType();

					// The run continues while the cell matches the fixed type, is a wild, or the
					// type is still open.
					bool _IsValidSymbol = _ValidSymbolType == ESymbolTypeBookOfMaya.ST_INVALID || _ValidSymbolType == symbolType || symbolType == ESymbolTypeBookOfMaya.ST_WILD;
					if (_IsValidSymbol == false)
					{
						break;
					}
					// _Symbol tracks the last non-wild symbol of the run, which sets the payout;
					// if the run is all wild it stays the first wild.
					if (symbolType != ESymbolTypeBookOfMaya.ST_WILD)
					{
						_ValidSymbolType = symbolType;
						_Symbol = symbol;
					}
					_Ys.Add(SymbolIndex);
					_Symbols.Add(symbol);
					// Wilds count toward the scatter run only while unbroken from the first cell,
					// since _ScatterYs.Count equals i only if every earlier cell was wild; W W A A
					// gives a symbol run of 4 and a wild run of 2.
					if (symbolType == ESymbolTypeBookOfMaya.ST_WILD && _ScatterYs.Count == i)
					{
						_ScatterYs.Add(SymbolIndex);
						_ScatterSymbols.Add(symbol);
					}
				}
				int _SymbolCount = _Ys.Count;
				int _SymbolMinSize = _Symbol.GetMinSize();
				int _ScatterSymbolCount = _ScatterYs.Count;
				int _ScatterSymbolMinSize = GetReelsCount();
				if (_ScatterSymbolCount != 0)
				{
					_ScatterSymbolMinSize = _ScatterSymbols[0].GetMinSize();
				}
				// The line is skipped only when both runs fall short; without wilds the wild
				// minimum is the reel count and the wild count is 0.
				if (_SymbolCount < _SymbolMinSize && _ScatterSymbolCount < _ScatterSymbolMinSize)
				{
					continue;
				}
				// Symbol runs pay per line, while the wild run pays times the active line count;
				// the higher pays, and a tie goes to the wild run.
				int SymbolsPrice = _Symbol.GetCost(_SymbolCount) * GetBet();
				int ScatterPrice = 0;
				if (_ScatterSymbolCount != 0)
				{
					ScatterPrice = _ScatterSymbols[0].GetCost(_ScatterSymbolCount) * GetBet() * m_ActivePayLinesCount;
				}
				if (SymbolsPrice > ScatterPrice)
				{
					float _EffectTime = WonEffectTime;
					EWonType _EffectType = EWonType.WT_BASE;
					AudioClip iconSound = IconsWonShort[(int)_ValidSymbolType];
					// Runs of at least five symbols get the longer extra effect and the long sound
					// clip.
					if (_SymbolCount >= ExtraWonEffectIconCount)
					{
						_EffectTime = ExtraWonEffectTime;
						_EffectType = EWonType.WT_EXTRA;
						iconSound = IconsWonLong[(int)_ValidSymbolType];
					}
					SetGreyscaleIconMode();
					foreach (CSymbolBookOfMaya _Sym in _Symbols)
					{
						_Sym.ShowWonEffect(_EffectType);
					}
					m_WonLines.Add(new CWonLineBookOfMaya(SymbolsPrice, m_PayLines[_PayLineIndex], _Ys, 
						_Symbols, _EffectTime, _EffectType, m_Audio, iconSound));
					m_WinSum += SymbolsPrice;
				}
				else
				{
					SetGreyscaleIconMode();
					foreach (CSymbolBookOfMaya _Sym in _Symbols)
					{
						_Sym.ShowWonEffect(EWonType.WT_BASE);
					}
					m_WonLines.Add(new CWonLineBookOfMaya(ScatterPrice, m_PayLines[_PayLineIndex], _ScatterYs,
						_ScatterSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, IconsWonShort[0]));
					m_WinSum += ScatterPrice;
				}
			}
		}
		// Whole-grid scatter: every ST_WILD anywhere counts, and _Xs just numbers them 0, 1, 2...
		// for the won line.
		if (m_BonusGame.IsExtraBetSpinned == false)
		{
			List<Vector2> _ScatterCells = new List<Vector2>();
			List<int> _Xs = new List<int>();
			List<CSymbolBookOfMaya> _Symbols = new List<CSymbolBookOfMaya>();
			int ScatterCount = 0;
			for (int r = 0; r < ReelsCount; ++r)
			{
				for (int i = 0; i < SymbolsCount; ++i)
				{
					CSymbolBookOfMaya symbol = m_Symbols[r, i];
					if (symbol.GetSymbolType() != ESymbolTypeBookOfMaya.ST_WILD)
					{
						continue;
					}
					_ScatterCells.Add(new Vector2(r, i));
					_Symbols.Add(symbol);
					_Xs.Add(ScatterCount++);
				}
			}
			// Pays cost for the count times bet times active lines, and disables Take and Risk
			// because the scatter leads into the bonus once its effect ends.
			if (_Symbols.Count > 0 && _Symbols[0].GetMinSize() <= ScatterCount)
			{
				SetGreyscaleIconMode();
				CPayLine ScatterLine = CreateScatterLine(_ScatterCells);
				int Price = _Symbols[0].GetCost(ScatterCount) * GetBet() * m_ActivePayLinesCount;
                m_WonLines.Add(new CWonLineBookOfMaya(Price, ScatterLine, _Xs, _Symbols,
                    ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, IconsWonScatter));
                m_WinSum += Price;
                TakeButton.interactable = false;
				RiskButton.interactable = false;
			}
			WinText.text = m_WinSum.ToString();
			SetTournamentsWin(m_WinSum);
			SavePlayerStates();
		}
		// Stops here when credits no longer cover a spin, after CheckCredits has shown game over;
		// tournaments skip this check.
		if (!(m_IsTournamentActive || CheckCredits()))
		{
			return;
		}
		if (m_IsBonusGameActive)
		{
			m_BonusGame.SetWinText(m_WinSum);
		}
		// With no wins, a tournament that can no longer continue ends here, after
		// CheckTournamentsGame has shown its end.
		if (m_WonLines.Count == 0 && CheckTournamentsGame() == false)
		{
			Debug.Log("Странна все это!");
			return;
		}
		if (m_IsAutoSpin == false)
		{
			SpinButton.interactable = true;
			AutoButton.gameObject.SetActive(false);
		}
		if (m_WonLines.Count > 0)
		{
			if (m_IsAutoSpin == false)
			{
				TakeButton.gameObject.SetActive(true);
				RiskButton.gameObject.SetActive(true);
			}
			m_IsWonEffectShowFirstTime = true;
			ShowAllWonEffects();
		}
		else if (m_IsBonusGameActive)
		{
			// A free spin without line wins pays the bonus icons, then continues or finishes the
			// bonus after the returned delay.
			float waitTime = CheckBonusGameIcon();
			if (waitTime != -1)
			{
				StartCoroutine(DelayAction(waitTime, () =>
				{
					OnBonusEffectFinished();
				}));
			}
		}
		else if (m_IsAutoSpin == true)
		{
			// Auto play without wins settles the pending sum, rechecks credits, and spins again
			// after AutoSpinTimeout.
			TakeWin();
			StartCoroutine(DelayAction(AutoSpinTimeout, () =>
			{
				StartSpin();
			}));
		}
	}

	/// <summary>
	/// Greys the whole grid once per scoring pass, before the first win is added, and only in a
	/// bonus game with the grayscale effect type.
	/// </summary>
	void SetGreyscaleIconMode()
	{
		if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
		{
			return;
		}
		if (IsBonusGameActive())
		{
			CSymbolBookOfMaya _Symbol;
			CSymbolBookOfMaya[,] _Symbols = m_Symbols;
			int _ReelsCount = _Symbols.GetLength(0);
			int _SymbolsCount = _Symbols.GetLength(1);
			for (int r = 0; r < _ReelsCount; ++r)
			{
				for (int i = 0; i < _SymbolsCount; ++i)
				{
					_Symbol = _Symbols[r, i];
					if (_Symbol != null)
					{
						_Symbol.SetGrayScaleMode();
					}
				}
			}
		}
	}

	/// <summary>
	/// Starts the won-line cycle at index 0, with Update timing each line; the bonus music pauses
	/// while lines show, and HideWonEffect resumes it.
	/// </summary>
	void ShowAllWonEffects()
	{
		m_IsWonEffectEnabled = true;
		m_WonEffectTime = 0f;
		m_WonLinesIndex = 0;
		if (m_IsBonusGameActive)
		{
			m_BonusBackAudio.Pause();
		}
		ShowWonEffect();
	}

	/// <summary>
	/// Stops sounds and resets every pay line and landed symbol to its base look; null cells are
	/// skipped because the grid fills only as symbols land.
	/// </summary>
	void HideAllWonEffects()
	{
		if (m_Audio.isPlaying)
		{
			m_Audio.Stop();
		}
		foreach (CPayLine _PayLine in m_PayLines)
		{
			_PayLine.HideOutLines();
			_PayLine.SetLabelBaseColor();
		}
		CSymbolBookOfMaya _Symbol;
		CSymbolBookOfMaya[,] _Symbols = m_Symbols;
		int _ReelsCount = _Symbols.GetLength(0);
		int _SymbolsCount = _Symbols.GetLength(1);
		for (int r = 0; r < _ReelsCount; ++r)
		{
			for (int i = 0; i < _SymbolsCount; ++i)
			{
				_Symbol = _Symbols[r, i];
				if (_Symbol != null)
				{
					_Symbol.SetBaseColor();
					_Symbol.HideWonEffect();
				}
			}
		}
	}

	/// <summary>
	/// Darkens the grid, then highlights the current won line, for its own time on the first pass
	/// and one second afterward. A scatter line first clears all per-symbol effects so that only
	/// its own show.
	/// </summary>
	void ShowWonEffect()
	{
		SetDarkColor();
		CWonLineBookOfMaya _WonLine = m_WonLines[m_WonLinesIndex];
		m_EffectTimeout = m_IsWonEffectShowFirstTime ? _WonLine.GetShowTime() : WonEffectShowSecondTime;
		if (_WonLine.IsScatter())
		{
			CSymbolBookOfMaya _Symbol;
			CSymbolBookOfMaya[,] _Symbols = m_Symbols;
			int _ReelsCount = _Symbols.GetLength(0);
			int _SymbolsCount = _Symbols.GetLength(1);
			for (int r = 0; r < _ReelsCount; ++r)
			{
				for (int i = 0; i < _SymbolsCount; ++i)
				{
					_Symbol = _Symbols[r, i];
					_Symbol.HideWonEffect();
				}
			}
		}

		_WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
	}

	/// <summary>
	/// Ends the current line and shows the next one. After the last, the pass ends: a scatter win,
	/// always appended last, adds BonusSpinCount free spins (10 by default, added on a retrigger)
	/// and opens the bonus panel. Otherwise a running bonus pays its icons, auto play takes the win
	/// and spins again, or the cycle repeats until the player acts.
	/// </summary>
	void HideWonEffect()
	{
		m_WonEffectTime = 0f;

		bool _IsScatter = m_WonLines[m_WonLinesIndex].IsScatter();
		m_WonLines[m_WonLinesIndex].HideWonEffect(false);
		m_WonLinesIndex++;

		if (m_WonLinesIndex < m_WonLines.Count)
		{
			ShowWonEffect();
		}
		else
		{
			m_IsWonEffectEnabled = false;
			// This only records that the first pass has just ended; the Take/Risk blinking starts
			// at that point.
			bool _WasScatterEffect = m_IsWonEffectShowFirstTime;
			m_IsWonEffectShowFirstTime = false;
			m_WonLinesIndex = 0;

			foreach (CPayLine _PayLine in m_PayLines)
			{
				_PayLine.HideOutLines();
				_PayLine.SetLabelBaseColor();
			}

			if (m_IsBonusGameActive)
			{
				m_BonusBackAudio.Play();
			}
			if (_IsScatter)
			{
				SetDarkColor();
				if (m_IsBonusGameActive == false)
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
				m_IsBonusGameActive = true;
				SavePlayerStates();
			}
			else if (m_IsBonusGameActive)
			{
				float waitTime = CheckBonusGameIcon();
				if (waitTime != -1)
				{
					StartCoroutine(DelayAction(waitTime, () =>
					{
						OnBonusEffectFinished();
					}));
				}
			}
			else if (m_IsAutoSpin == true)
			{
				TakeWin();
				if (CheckTournamentsGame() == false)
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
				ShowAllWonEffects();
				if (_WasScatterEffect)
				{
					PlayWaitingTakeWon();
				}
			}
		}
	}

	/// <summary>
	/// Darkens every symbol (grayscale effect type only) and all pay-line labels, the backdrop for
	/// highlighting one won line.
	/// </summary>
	void SetDarkColor()
	{
		if (m_CheatEffectType == EEffectType.ET_Grayscale)
		{
			CSymbolBookOfMaya _Symbol;
			CSymbolBookOfMaya[,] _Symbols = m_Symbols;
			int _ReelsCount = _Symbols.GetLength(0);
			int _SymbolsCount = _Symbols.GetLength(1);
			for (int r = 0; r < _ReelsCount; ++r)
			{
				for (int i = 0; i < _SymbolsCount; ++i)
				{
					_Symbol = _Symbols[r, i];
					_Symbol.SetDarkColor();
				}
			}
		}
		foreach (CPayLine _PayLine in m_PayLines)
		{
			_PayLine.SetLabelDarkColor();
		}
	}

	/// <summary>
	/// Opens the bonus panel in its finished state, clears the spin count, and leaves the player
	/// with Take and Risk.
	/// </summary>
	void FinishBonusGame()
	{
		m_BonusGame.ShowPanel(m_IsBonusGameActive, true);
		m_BonusSpinCount = 0;
		TakeButton.gameObject.SetActive(true);
		RiskButton.gameObject.SetActive(true);
		AutoButton.gameObject.SetActive(false);
		StopAutoButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Coroutine helper that waits the given seconds in scaled time, then runs the callback; the
	/// animation sequences here start several of these at once with growing delays.
	/// </summary>
	IEnumerator DelayAction(float _DeltaTime, Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}

	bool IndexExistInReelWithBonusIcon(int Index)
	{
		return IndexReelWithBonusIcon[Index];
	}

	/// <summary>
	/// Reference comparison against the symbols already converted in this check.
	/// </summary>
	bool ExistInBonusSymbolOnReels(CSymbolBookOfMaya CheckSymbol)
	{
		foreach(CSymbolBookOfMaya Symbol in BonusSymbolOnReels)
		{
			if (Symbol == CheckSymbol)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Pays the bonus icon during free spins and returns its animation time. It returns 0 when too
	/// few reels hold the icon and -1 when an extra-bet respin was scheduled instead. The count is
	/// the number of distinct reels holding the icon; other symbols on those reels turn into the
	/// icon one by one. Each active line then pays cost for that count times bet, added step by
	/// step to the pending win.
	/// </summary>
	float CheckBonusGameIcon()
	{
		HideAllWonEffects();
		if (m_BonusGame.IsExtraBetSpinned == false)
		{
			BonusSymbolOnReels.Clear();
		}
		List<Vector2> _SymbolCells = new List<Vector2>();
		List<int> _Xs = new List<int>();
		List<CSymbolBookOfMaya> _Symbols = new List<CSymbolBookOfMaya>();
		for (int r = 0; r < ReelsCount; ++r)
		{
			for (int i = 0; i < SymbolsCount; ++i)
			{
				CSymbolBookOfMaya symbol = m_Symbols[r, i];
				if (symbol.GetSymbolType() != GetBonusIconType())
				{
					continue;
				}
				_Symbols.Add(symbol);
				// Every matching symbol is kept for animation, but each reel is counted and its
				// cell recorded only once.
				if (_Xs.Contains(r))
				{
					continue;
				}
				_SymbolCells.Add(new Vector2(r, i));
				_Xs.Add(r);
			}
		}
		int _SymbolCount = _Xs.Count;
		if (_SymbolCount == 0 || _SymbolCount < _Symbols[0].GetMinSize())
		{
			return 0;
		}
		CSymbolBookOfMaya _Symbol;
		CSymbolBookOfMaya[,] _Symbols2 = m_Symbols;
		int _ReelsCount = _Symbols2.GetLength(0);
		int _SymbolsCount = _Symbols2.GetLength(1);
		for (int r = 0; r < _ReelsCount; ++r)
		{
			for (int i = 0; i < _SymbolsCount; ++i)
			{
				_Symbol = _Symbols2[r, i];
				_Symbol.HideWonEffect();
			}
		}
		if (m_CheatEffectType == EEffectType.ET_Grayscale)
		{
			foreach (CSymbolBookOfMaya _Sym in _Symbols)
			{
				_Sym.SetDefaultMode();
			}
		}
		RuntimeAnimatorController BonusAnimatorController = _Symbols[0].GetAnimatorController();
		float TimeOut = 0;
		for (int r = 0; r < ReelsCount; ++r)
		{
			for (int i = 0; i < SymbolsCount; ++i)
			{
				CSymbolBookOfMaya Icon = m_Symbols[r, i];
				if (Icon.GetSymbolType() == GetBonusIconType())
				{
					continue;
				}
				// On the pass after an extra-bet respin, symbols converted earlier keep their
				// look.
				if (m_BonusGame.IsExtraBetSpinned == false || ExistInBonusSymbolOnReels(Icon) == false)
				{
					StartCoroutine(DelayAction(TimeOut, () =>
					{
						Icon.SetGrayScaleMode();
					}));
				}
			}
		}
		foreach (Vector2 _SymbolCell in _SymbolCells)
		{
			// Each non-bonus symbol on a bonus reel converts one BonusSetingIconTimeout after the
			// previous one; two reels with two such symbols each finish at 0.25, 0.5, 0.75 and 1.0
			// s by default.
			for (int i = SymbolsCount - 1; i >= 0; --i)
			{
				CSymbolBookOfMaya Icon = m_Symbols[(int)_SymbolCell.x, i];
				if (Icon.GetSymbolType() != GetBonusIconType())
				{
					TimeOut += BonusSetingIconTimeout;
					if (m_BonusGame.IsExtraBetSpinned == false || ExistInBonusSymbolOnReels(Icon) == false)
					{
						StartCoroutine(DelayAction(TimeOut, () =>
						{
							Icon.SetDefaultMode();
							Icon.SetBonusAnimatorController(BonusAnimatorController);
							BonusSymbolOnReels.Add(Icon);
							m_Audio.PlayOneShot(IconsSetBonus);
						}));
					}
				}
			}
		}
		// With extra bet, the first check of a spin records which reels hold the icon. If any
		// other symbol exists, it respins the rest after the conversions. The respin's scoring
		// calls back here with IsExtraBetSpinned set, which skips this block.
		if (IsExtraBetActive == true && m_BonusGame.IsExtraBetSpinned == false)
		{
			m_BonusGame.IsExtraBetSpinned = true;
			IndexReelWithBonusIcon.Clear();
			for(int i = 0; i < ReelsCount; ++i)
			{
				IndexReelWithBonusIcon.Add(false);
			}
			bool IncStatus = false;
			for (int r = 0; r < ReelsCount; ++r)
			{
				for (int i = 0; i < SymbolsCount; ++i)
				{
					CSymbolBookOfMaya Icon = m_Symbols[r, i];
					if (Icon.GetSymbolType() == GetBonusIconType())
					{
						IndexReelWithBonusIcon[r] = true;
					}
					else
					{
						IncStatus = true;
					}
				}
			}
			if (IncStatus == true)
			{
				StartCoroutine(DelayAction(TimeOut + BonusPlayEffectTimeout, () => {
						SpinExtraBetMode();
				}));
				return -1;
			}
		}
		List<CWonLineBookOfMaya> _WonLines = new List<CWonLineBookOfMaya>();
		// Every active line pays the same sum, so with 10 lines the pending win grows ten times by
		// cost × bet.
		int BonusIconSum = _Symbols[0].GetCost(_SymbolCount) * GetBet();
		List<CSymbolBookOfMaya> LineScatterIconList = new List<CSymbolBookOfMaya>();
		for (int i = 0; i < m_ActivePayLinesCount; ++i)
		{
			// Each line's cells that lie on a bonus reel become that line's animated symbols.
			Vector2[] _LineCells = PayLinesConfig.GetLineCells(i);
			List<CSymbolBookOfMaya> _MaxSymbols = new List<CSymbolBookOfMaya>();
			for (int r = 0; r < _SymbolCells.Count; ++r)
			{
				for (int rr = 0; rr < _LineCells.Length; ++rr)
				{
					Vector2 CellPos = _SymbolCells[r];
					if (CellPos.x == _LineCells[rr].x)
					{
						CSymbolBookOfMaya Symbol = m_Symbols[(int)_LineCells[rr].x, (int)_LineCells[rr].y];
						_MaxSymbols.Add(Symbol);
						LineScatterIconList.Add(Symbol);
					}
				}
			}
			_WonLines.Add(new CWonLineBookOfMaya(BonusIconSum, m_PayLines[i], _Xs, _MaxSymbols, 0, EWonType.WT_BONUS, m_Audio, IconsWonBonus));
		}
		foreach (CSymbolBookOfMaya LineIcon in LineScatterIconList)
		{
			StartCoroutine(DelayAction(TimeOut + BonusPlayEffectTimeout, () =>
			{
				LineIcon.ShowWonEffect(EWonType.WT_BONUS);
			}));
		}
		foreach (CWonLineBookOfMaya BonusLine in _WonLines)
		{
			TimeOut += BonusPlayEffectTimeout;
			StartCoroutine(DelayAction(TimeOut, () =>
			{
				SetDarkColor();
			}));
			StartCoroutine(DelayAction(TimeOut, () =>
			{
				BonusLine.ShowWonEffect(false);
				m_WinSum += BonusIconSum;
				WinText.text = m_WinSum.ToString();
				SetTournamentsWin(m_WinSum);
				m_BonusGame.SetWinText(m_WinSum);
			}));
			StartCoroutine(DelayAction(TimeOut + BonusPlayEffectTimeout, () =>
			{
				BonusLine.HideWonEffect(false);
			}));
		}
		TimeOut += BonusPlayEffectTimeout;
		StartCoroutine(DelayAction(TimeOut, () =>
		{
			HideAllWonEffects();
		}));
		SavePlayerStates();
		// Cleared so that the next spin's check may respin again.
		m_BonusGame.IsExtraBetSpinned = false;
		return TimeOut;
	}

	/// <summary>
	/// After the bonus icons pay, the bonus ends when no spins remain; otherwise the next spin
	/// starts.
	/// </summary>
	void OnBonusEffectFinished()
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

	/// <summary>
	/// Re-enables Take and Risk and restarts the blinking loop, cancelling the pending repeat of
	/// any earlier loop.
	/// </summary>
	void PlayWaitingTakeWon()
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
	/// Blinks Take and Risk in four steps over two seconds, at 0, 0.5, 1.0 and 1.5 s with Take on
	/// at even steps, plays a sound, then reschedules itself until m_IsWaitingEnabled is false.
	/// </summary>
	void PlayWaitingEffect()
	{
        if (m_IsWaitingEnabled == false)
        {
			return;
        }
		float waitTime = 0.0f;
		for (int i = 0, _ItemsCount = 4; i < _ItemsCount; i++)
		{
			waitTime = PlayWaitingEffectTime / _ItemsCount * i;
			bool IsTakeEnabled = i % 2 == 0;
			StartCoroutine(DelayAction(waitTime, () =>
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
	/// Restores both enabled sprites before clearing the flag, because SetTakeRiskButtonSprite
	/// ignores calls once waiting is off; steps already scheduled then do nothing.
	/// </summary>
	void StopWaitingEfect()
	{
		SetTakeRiskButtonSprite(true, true);
		m_IsWaitingEnabled = false;
	}

	void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
	{
		if (m_IsWaitingEnabled == false)
		{
			return;
		}
		TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
		RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
	}

    /// <summary>
    /// Outside tournaments, bonus state goes to ObscuredPrefs and the rest through UserManager; in
    /// a tournament everything goes to the tournament object and nothing is written to
    /// ObscuredPrefs here.
    /// </summary>
    public override void SavePlayerStates()
    {
		if (m_IsTournamentActive == false)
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
		{
			m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
		}
	}

	/// <summary>
	/// Reads the tournament flag first. It then loads either the regular saved values, with
	/// defaults for missing keys, or the current tournament's data with a fresh balance and the
	/// lowest bet index. The line count starts at the maximum and extra bet is on in both cases.
	/// </summary>
	private void LoadPlayerStates()
	{
		m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");
		if (m_IsTournamentActive == false)
		{
			m_Credits = ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex") ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
			m_WinSum = ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0;
			m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
			m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : (int)ESymbolTypeBookOfMaya.ST_INVALID;
			m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount") ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
		}
		else
		{
			CCurrentTournamentData CurrentTournamentData = UserManager.Instance.GetCurrentTournament();
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;//Ставка по умлочанию - самая минимальная
			m_TournamentBet = CurrentTournamentData.m_Bet;
			m_WinSum = CurrentTournamentData.m_WinSum;
			m_IsBonusGameActive = CurrentTournamentData.m_IsBonusGameActive;
			m_BonusIconType = CurrentTournamentData.m_BonusIconType;
			m_BonusSpinCount = CurrentTournamentData.m_BonusSpinCount;
			m_TournamentGame.LoadPlayerStates(CurrentTournamentData.m_ID, CurrentTournamentData.m_Score, 
				CurrentTournamentData.m_SpinCount, CurrentTournamentData.m_TimeLeft);
		}
		IsExtraBetActive = true;
		SetStatusExtraBetActive();
	}

	/// <summary>
	/// Shows a video ad at most once after a finished bonus game, when its win is taken or the risk
	/// game closes.
	/// </summary>
	void TryShowVideoAds()
	{
		if (m_WasBonusGamePlaing == false)
		{
			return;
		}
		m_WasBonusGamePlaing = false;
		if(m_AdsSystem != null)
        {
			m_AdsSystem.ShowVideo();
        }
	}

	/// <summary>
	/// A click counts only if 0.3 s have passed since the last accepted one, and accepting it
	/// restarts the wait.
	/// </summary>
	bool IsButtonClickEnabled()
	{
		if (m_ButtonDisabledTimeout < ButtonDisabledTime)
		{
			return false;
		}
		m_ButtonDisabledTimeout = 0;
		return true;
	}

	void SetTournamentsWin(int _Win)
	{
		if (m_IsTournamentActive == false)
		{
			return;
		}
		m_TournamentGame.SetWin(_Win);
	}

	void AddTournamentsScore(int _Score)
	{
		if (m_IsTournamentActive == false)
		{
			return;
		}
		m_TournamentGame.AddScore(_Score);
	}

	/// <summary>
	/// Ends a tournament outside a bonus once the tournament reports that play cannot continue, and
	/// returns false in that case.
	/// </summary>
	bool CheckTournamentsGame()
	{
		if (m_IsTournamentActive == true && m_IsBonusGameActive == false && m_TournamentGame.CanContinueGame() == false)
		{
			m_IsAutoSpin = false;
			GameOver();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Time-up is ignored while wins animate, reels move or a bonus runs; later calls to
	/// CheckTournamentsGame handle the end.
	/// </summary>
	public override void OnTournamentTimeFinushed()
	{
		if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive == true)
		{
			return;
		}
		CheckTournamentsGame();
	}
	/// <summary>
	/// Shows the bottom panel variant for the current extra-bet state.
	/// </summary>
	public void SetStatusExtraBetActive()
	{
		if (IsExtraBetActive == true)
		{
			BottonPanel.sprite = BottonPanelExtraBet;
		}
		else
		{
			BottonPanel.sprite = BottonPanelDefault;
		}
	}
}
