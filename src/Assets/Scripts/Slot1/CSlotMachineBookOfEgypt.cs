/*
 * Runs a five-step slot round for one scene: Start loads saved or tournament state and builds pay
 * lines, reels and the symbol grid, and StartSpin charges the bet and spins each reel with a
 * staggered delay. Reels report each landed symbol through OnSymbolFinished and OnSymbolStopped,
 * and when the last one stops CheckPayLines scores line and scatter wins into m_WinSum. Update
 * then cycles the won-line effects, which end in take or risk, auto-spin, free bonus spins, or the
 * expanding bonus-symbol pass in CheckBonusGameIcon. Credits, win sum, bet index, line count and
 * bonus state live in obscured fields and are saved after almost every change, to ObscuredPrefs
 * and UserManager normally or to the tournament game in tournament mode.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineBookOfEgypt : CSlotMachineBase
{
	/// <summary>
	/// Chooses both the order in which reels are started and the end of a pay line that matching
	/// starts from.
	/// </summary>
	public ECheckPayLinesType CheckType;

	/// <summary>
	/// Bet index used when no "BetIndex" key has been saved.
	/// </summary>
	public int DefaultBetIndex;

    /// <summary>
    /// One reel per column for normal play; InitReels reads the first ReelsCount entries.
    /// </summary>
    public CReelBookOfEgypt[] BaseReel;

    /// <summary>
    /// Parallel reel set swapped in by SetCurrentReel while free bonus spins run.
    /// </summary>
    public CReelBookOfEgypt[] BonusReel;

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
	/// Per-line bet values; m_BetLineIndex indexes this array outside tournaments.
	/// </summary>
	public int[] BetLineConfig;

	public CBonusGameBookOfEgypt m_BonusGame;

	public CRiskGameBookOfEgypt m_RiskGame;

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
    /// Reel-stop clips picked by how many scatter symbols have landed so far, indexed by count
    /// minus one.
    /// </summary>
    public List<AudioClip> Scatters;

	/// <summary>
	/// Short and long win clips are indexed by the integer value of the winning symbol type.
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

	public int DefaultCredits = 1000;

	public float SpinSpeed = 0.5f;

	public float SpinTime = 2f;

	public float ScatterSpinSpeed = 0.7f;

	public float ScatterSpinTime = 1.5f;

	/// <summary>
	/// Range of random cell offsets per reel; Random.Range with ints excludes the upper bound, so
	/// -5 and 5 give -5 to 4. Start overwrites both from UserManager.
	/// </summary>
	public int RandMin = -5;

	public int RandMax = 5;

	/// <summary>
	/// Percent chance, out of 100, that a bonus-game reel keeps its raw offset instead of one
	/// adjusted to avoid scatters.
	/// </summary>
	public int ChanceGetScatterInBonusGame = 2;

	public float ReelDelayTime = 0.4f;

	public float ShowStopSpinButtonTimeOut = 1.6f;

	/// <summary>
	/// Free spins granted per scatter trigger, added on top of any remaining when retriggered.
	/// </summary>
	public int BonusSpinCount = 10;

	public float BonusSetingIconTimeout = 0.25f;

	public float BonusPlayEffectTimeout = 0.3f;

	public float AutoSpinTimeout = 0.5f;

	public float ExitTimeout = 1f;

	/// <summary>
	/// A line win of this many icons or more switches to the extra effect, its longer show time and
	/// the long clip.
	/// </summary>
	private int ExtraWonEffectIconCount = 5;

	private float ButtonDisabledTime = 0.3f;

	private float WonEffectShowSecondTime = 1f;

	private float WonEffectTime = 2f;

	private float ExtraWonEffectTime = 4f;

	private float ScatterEffectTime = 6f;

	/// <summary>
	/// True during the first pass over won lines, when each line uses its own show time; later
	/// passes use WonEffectShowSecondTime.
	/// </summary>
	private bool m_IsWonEffectShowFirstTime = true;

	private ObscuredInt m_Credits = 0;

	private ObscuredInt m_BetLineIndex = 0;

	private ObscuredInt m_ActivePayLinesCount = 0;

	/// <summary>
	/// Pending win not yet moved to credits; it is saved, so a win left untaken survives a restart
	/// and is banked in Init.
	/// </summary>
	private ObscuredInt m_WinSum = 0;

	private ObscuredBool m_IsBonusGameActive = false;

	/// <summary>
	/// Symbol type that expands in the bonus game, stored as int with -1 when none is chosen.
	/// </summary>
	private ObscuredInt m_BonusIconType = -1;

	private ObscuredInt m_BonusSpinCount = 0;

    private float PlayWaitingEffectTime = 2.0f;
    
    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

	/// <summary>
	/// Points at either m_Reels_Base or m_Reels_Bonus, depending on the last SetCurrentReel call.
	/// </summary>
	private CReelBookOfEgypt[] m_Reels;

	private CReelBookOfEgypt[] m_Reels_Base;

	private CReelBookOfEgypt[] m_Reels_Bonus;

	private CPayLine[] m_PayLines;

	/// <summary>
	/// Landed symbol per [reel, row], filled by OnSymbolFinished and read by every win check.
	/// </summary>
	private CSymbolBookOfEgypt[,] m_Symbols;

	/// <summary>
	/// Symbols still moving in the current spin; StartSpin sums the reels' counts and
	/// OnSymbolStopped counts down to zero.
	/// </summary>
	private int m_SpinedSymbolsCount;

	/// <summary>
	/// Symbols reported so far per reel this spin; a reel is complete when its entry reaches
	/// SymbolsCount.
	/// </summary>
	private int[] m_SpinedReels;

    /// <summary>
    /// Per-row counters that spread stacked pay-line labels up and down; they are only set to zero
    /// in InitPayLines.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets;

	private int[] m_RightLabelPositionYOffsets;

	private List<CWonLineBookOfEgypt> m_WonLines;

	/// <summary>
	/// Position in m_WonLines of the line whose effect is showing.
	/// </summary>
	private int m_WonLinesIndex;

	private bool m_IsWonEffectEnabled;

	/// <summary>
	/// Time since the last accepted button click, used by IsButtonClickEnabled as a debounce.
	/// </summary>
	private float m_ButtonDisabledTimeout;

	private float m_WonEffectTime;

	private float m_EffectTimeout;

	private bool m_CanShowStopSpinButton;

	private float m_ShowStopSpinButtonTime;

	private bool m_IsAutoSpin;

	private bool m_WasBonusGamePlaing;
    
    private bool m_IsRiskGameActive;

    private int m_ScatterCount;

	/// <summary>
	/// Allows the scatter-tease extension of the remaining reels at most once per spin; StopSpin
	/// clears it too.
	/// </summary>
	private bool m_CanContinueSpin;

	private AudioSource m_Audio;

	private AudioSource m_BonusBackAudio;

	[HideInInspector]
	public AudioSource m_ButtonsAudio;

	public CTournamentGame m_TournamentGame;

	public ObscuredBool m_IsTournamentActive = false;

	/// <summary>
	/// While true the Take and Risk sprites keep flashing; SetTakeRiskButtonSprite does nothing
	/// once it is false.
	/// </summary>
	private bool m_IsWaitingEnabled;
	private Coroutine m_WaitingCoroutine;

	private int m_TournamentBet = 10;

    /// <summary>
    /// World size of one reel cell, used for symbol placement and label spacing.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.42f, 1.28f);

	/// <summary>
	/// Number of label slots one cell is split into vertically.
	/// </summary>
	public static int LabelOnSymbol = 5;

    public GameObject DebugPanel;

    /// <summary>
    /// Sets the obscured-prefs key before LoadPlayerStates, because loading reads ObscuredPrefs.
    /// The frame rate stays at 10 during setup and Init raises it to 40 with vsync on.
    /// </summary>
    void Start()
	{
		if (m_AdsSystem != null)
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
		RandMin = UserManager.Instance.SlotSpinRandMin;
		RandMax = UserManager.Instance.SlotSpinRandMax;
		ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
		LoadPlayerStates();
		Init();
    }

	/// <summary>
	/// Pay lines, reels and the symbol grid must exist before the sub-games and menu are
	/// initialised with this instance. A saved bonus game with spins left resumes straight into a
	/// spin; one with none left is cleared and the base reels are shown.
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

		// A win left pending from the last session is banked to credits, but not during a bonus
		// game, where it keeps accumulating.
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
		m_WonLines = new List<CWonLineBookOfEgypt>();
		m_IsAutoSpin = false;
		m_ScatterCount = 0;

        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

	/// <summary>
	/// Three timers run here: the click debounce, the delay before the stop button appears, and the
	/// show time of the current won line, which advances to the next line through HideWonEffect.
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
			
			if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
            {
                StopSpinButton.gameObject.SetActive(true);
				m_ShowStopSpinButtonTime = 0f;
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
    /// Charges the stake only in normal play: bonus spins spend one free spin and tournament spins
    /// go through the tournament game. For example, a bet of 5 on 10 lines deducts 50 credits.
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
			m_Credits = (ObscuredInt)(m_Credits - GetBet() * m_ActivePayLinesCount);
			CreditsText.text = m_Credits.ToString();
			m_WasBonusGamePlaing = false;
		}

		SpinButton.interactable = false;

		// The stop button is scheduled only for manual normal spins; Update shows it after
		// ShowStopSpinButtonTimeOut seconds.
		if (!m_IsAutoSpin && !m_IsBonusGameActive)
		{
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0f;
			AutoButton.gameObject.SetActive(true);
		}

		m_SpinedSymbolsCount = 0;
		int _ReelsCount = m_Reels.Length;
        for (int i = 0; i < _ReelsCount; i++)
        {
			// Reels start in pay-line check order, so for right-to-left play the last reel starts
			// first. Each one waits ReelDelayTime times its position, so with 0.4 the third reel
			// starts 0.8 s after the first.
			int _ReelIndex = CheckType == ECheckPayLinesType.LeftToRight ? i : _ReelsCount - 1 - i;
			int _MoveCell = Random.Range(RandMin, RandMax);

			// With ChanceGetScatterInBonusGame at 2, draws 2 to 99 take the scatter-avoiding
			// offset, so 98 of 100 bonus reel spins use the adjusted offset.
			if (m_IsBonusGameActive && Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
			{
				_MoveCell = m_Reels[_ReelIndex].GetSpinOffsetWithoutScatter(_MoveCell);
			}

			m_SpinedSymbolsCount += m_Reels[_ReelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, _MoveCell);
			m_SpinedReels[i] = 0;
        }

		UpdateBetLineControls();
		// Saving here records the deducted credits and spent bonus spin before the outcome is
		// known.
		SavePlayerStates();

		if (!m_IsBonusGameActive)
		{
			m_Audio.PlayOneShot(ReelSpin);
		}
    }
    
    /// <summary>
    /// Clears m_CanContinueSpin so a manual stop also cancels any pending scatter-tease extension.
    /// </summary>
    public void StopSpin()
    {
		m_Audio.Stop();
		StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
		m_CanContinueSpin = false;

		foreach (var _Reel in m_Reels)
        {
			_Reel.StopSpin();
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
	/// In a tournament every index yields the fixed tournament bet, so bet-index checks there
	/// compare equal values.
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

	public void SetBonusIconType(ESymbolTypeBookOfEgypt _BonusType)
	{
		m_BonusIconType = (int)_BonusType;
    }

	public ESymbolTypeBookOfEgypt GetBonusIconType()
	{
		return (ESymbolTypeBookOfEgypt)(int)m_BonusIconType;
    }

	public int GetBonusSpinCount()
	{
		return m_BonusSpinCount;
	}

	/// <summary>
	/// Both reel sets are built and given random starting offsets up front; only visibility and the
	/// m_Reels reference change later.
	/// </summary>
	private void InitReels()
    {
		m_Reels_Base = new CReelBookOfEgypt[ReelsCount];
		m_Reels_Bonus = new CReelBookOfEgypt[ReelsCount];
		m_SpinedReels = new int[ReelsCount];
		for (int i = 0; i < ReelsCount; i++)
        {
			CReelBookOfEgypt _Reel = BaseReel[i];
			_Reel.Init(this, i);
			_Reel.GetComponent<Transform>().SetParent(transform);
			_Reel.MoveOn(Random.Range(RandMin, RandMax));
			m_Reels_Base[i] = _Reel;
		}

		for (int i = 0; i < ReelsCount; i++)
		{
			CReelBookOfEgypt _Reel = BonusReel[i];
			_Reel.Init(this, i);
			_Reel.GetComponent<Transform>().SetParent(transform);
			_Reel.MoveOn(Random.Range(RandMin, RandMax));
			m_Reels_Bonus[i] = _Reel;
		}

		SetCurrentReel(m_IsBonusGameActive);
	}

	/// <summary>
	/// Sets the reel set that spins and is checked, and hides the symbols of the other set.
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

	private void SetVisibleStatusReel(CReelBookOfEgypt[] ReelList,bool IsVisible)
    {
		foreach(var Reel in ReelList)
        {
			foreach(var Symbol in Reel.m_Symbols)
            {
				Symbol.gameObject.SetActive(IsVisible);
			}
        }
    }

    /// <summary>
    /// Creates one pay-line object per configured line. Line i is identified by index, and the
    /// first m_ActivePayLinesCount lines are the active ones throughout this class.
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

		int _LinesCount = PayLinesConfig.GetLinesCount();
		m_PayLines = new CPayLine[_LinesCount];
        for (int i = 0; i < _LinesCount; ++i)
        {
            CPayLine _PayLine = Instantiate(PayLineBase);
			_PayLine.Init(
				this, 
				i, 
				_LinesCount, 
				PayLinesConfig.GetLineColor(i),
				PayLinesConfig.GetLineCells(i), 
				false, 
				PayLinesConfig.LeftLabelX, 
				PayLinesConfig.RighLabelX, 
				true,
				true
				);
			_PayLine.GetComponent<Transform>().SetParent(transform);
            m_PayLines[i] = _PayLine;
        }
    }

	/// <summary>
	/// Builds a one-off line through the given scatter cells in the scatter colour, so a scatter
	/// win can be shown like a pay line.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine _PayLine = Instantiate(PayLineBase);
		_PayLine.Init(
			this,
			0,
			0,
			PayLinesConfig.GetScatterColor(),
			_Cells.ToArray(),
			true,
			PayLinesConfig.LeftLabelX,
			PayLinesConfig.RighLabelX,
			true,
			true
			);
		_PayLine.GetComponent<Transform>().SetParent(transform);
		return _PayLine;
    }

	private void InitSymbols()
	{
		m_Symbols = new CSymbolBookOfEgypt[ReelsCount, SymbolsCount];
    }
    
    /// <summary>
    /// Called as each symbol lands; out-of-range row indices are ignored. ST_WILD symbols are
    /// counted as scatters for the tease sound and reel extension.
    /// </summary>
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolBookOfEgypt _Symbol)
    {
        if (_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount)
        {
			m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
			m_SpinedReels[_ReelIndex]++;
			
			if (_Symbol.GetSymbolType() == ESymbolTypeBookOfEgypt.ST_WILD)
			{
				m_ScatterCount++;
			}

			int _ReelsCount = m_Reels.Length;
			// When this reel has reported all its rows, the tease clip plays only if it holds a
			// scatter and the reels after it could still bring the total to three. With 5 reels,
			// reel 2 and one scatter, 1+5-2-1 = 3 and the clip plays; with one scatter on reel 3
			// the sum is 2 and the plain stop sound plays.
			if (m_SpinedReels[_ReelIndex] == SymbolsCount)
			{
				bool _WasScatter = false;
				for(int i = 0; i < SymbolsCount; i++)
				{
					if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeBookOfEgypt.ST_WILD)
					{
						_WasScatter = true;
						break;
					}
				}

				bool _CanContinueEffect = _WasScatter && m_ScatterCount + _ReelsCount - _ReelIndex - 1 >= 3;
				AudioClip _ReelClip = _CanContinueEffect ? Scatters[m_ScatterCount - 1] : ReelStop;
				m_Audio.PlayOneShot(_ReelClip);

				// From the second scatter on, every later reel spins longer at scatter speed, each
				// one ScatterSpinTime/2 after the one before. With 1.5 s they get 1.5, 2.25 and
				// 3.0 s, and the bonus spin sound starts when the stop clip ends.
				if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < _ReelsCount - 1)
				{
					StartCoroutine(DelayAction(_ReelClip.length,
						() =>
						{
							m_Audio.Stop();
							m_Audio.PlayOneShot(ReelSpinBonus);
						}
					));

					float _Delay = ScatterSpinTime;
					for (int i = _ReelIndex; i < _ReelsCount - 1; i++)
					{
						m_Reels[i + 1].СontinueSpin(_Delay, ScatterSpinSpeed);
						_Delay += ScatterSpinTime / 2f;
					}

					m_CanContinueSpin = false;
				}
			}
        }
    }

	/// <summary>
	/// Only the last symbol to stop triggers scoring. The check waits one ReelStop clip length so
	/// the stop sound finishes first.
	/// </summary>
	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolBookOfEgypt _Symbol)
	{
		m_SpinedSymbolsCount--;

		if (m_SpinedSymbolsCount > 0)
        {
			return;
        }

        m_Audio.Stop();

		StartCoroutine(DelayAction(ReelStop.length,
			() => 
			{
				CheckPayLines();
				StopSpinButton.gameObject.SetActive(false);
				m_CanShowStopSpinButton = false;
			}
			));
	}

	/// <summary>
	/// Parameters are the bonus state before the panel closed and whether the bonus just ended. A
	/// finished bonus leaves the total waiting for take or risk and marks a video ad as due. A
	/// retrigger inside the bonus replays the expanding-symbol pass on the current grid before
	/// spinning, and a fresh entry spins at once.
	/// </summary>
	public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
	{
		bool _OldBonusActiveValue = _IsBonusGameActive;
		m_IsBonusGameActive = !_IsBonusGameFinished;
		SavePlayerStates();
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_IsAutoSpin = false;

		if (_IsBonusGameFinished)
        {
			m_WasBonusGamePlaing = true;
			SetBonusIconType(ESymbolTypeBookOfEgypt.ST_INVALID);
			PlayWaitingTakeWon();
		}
		else if(_OldBonusActiveValue)
        {
			float _dT = CheckBonusGameIcon();
			StartCoroutine(DelayAction(_dT, () => { StartSpin(); }));
        }
        else
        {
			StartSpin();
        }
	}

	public void OnRiskGameCardSelected()
    {
		TakeButton.interactable = false;
		RiskButton.interactable = false;
	}

	/// <summary>
	/// A loss zeroes the pending win and leaves only the close button. A win doubles it, for
	/// example 40 to 80. A dead heat re-enables Take and keeps the amount unchanged.
	/// </summary>
	public void OnRiskGameFinished(ERiskResult _Result)
    {
		RiskButton.interactable = true;
		if(_Result == ERiskResult.RR_Lost)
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
				return;

			m_WinSum = (ObscuredInt)(m_WinSum * 2);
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
	/// Each exit waits ExitTimeout so the close sound can play before the scene changes.
	/// </summary>
	public override void ExitToLobby()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(DelayAction(ExitTimeout,
			() => 
			{
				if (m_AdsSystem != null)
				{
					m_AdsSystem.Shutdown();
				}
				SceneManager.LoadScene("Lobby");
			}
		));
	}

	public override void ExitToFreeCredits()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(DelayAction(ExitTimeout,
			() =>
			{
				if (m_AdsSystem != null)
				{
					m_AdsSystem.Shutdown();
				}
				UserManager.Instance.SetPreviorsScene("Slot1");
				SceneManager.LoadScene("FreeCredits");
			}
		));
	}

	public override void ExitToTournaments()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(DelayAction(ExitTimeout,
			() =>
			{
				if (m_AdsSystem != null)
				{
					m_AdsSystem.Shutdown();
				}
				SceneManager.LoadScene("TournamentsMenu");
			}
		));
	}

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
	/// Gives a single free spin and opens the bonus panel directly, without a scatter win.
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
	/// Closing an open risk game first makes sure its panel is hidden before the win is banked.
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
	/// Banks the pending win into credits. Sound, tournament score and the reset to zero happen
	/// only when the win is positive and credits end up above zero. Credit and tournament checks
	/// run either way and may end the game.
	/// </summary>
	private void TakeWin()
    {
		m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_Credits = (ObscuredInt)(m_Credits + m_WinSum);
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
	/// Shrinks the stake to what credits plus pending win can cover. It lowers the bet index first,
	/// stopping at 0, then the line count; the game is over only if even one line at the chosen bet
	/// is too much. Example: with 30 available, bets [1,2,5,10], index 3 and 10 lines, 100 and 50
	/// fail and 20 fits, so the index becomes 1 and 10 lines remain.
	/// </summary>
	private bool CheckCredits()
    {
		if (m_IsTournamentActive)
		{
			return true;
		}

		bool _IsCreditsEnough = false;
		int _CreditsSum = m_Credits + m_WinSum;

		for (int i = m_BetLineIndex; i >= 0; i--)
		{
			if ((GetBetByIndex(i) * m_ActivePayLinesCount) <= _CreditsSum || i == 0)
			{
				m_BetLineIndex = i;
				break;
			}
		}

		for (int i = m_ActivePayLinesCount; i >= 1; i--)
		{
			if (((GetBet()) * i) <= _CreditsSum)
			{
				m_ActivePayLinesCount = i;
				_IsCreditsEnough = true;
				break;
			}
		}

		UpdateBetLineControls();
		if (!_IsCreditsEnough)
		{
			GameOver();
			return false;
		}
		return true;
    }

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

	private void SetActivePayLinesCount (int _Count)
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

		for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
			m_PayLines[i].HideLine();
        }

        m_ActivePayLinesCount = (ObscuredInt)_Count;

		for (int i = 0; i < m_ActivePayLinesCount; i++)
		{
			m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);
		}

		UpdateBetLineControls();
		TryUpdateMenuInfo();
		m_ButtonsAudio.PlayOneShot(Lines);
		SavePlayerStates();
    }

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

		m_BetLineIndex = (ObscuredInt)_Index;

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		UpdateBetLineControls();
		TryUpdateMenuInfo();
		m_ButtonsAudio.PlayOneShot(Bet);
		SavePlayerStates();
	}

	/// <summary>
	/// The plus buttons are enabled only when the next step's total stake still fits in credits.
	/// Every adjust button is locked while auto-spin, a bonus, win effects or the risk game are
	/// active, while reels spin, or while a win is pending.
	/// </summary>
	private void UpdateBetLineControls()
    {
		BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
		LinesText.text = m_ActivePayLinesCount.ToString();
		BetLineText.text = GetBet().ToString();

		bool _IsLineInteractable = m_ActivePayLinesCount < m_PayLines.Length && !(GetBet() * (m_ActivePayLinesCount + 1) > m_Credits);
		bool _IsBetInteractable = m_BetLineIndex < BetLineConfig.Length - 1 && !(GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount > m_Credits);
		
		bool _IsAllWonInteractable = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;
		IncLinesButton.interactable = _IsAllWonInteractable && _IsLineInteractable;
		IncBetLineButton.interactable = _IsAllWonInteractable && _IsBetInteractable;
		DecLinesButton.interactable = _IsAllWonInteractable && m_ActivePayLinesCount > 1;
		DecBetLineButton.interactable = _IsAllWonInteractable && m_BetLineIndex > 0;

		for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
        {
			m_PayLines[i].HideLine();
		}

    }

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

    private void TryUpdateMenuInfo()
    {
        if (!m_MenuInfo.isActiveAndEnabled)
			return;

		m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

    /// <summary>
    /// ReelsCount and SymbolsCount are ints, so the halving truncates and centres on the middle
    /// column and row. With 5 reels and 3 rows, cell (0,0) maps to (-2.84, -1.28).
    /// </summary>
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        Vector2 _Pos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x,
            (_Coord.y - SymbolsCount / 2) * CellSize.y);
        return _Pos;
    }

    /// <summary>
    /// Each call for a row takes the next slot, alternating around the centre: 0, -1, +1, -2, +2
    /// units. A unit is 1.28/5 = 0.256 with the default cell size; for example the second call
    /// gives i=1, which becomes -2 and then -1 unit.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
		float _UnitHeight = CellSize.y / LabelOnSymbol;

		int i = m_LeftLabelPositionYOffsets[_SymbolIndex];
		m_LeftLabelPositionYOffsets[_SymbolIndex] = i + 1;
		if (i % 2 != 0)
		{
			i = -i - 1;
		}

        return (i / 2) * _UnitHeight;
    }

	public override float GetRightLabelPositionYOffset(int _SymbolIndex)
	{
		float _UnitHeight = CellSize.y / LabelOnSymbol;

		int i = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex] = i + 1;
		if (i % 2 != 0)
		{
			i = i * -1 - 1;
		}

		return (i / 2) * _UnitHeight;
	}

	/// <summary>
	/// Scores each active line by walking it from the end chosen by CheckType. Wilds match
	/// anything, and a leading wild leaves the type open until the first non-wild symbol fixes it.
	/// The last matched non-wild symbol supplies the minimum length and pay table. Only wilds in an
	/// unbroken run from the start count toward the line's special win.
	/// </summary>
	private void CheckPayLines()
    {
		m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;
		m_WonLines.Clear();

		for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
			List<int> _IconsCount = new List<int>();
			List<CSymbolBookOfEgypt> _AnimatedIcons = new List<CSymbolBookOfEgypt>();

			List<int> _SpecialIconsCount = new List<int>();
			List<CSymbolBookOfEgypt> _SpecialIcons = new List<CSymbolBookOfEgypt>();

			Vector2[] _Cells = PayLinesConfig.GetLineCells(i);

			int _CellIndex = CheckType == ECheckPayLinesType.LeftToRight ? 0 : _Cells.Length - 1;
			CSymbolBookOfEgypt _TestSymbol = m_Symbols[(int)_Cells[_CellIndex].x, (int)_Cells[_CellIndex].y];
			ESymbolTypeBookOfEgypt _TestType = _TestSymbol.GetSymbolType();
			ESymbolTypeBookOfEgypt _WonType = _TestType == ESymbolTypeBookOfEgypt.ST_WILD ? ESymbolTypeBookOfEgypt.ST_INVALID : _TestType;

			_IconsCount.Add(_CellIndex);
			_AnimatedIcons.Add(_TestSymbol);

			if (_TestType == ESymbolTypeBookOfEgypt.ST_WILD)
			{
				_SpecialIconsCount.Add(_CellIndex);
				_SpecialIcons.Add(_TestSymbol);
			}

			for (int j = 1; j < _Cells.Length; j++)
			{
				int _OtherCellIndex = CheckType == ECheckPayLinesType.LeftToRight ? j : _CellIndex - j;
				CSymbolBookOfEgypt _NextSymbol = m_Symbols[(int)_Cells[_OtherCellIndex].x, (int)_Cells[_OtherCellIndex].y];
				ESymbolTypeBookOfEgypt _NextType = _NextSymbol.GetSymbolType();

				// Stops at the first symbol that is neither the fixed type nor a wild. For
				// example, A W A B counts three cells.
				if (_WonType != ESymbolTypeBookOfEgypt.ST_INVALID && _WonType != _NextType && _NextType != ESymbolTypeBookOfEgypt.ST_WILD)
				{
					break;
				}

				if (_NextType != ESymbolTypeBookOfEgypt.ST_WILD)
				{
					_WonType = _NextType;
					_TestSymbol = _NextSymbol;
				}

				_IconsCount.Add(_OtherCellIndex);
				_AnimatedIcons.Add(_NextSymbol);

				if (_NextType == ESymbolTypeBookOfEgypt.ST_WILD && _SpecialIconsCount.Count == j)
				{
					_SpecialIconsCount.Add(_OtherCellIndex);
					_SpecialIcons.Add(_NextSymbol);
				}

			}

			int _IconsSum = _IconsCount.Count;
			int _MinSymbolsForWin = _TestSymbol.GetMinSize();

			int _ScatterSum = _SpecialIconsCount.Count;
			int _MinScatterForWin = ReelsCount;
			if (_ScatterSum != 0)
			{
				_MinScatterForWin = _SpecialIcons[0].GetMinSize();
			}

			// A line pays if either the normal match or the leading-wild run reaches its minimum
			// length.
			if (_IconsSum < _MinSymbolsForWin && _ScatterSum < _MinScatterForWin)
			{
				continue;
			}
			
			// Normal line wins pay cost times bet. Wild-run wins also multiply by the active line
			// count, so with cost 2, bet 5 and 10 lines the special win is 100 against a normal
			// 10. The larger amount is used, and a tie goes to the special branch.
			int _CommonIconsWonSum = _TestSymbol.GetCost(_IconsSum) * GetBet();
			int _SpecialIconsWonSum = 0;
			if (_ScatterSum != 0)
			{
				_SpecialIconsWonSum = _SpecialIcons[0].GetCost(_ScatterSum) * GetBet() * m_ActivePayLinesCount;
			}

			if (_CommonIconsWonSum > _SpecialIconsWonSum)
			{
				float _ShowTime = WonEffectTime;
				EWonType _EffectType = EWonType.WT_BASE;
				AudioClip _IconAudioClip = IconsWonShort[(int)_WonType];
				if (_IconsSum >= ExtraWonEffectIconCount)
				{
					_ShowTime = ExtraWonEffectTime;
					_EffectType = EWonType.WT_EXTRA;
					_IconAudioClip = IconsWonLong[(int)_WonType];
				}

                SetGreyscaleIconMode();
                foreach (var _Icon in _AnimatedIcons)
				{
					_Icon.ShowWonEffect(_EffectType);
				}

				m_WonLines.Add(new CWonLineBookOfEgypt(
					_CommonIconsWonSum,
					m_PayLines[i],
					_IconsCount,
					_AnimatedIcons,
					_ShowTime,
					_EffectType,
					m_Audio,
					_IconAudioClip
					));
				m_WinSum = (ObscuredInt)(m_WinSum + _CommonIconsWonSum);
			}
            else
            {
                SetGreyscaleIconMode();
                foreach (var _Icon in _AnimatedIcons)
                {
                    _Icon.ShowWonEffect(EWonType.WT_BASE);
                }

                m_WonLines.Add(new CWonLineBookOfEgypt(
                    _SpecialIconsWonSum,
                    m_PayLines[i],
                    _SpecialIconsCount,
                    _SpecialIcons,
                    WonEffectTime,
                    EWonType.WT_BASE,
                    m_Audio,
                    IconsWonShort[0]
                    ));
                m_WinSum = (ObscuredInt)(m_WinSum + _SpecialIconsWonSum);
            }
        }

		// Scans the whole grid for wilds regardless of lines; k ends as their total. If it reaches
		// the symbol's minimum, a scatter win paying cost(k) times bet times lines is appended
		// last, which HideWonEffect relies on to trigger bonus spins.
		List<Vector2> _SpecialIconsCoordArr = new List<Vector2>();
		List<int> _SpecialIconsCountArr = new List<int>();
		List<CSymbolBookOfEgypt> _SpecialIconsArr = new List<CSymbolBookOfEgypt>();
		int k = 0;
		for (int i = 0; i < ReelsCount; i++)
        {
			for (int j = 0; j < SymbolsCount; j++)
            {
				CSymbolBookOfEgypt _Symbol = m_Symbols[i, j];
				if (_Symbol.GetSymbolType() != ESymbolTypeBookOfEgypt.ST_WILD)
				{
					continue;
				}

				_SpecialIconsCoordArr.Add(new Vector2(i, j));
				_SpecialIconsArr.Add(_Symbol);
				_SpecialIconsCountArr.Add(k++);
			}
        }

		if (_SpecialIconsArr.Count > 0 && _SpecialIconsArr[0].GetMinSize() <= k)
		{
			SetGreyscaleIconMode();
			CPayLine _PayLine = CreateScatterLine(_SpecialIconsCoordArr);
			int _ScatterIconWon = _SpecialIconsArr[0].GetCost(k) * GetBet() * m_ActivePayLinesCount;

			m_WonLines.Add(new CWonLineBookOfEgypt(
				_ScatterIconWon,
				_PayLine,
				_SpecialIconsCountArr,
				_SpecialIconsArr,
				ScatterEffectTime,
				EWonType.WT_SCATTER,
				m_Audio,
				IconsWonScatter
				));
			m_WinSum = (ObscuredInt)(m_WinSum + _ScatterIconWon);

			TakeButton.interactable = false;
			RiskButton.interactable = false;
		}

		WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);
		SavePlayerStates();

		// A failed credit check has already shown game over, so nothing else runs.
		if (!m_IsTournamentActive && !CheckCredits())
		{
			return;
		}

		if (m_IsBonusGameActive)
		{
			m_BonusGame.SetWinText(m_WinSum);
		}

		// Without wins, the next step is the bonus expansion pass, an automatic bank and respin,
		// or waiting for a manual spin.
		if (m_WonLines.Count == 0 && !CheckTournamentsGame())
		{
			return;
		}

		if (!m_IsAutoSpin)
		{
			SpinButton.interactable = true;
			AutoButton.gameObject.SetActive(false);
		}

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
			float _dT = CheckBonusGameIcon();
			StartCoroutine(DelayAction(_dT, () => { OnBonusEffectFinished(); }));
		}
		else if (m_IsAutoSpin)
		{
			TakeWin();
			StartCoroutine(DelayAction(AutoSpinTimeout, () => { StartSpin(); }));
		}
	}
    
    /// <summary>
    /// Greys out the whole grid only before the first won line is added, so later lines do not
    /// repeat it.
    /// </summary>
    private void SetGreyscaleIconMode()
    {
        if(m_CheatEffectType == EEffectType.ET_Grayscale && m_WonLines.Count == 0)
        {
            foreach (CSymbolBookOfEgypt _Symbol in m_Symbols)
            {
                if (_Symbol != null)
                {
                    _Symbol.SetGrayScaleMode();
				}
            }
        }
    }

	/// <summary>
	/// Pauses the bonus background music while win effects play; HideWonEffect resumes it after a
	/// full pass.
	/// </summary>
	private void ShowAllWonEffects()
	{
		m_IsWonEffectEnabled = true;
		m_WonEffectTime = 0;
		m_WonLinesIndex = 0;

		if (m_IsBonusGameActive)
		{
			m_BonusBackAudio.Pause();
		}

		ShowWonEffect();
	}

	private void HideAllWonEffects()
    {
        if (m_Audio.isPlaying)
		{
			m_Audio.Stop();
		}

		foreach (var _Line in m_PayLines)
        {
			_Line.HideOutLines();
			_Line.SetLabelBaseColor();
		}

		foreach (var _Symbol in m_Symbols)
		{
			if (_Symbol != null)
			{
				_Symbol.SetBaseColor();
				_Symbol.HideWonEffect();
			}
		}
	}

	/// <summary>
	/// The first pass shows each line for its own time (2, 4 or 6 s); later passes use 1 s per
	/// line. Scatter lines clear per-symbol effects first so only the scatter icons animate.
	/// </summary>
	private void ShowWonEffect()
	{
		SetDarkColor();
        CWonLineBookOfEgypt _WonLine = m_WonLines[m_WonLinesIndex];
		m_EffectTimeout = m_IsWonEffectShowFirstTime ? _WonLine.GetShowTime() : WonEffectShowSecondTime;

		if (_WonLine.IsScatter())
		{
			foreach (var _Symbol in m_Symbols)
			{
				_Symbol.HideWonEffect();
			}
		}

		_WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
	}

	/// <summary>
	/// Moves to the next won line. After the last one it decides what follows: a scatter win grants
	/// or adds BonusSpinCount free spins, a bonus game runs the expansion pass, auto-spin banks and
	/// respins, and otherwise the cycle repeats, starting the Take/Risk flashing after the first
	/// full pass.
	/// </summary>
	private void HideWonEffect()
	{
		m_WonEffectTime = 0;

		bool _IsScatter = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);
		m_WonLinesIndex++;

		if (m_WonLinesIndex < m_WonLines.Count)
		{
			ShowWonEffect();
			return;
		}

		m_IsWonEffectEnabled = false;
		bool _WasFirstShow = m_IsWonEffectShowFirstTime;
		m_IsWonEffectShowFirstTime = false;

		m_WonLinesIndex = 0;
		foreach (var _Line in m_PayLines)
		{
			_Line.HideOutLines();
			_Line.SetLabelBaseColor();
		}

		if (m_IsBonusGameActive)
        {
			m_BonusBackAudio.Play();
		}
		
		// The scatter line is always the last entry in m_WonLines, so the last line being scatter
		// means a scatter win occurred.
		if (_IsScatter)
        {
			SetDarkColor();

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

			m_IsBonusGameActive = true;
			SavePlayerStates();
		}
		else if (m_IsBonusGameActive)
        {
			float _dT = CheckBonusGameIcon();
			StartCoroutine(DelayAction(_dT, () => { OnBonusEffectFinished(); }));
		}
		else if (m_IsAutoSpin)
		{
			TakeWin();

			if (!CheckTournamentsGame())
            {
				return;
            }
			
			StartCoroutine(DelayAction(AutoSpinTimeout, () => { StartSpin(); }));
		}
        else
        {
			ShowAllWonEffects();

			if (_WasFirstShow)
            {
				PlayWaitingTakeWon();
            }
        }
	}

	private void SetDarkColor()
    {
		if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
			foreach (var _Symbol in m_Symbols)
			{
				_Symbol.SetDarkColor();
			}
		}

		foreach (var _Line in m_PayLines)
		{
			_Line.SetLabelDarkColor();
		}
	}

	/// <summary>
	/// Shows the bonus summary and leaves the accumulated win waiting for take or risk.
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
	/// Runs the callback after the delay on this component. All timed steps here rely on it, so
	/// they run in the order their delays sort.
	/// </summary>
	private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}

	/// <summary>
	/// Expands the bonus symbol over every reel that shows it, then pays each active line and
	/// returns the total animation time callers must wait. Only distinct reels are counted, so two
	/// bonus icons on one reel count once. For example, 3 reels with one icon each on 3 rows need 6
	/// conversions of 0.25 s, and with 10 lines the result is 1.5 + 10×0.3 + 0.3 = 4.8 s.
	/// </summary>
	private float CheckBonusGameIcon()
    {
		HideAllWonEffects();
		List<Vector2> _BonusIconsCoordArr = new List<Vector2>();
		List<int> _BonusIconsCountArr = new List<int>();
		List<CSymbolBookOfEgypt> _BonusIconsArr = new List<CSymbolBookOfEgypt>();

		for (int i = 0; i < ReelsCount; i++)
		{
			for (int j = 0; j < SymbolsCount; j++)
			{
				CSymbolBookOfEgypt _Symbol = m_Symbols[i, j];
                if (_Symbol.GetSymbolType() != GetBonusIconType())
                {
                    continue;
                }
				_BonusIconsArr.Add(_Symbol);
				if (_BonusIconsCountArr.Contains(i))
				{
					continue;
				}
				_BonusIconsCoordArr.Add(new Vector2(i, j));
				_BonusIconsCountArr.Add(i);
			}
		}

		int _BonusIconSum = _BonusIconsCountArr.Count;
		
		// Returns 0 when no bonus type is present or too few reels show it, so callers continue at
		// once.
		if (_BonusIconSum == 0 || _BonusIconSum < _BonusIconsArr[0].GetMinSize())
        {
			return 0;
        }

		foreach (var _Symbol in m_Symbols)
		{
			_Symbol.HideWonEffect();
		}
        if(m_CheatEffectType == EEffectType.ET_Grayscale)
        {
	        foreach(var _Icon in _BonusIconsArr)
	        {
	            _Icon.SetDefaultMode();
	        }
        }

        RuntimeAnimatorController BonusAnimatorController = _BonusIconsArr[0].GetAnimatorController();

        float _AllTimeDelay = 0;
        for (int i = 0; i < ReelsCount; i++)
        {
	        for (int j = 0; j < SymbolsCount; j++)
	        {
				CSymbolBookOfEgypt Icon = m_Symbols[i, j];
				if (Icon.GetSymbolType() == GetBonusIconType())
					continue;
					
				// The delay argument is read when the coroutine starts, so every non-bonus cell
				// greys out at time 0.
				StartCoroutine(DelayAction(_AllTimeDelay, 
						() => 
						{
							Icon.SetGrayScaleMode();
						}
						));
			}
		}
		
		// Rows are converted from the top index down, each one a further BonusSetingIconTimeout
		// after the previous, with its own sound.
		foreach (var _Coords in _BonusIconsCoordArr)
        {
			for (int j = SymbolsCount - 1; j >= 0; j--)
			{
				CSymbolBookOfEgypt Icon = m_Symbols[(int)_Coords.x, j];
				if (Icon.GetSymbolType() == GetBonusIconType())
					continue;

				_AllTimeDelay += BonusSetingIconTimeout;

				StartCoroutine(DelayAction(_AllTimeDelay, 
						() => 
						{
							Icon.SetDefaultMode();
						}
						));

				StartCoroutine(DelayAction(_AllTimeDelay, 
						() => 
						{
							Icon.SetBonusAnimatorController(BonusAnimatorController);
						}
						));

				StartCoroutine(DelayAction(_AllTimeDelay, 
						()	=>
						{
							m_Audio.PlayOneShot(IconsSetBonus);
						}
						));
			}
		}

		List<CWonLineBookOfEgypt> _WonBonusArr = new List<CWonLineBookOfEgypt>();
		// Every active line is credited the same amount, cost of the reel count times bet.
		int _BonusIconWonOnLine = _BonusIconsArr[0].GetCost(_BonusIconSum) * GetBet();
        List<CSymbolBookOfEgypt> _AllBonusIcons = new List<CSymbolBookOfEgypt>();
        
		for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
			Vector2[] _Cells = PayLinesConfig.GetLineCells(i);
			List<CSymbolBookOfEgypt> _AnimatedIcons = new List<CSymbolBookOfEgypt>();
			
			for (int j = 0; j < _BonusIconsCoordArr.Count; j++)
            {
				for (int k = 0; k < _Cells.Length; k++)
                {
					Vector2 _BonusCoord = _BonusIconsCoordArr[j];
					if (_BonusCoord.x != _Cells[k].x)
						continue;
						
					CSymbolBookOfEgypt _BonusIcon = m_Symbols[(int)_Cells[k].x, (int)_Cells[k].y];
						
					_AnimatedIcons.Add(_BonusIcon);
					_AllBonusIcons.Add(_BonusIcon);
				}
			}

			_WonBonusArr.Add(new CWonLineBookOfEgypt(
				_BonusIconWonOnLine,
				m_PayLines[i],
				_BonusIconsCountArr,
				_AnimatedIcons,
				0,
				EWonType.WT_BONUS,
				m_Audio,
				IconsWonBonus
				));
		}

		for (int i = 0; i < _AllBonusIcons.Count; i++)
		{
			CSymbolBookOfEgypt SpecialIcon = _AllBonusIcons[i];
			StartCoroutine(DelayAction(_AllTimeDelay + BonusPlayEffectTimeout, 
						() => 
						{
							SpecialIcon.ShowWonEffect(EWonType.WT_BONUS);
						}
						));
		}

		// Lines are shown one after another, each BonusPlayEffectTimeout apart, and each adds its
		// win to m_WinSum when it appears.
		for (int i = 0; i < _WonBonusArr.Count; i++)
		{
			CWonLineBookOfEgypt Line = _WonBonusArr[i];
			
			_AllTimeDelay += BonusPlayEffectTimeout;
			
			StartCoroutine(DelayAction(_AllTimeDelay, 
						() => 
						{
							SetDarkColor();
						}
						));

			StartCoroutine(DelayAction(_AllTimeDelay, 
						() => 
						{
							Line.ShowWonEffect(false);

							m_WinSum = (ObscuredInt)(m_WinSum + _BonusIconWonOnLine);
							WinText.text = m_WinSum.ToString();
							SetTournamentsWin(m_WinSum);
							m_BonusGame.SetWinText(m_WinSum);
						}
						));

			StartCoroutine(DelayAction(_AllTimeDelay + BonusPlayEffectTimeout, 
						() => 
						{
							Line.HideWonEffect(false);
						}
						));
		}

		_AllTimeDelay += BonusPlayEffectTimeout;
		StartCoroutine(DelayAction(_AllTimeDelay, 
						() => 
						{
							HideAllWonEffects();
						}
						));

		SavePlayerStates();

		return _AllTimeDelay;
    }
    
    /// <summary>
    /// Spends the remaining bonus spins, or ends the bonus when none are left.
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

	/// <summary>
	/// Stopping only the stored re-run coroutine keeps two flashing loops from stacking. Step
	/// coroutines already scheduled still run.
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
	/// Toggles the Take and Risk sprites four times per PlayWaitingEffectTime, for example every
	/// 0.5 s for 2 s: Take lit at steps 0 and 2, Risk lit at steps 1 and 3. It then re-schedules
	/// itself while waiting stays enabled.
	/// </summary>
	private void PlayWaitingEffect()
    {
        if (!m_IsWaitingEnabled)
        {
            return;
        }

		float _DelayTime = 0;
		int _StepCount = 4;
		for (int i = 0; i < _StepCount; i++)
        {
			_DelayTime = PlayWaitingEffectTime / _StepCount * i;
			bool IsTakeEnabled = i % 2 == 0;
			StartCoroutine(DelayAction(_DelayTime,
				() =>
				{
					SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
				}
				));
        }

		m_Audio.PlayOneShot(WaitingTakeWon);

		m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime,
			() =>
			{
				PlayWaitingEffect();
			}
			));
	}

	/// <summary>
	/// Sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite ignores calls
	/// once waiting is off.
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

		TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
		RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
	}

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
        {
			m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
        }
	}

	
	/// <summary>
	/// Tournament mode starts from DefaultCredits at bet index 0 with the tournament's own bet, and
	/// takes its win and bonus state from the current tournament data.
	/// </summary>
	private void LoadPlayerStates()
	{
		m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");
		if (!m_IsTournamentActive)
		{
			m_Credits = ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex") ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
			m_WinSum = ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0;
			m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
			m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : -1;
			m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount") ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
        }
        else
        {
			CCurrentTournamentData _Data = UserManager.Instance.GetCurrentTournament();
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;
			m_TournamentBet = _Data.m_Bet;
			m_WinSum = _Data.m_WinSum;
			m_IsBonusGameActive = _Data.m_IsBonusGameActive;
			m_BonusIconType = _Data.m_BonusIconType;
			m_BonusSpinCount = _Data.m_BonusSpinCount;
			m_TournamentGame.LoadPlayerStates(_Data.m_ID, _Data.m_Score, _Data.m_SpinCount, _Data.m_TimeLeft);
        }
	}

	/// <summary>
	/// Shows at most one video per finished bonus game, and clears the flag even when no ads system
	/// is set.
	/// </summary>
	private void TryShowVideoAds()
	{
		if (!m_WasBonusGamePlaing)
			return;

		m_WasBonusGamePlaing = false;

		if (m_AdsSystem != null)
		{
			m_AdsSystem.ShowVideo();
        }
	}

	/// <summary>
	/// A successful call resets the timer, so a second click within ButtonDisabledTime (0.3 s) is
	/// rejected.
	/// </summary>
	private bool IsButtonClickEnabled()
    {
		if (m_ButtonDisabledTimeout < ButtonDisabledTime)
		{
			return false;
        }

		m_ButtonDisabledTimeout = 0;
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
	/// Ends a tournament only outside bonus games; it also stops auto-spin so no further spin is
	/// scheduled.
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
	/// Defers the end while the last check's won lines are still listed (they stay until the next
	/// check clears them), while reels spin, or during a bonus game.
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
