/*
 * Runs one slot machine scene: it loads saved or tournament state, spins the base or bonus reel
 * set, scores the stopped grid, and moves the winnings between a pending win sum and the credits.
 * A spin starts in StartSpin and each reel reports back symbol by symbol through OnSymbolFinished
 * and OnSymbolStopped. When the last symbol stops, CheckPayLines builds the list of won lines, and
 * Update steps through them one at a time via HideWonEffect. That step then ends the round, starts
 * auto spin, opens the bonus panel or waits for Take or Risk. Most state changes are written out
 * through SavePlayerStates so a restart resumes mid-bonus or with an untaken win.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineSilverFox : CSlotMachineBase
{
	/// <summary>
	/// Sets the direction used both for the reel start order in StartSpin and for reading each pay
	/// line in CheckPayLines; anything other than LeftToRight reads from the last cell backwards.
	/// </summary>
	public ECheckPayLinesType				CheckType;
	/// <summary>
	/// Starting credits, used when no saved credits exist and always in tournament mode.
	/// </summary>
	public int								DefaultCredits				= 1000;
	/// <summary>
	/// Bet index used only when no saved bet index exists.
	/// </summary>
	public int								DefaultBetIndex;
	public CReelSilverFox[]					BaseReel;
	public CReelSilverFox[]					BonusReel;
	public float							SpinSpeed					= 0.5f;
	public float							SpinTime					= 2.0f;
	public float							ScatterSpinSpeed			= 0.7f;
	public float							ScatterSpinTime				= 1.5f;
	/// <summary>
	/// RandMin and RandMax are replaced in Start with values from UserManager, so these inspector
	/// values only matter before Start runs. They feed the int overload of Random.Range, whose
	/// upper bound is exclusive.
	/// </summary>
	public int								RandMin						= -5;
	public int								RandMax						= +5;
	/// <summary>
	/// Percent chance, per reel, that a bonus spin keeps its random offset unchanged; otherwise the
	/// offset is replaced by one that avoids a scatter. Also overwritten from UserManager in Start.
	/// </summary>
	public int								ChanceGetScatterInBonusGame	= 2;
	/// <summary>
	/// Stagger between reel starts, multiplied by the reel's position in spin order.
	/// </summary>
	public float							ReelDelayTime				= 0.4f;
	/// <summary>
	/// Seconds a manual spin runs before Update reveals the stop spin button.
	/// </summary>
	public float							ShowStopSpinButtonTimeOut	= 1.6f;
	/// <summary>
	/// Free spins granted when a scatter win finishes showing; added to any remaining count during
	/// a bonus game.
	/// </summary>
	public int								BonusSpinCount				= 10;
	public float							BonusSetingIconTimeout		= 0.25f;
	public float							BonusPlayEffectTimeout		= 0.3f;
	/// <summary>
	/// Pause after a finished auto spin round before the next StartSpin.
	/// </summary>
	public float							AutoSpinTimeout				= 0.5f;
	public float							ExitTimeout					= 1.0f;
	public CPayLine							PayLineBase					= null;
	public CPayLineConfig					PayLinesConfig				= null;
	public CMenuInfo						m_MenuInfo					= null;
	public Image							BaseUIPanelImage			= null;
	public TextMeshProUGUI					LinesText					= null;
	public TextMeshProUGUI					CreditsText					= null;
	public TextMeshProUGUI					BetText						= null;
	public TextMeshProUGUI					BetLineText					= null;
	public TextMeshProUGUI					WinText						= null;
	public Button							InfoButton					= null;
	public Button							AutoButton					= null;
	public Button							StopAutoButton				= null;
	public Button							RiskButton					= null;
	public Button							CloseRiskButton				= null;
	public Button							DecBetLineButton			= null;
	public Button							IncBetLineButton			= null;
	public Button							DecLinesButton				= null;
	public Button							IncLinesButton				= null;
	public Button							TakeButton					= null;
	public Button							SpinButton					= null;
	public Button							StopSpinButton				= null;
	public Sprite							TakeButtonEnabledSprite		= null;
	public Sprite							TakeButtonDisabledSprite	= null;
	public Sprite							RiskButtonEnabledSprite		= null;
	public Sprite							RiskButtonDisabledSprite	= null;
	/// <summary>
	/// Bet per line for each bet index; the total bet is the chosen entry times the active line
	/// count.
	/// </summary>
	public int[]							BetLineConfig				= null;

	public CBonusGameSilverFox				m_BonusGame					= null;
	public CRiskGameSilverFox				m_RiskGame					= null;
	public AudioClip						ReelSpin					= null;
	public AudioClip						ReelSpinBonus				= null;
	public AudioClip						ReelStop					= null;
	public AudioClip						AutoStart					= null;
	public AudioClip						AutoStop					= null;
	public AudioClip						BackClose					= null;
	public AudioClip						Bet							= null;
	public AudioClip						InfoClose					= null;
	public AudioClip						InfoNext					= null;
	public AudioClip						Lines						= null;
	public AudioClip						TakeWon						= null;
	public GameObject						ButtonsAudio				= null;
	/// <summary>
	/// Reel stop clips indexed by the running scatter count minus one, so it needs at least as many
	/// entries as scatters that can land.
	/// </summary>
	public List<AudioClip>					Scatters					= null;
	/// <summary>
	/// These three lists are indexed by the symbol type's integer value, so their order must follow
	/// the symbol enum.
	/// </summary>
	public List<AudioClip>					IconsWonShort				= null;
	public List<AudioClip>					IconsWonMiddle				= null;
	public List<AudioClip>					IconsWonLong				= null;
	public AudioClip						IconsWonScatter				= null;
	public AudioClip						IconsWonScatterLong			= null;
	public AudioClip						RiskWon						= null;
	public AudioClip						RiskLost					= null;
	public AudioClip						WaitingTakeWon				= null;
	public GameObject						BonusBackgroundGroup		= null;
	public CAdsSystem						m_AdsSystem					= null;
	public GameObject						DebugPanel					= null;

	/// <summary>
	/// World size of one grid cell, used by CoordToPos and by the label offset step.
	/// </summary>
	public static Vector2					CellSize					= new Vector2(1.4f, 1.28f);
	/// <summary>
	/// Number of label slots a cell height is divided into for stacking pay line labels.
	/// </summary>
	public static int						LabelOnSymbol				= 5;
	/// <summary>
	/// Runs longer than ShortWonEffectIconCount and shorter than ExtraWonEffectIconCount get the
	/// middle clip; runs at or above ExtraWonEffectIconCount get the long clip and extra effect.
	/// With 2 and 5, that gives 3 or 4 icons for middle and 5 or more for long.
	/// </summary>
	private int								ShortWonEffectIconCount		= 2;
	private int								ExtraWonEffectIconCount		= 5;
	private float							ButtonDisabledTime			= 0.3f;
	/// <summary>
	/// Display time per won line on every pass after the first; the first pass uses each line's own
	/// show time.
	/// </summary>
	private float							WonEffectShowSecondTime		= 1.0f;
	private float							WonEffectTime				= 2.0f;
	private float							ExtraWonEffectTime			= 4.0f;
	private float							ScatterEffectTime			= 6.0f;
	/// <summary>
	/// True while won lines are shown for the first time after a spin; HideWonEffect clears it
	/// after one full pass.
	/// </summary>
	private bool							m_IsWonEffectShowFirstTime	= true;

	/// <summary>
	/// Points at either m_Reels_Base or m_Reels_Bonus, as chosen by SetCurrentReel; all spin logic
	/// goes through this alias.
	/// </summary>
	private CReelSilverFox[]				m_Reels;
	private CReelSilverFox[]				m_Reels_Base;
	private CReelSilverFox[]				m_Reels_Bonus;
	private CPayLine[]						m_PayLines;
	private CSymbolSilverFox[,]				m_Symbols;
	/// <summary>
	/// Credits exclude the pending win in m_WinSum until TakeWin, or Init on load, moves it across.
	/// </summary>
	private ObscuredInt						m_Credits					= 0;
	private ObscuredInt						m_BetLineIndex				= 0;
	private ObscuredInt						m_ActivePayLinesCount		= 0;
	private ObscuredInt						m_WinSum					= 0;
	private ObscuredBool					m_IsBonusGameActive			= false;
	/// <summary>
	/// Holds an ESymbolTypeSilverFox value stored as int so it can be saved with SetInt.
	/// </summary>
	private ObscuredInt						m_BonusIconType				= (int)ESymbolTypeSilverFox.ST_INVALID;
	private ObscuredInt						m_BonusSpinCount			= 0;
	/// <summary>
	/// Symbols still moving in the current spin: the sum of what each reel's StartSpin returned,
	/// counted down in OnSymbolStopped. A value above zero means a spin is in progress.
	/// </summary>
	private int								m_SpinedSymbolsCount;
	/// <summary>
	/// Per reel, how many visible symbols have landed this spin; reset in StartSpin and compared
	/// with SymbolsCount in OnSymbolFinished.
	/// </summary>
	private int[]							m_SpinedReels;
	/// <summary>
	/// Per row counters that hand out successive label positions; see GetLeftLabelPositionYOffset.
	/// </summary>
	private int[]							m_LeftLabelPositionYOffsets;
	private int[]							m_RightLabelPositionYOffsets;
	/// <summary>
	/// Won lines found by the last CheckPayLines, played in order by Update and HideWonEffect.
	/// </summary>
	private List<CWonLineSilverFox>			m_WonLines;
	/// <summary>
	/// Index of the won line currently on show.
	/// </summary>
	private int								m_WonLinesIndex;
	private bool							m_IsWonEffectEnabled;
	/// <summary>
	/// Time since the last accepted button press; IsButtonClickEnabled resets it and Update grows
	/// it.
	/// </summary>
	private float							m_ButtonDisabledTimeout;
	private float							m_WonEffectTime;
	private float							m_EffectTimeout;
	/// <summary>
	/// Set at the start of a manual spin so Update can reveal the stop button after a delay.
	/// </summary>
	private bool							m_CanShowStopSpinButton;
	private float							m_ShowStopSpinButtonTime;
	private bool							m_IsAutoSpin				= false;
	private bool							m_WasBonusGamePlaing		= false;
	private bool							m_IsRiskGameActive			= false;
	private int								m_ScatterCount				= 0;
	/// <summary>
	/// Allows the scatter speed-up in OnSymbolFinished only once per spin, and not after StopSpin.
	/// </summary>
	private bool							m_CanContinueSpin			= false;
	/// <summary>
	/// While true, the waiting cycle keeps toggling the Take and Risk sprites;
	/// SetTakeRiskButtonSprite ignores calls once it is false.
	/// </summary>
	private bool							m_IsWaitingEnabled			= false;
	/// <summary>
	/// The repeating waiting cycle's coroutine, kept so PlayWaitingTakeWon can stop a cycle before
	/// starting another.
	/// </summary>
	private Coroutine						m_WaitingCoroutine;
	private float							PlayWaitingEffectTime		= 2.0f;
	/// <summary>
	/// When set to grayscale, losing symbols are greyed and darkened during win display; other
	/// values skip symbol darkening.
	/// </summary>
	private EEffectType						m_CheatEffectType			= EEffectType.ET_Grayscale;
	public ObscuredBool						m_IsTournamentActive		= false;
	/// <summary>
	/// Fixed per line bet used in tournament mode instead of BetLineConfig; loaded from the current
	/// tournament data.
	/// </summary>
	private int								m_TournamentBet				= 10;
	private AudioSource						m_Audio;
	private AudioSource						m_BonusBackAudio;
	[HideInInspector]
	public AudioSource						m_ButtonsAudio;
	public CTournamentGame					m_TournamentGame			= null;

    /// <summary>
    /// Runs once: it shows banners, sets up the cameras and audio sources, pulls spin tuning values
    /// from UserManager, then loads state and calls Init. LoadPlayerStates must come before Init
    /// because Init relies on the loaded bonus, line and bet values.
    /// </summary>
    private void Start()
	{
        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowBanners();
        }

        // set fps
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // A low frame rate is used while the scene is being set up; Init raises it again at its
        // end.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 10;

        // set aspect
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
		GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
		GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
		GameObject.Find("UICamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;

		// init vars
		m_Audio = GetComponent<AudioSource>();
		m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
		m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

		// Server-side tuning overrides the inspector values before any reel is offset.
		RandMin = UserManager.Instance.SlotSpinRandMin;
		RandMax = UserManager.Instance.SlotSpinRandMax;
		ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;

		LoadPlayerStates();
		Init();
	}
	/// <summary>
	/// Builds lines, reels and the symbol grid, then the subsystems, then restores any interrupted
	/// state. InitSymbols must run before StartSpin here, because StartSpin's HideAllWonEffects
	/// walks m_Symbols.
	/// </summary>
	private void Init()
	{
		// InitReels reads m_IsBonusGameActive to choose the visible reel set, so the loaded state
		// decides which reels appear.
		InitPayLines();
		InitReels();
		InitSymbols();

		// Init additional systems
		m_BonusGame.Init(this);
		m_RiskGame.Init(this);
		m_TournamentGame.Init(this);
		m_MenuInfo.Init(this);

		// Update menus
		SetBaseGameControlsVisible(!m_IsTournamentActive);

		// A saved active bonus resumes immediately with a spin. A saved bonus flag with no spins
		// left is treated as bad data and drops back to the base reels.
		if (m_IsBonusGameActive)
		{
			if (m_BonusSpinCount > 0)
			{
				m_BonusGame.LoadGame();
				StartSpin();
			}
			else
			{
				// Some error in save file
				m_IsBonusGameActive = false;
				SetCurrentReel(false);
			}
		}

		if(m_IsTournamentActive)
		{
			m_TournamentGame.StartGame();
		}

		// An untaken win from the last session is credited on load, unless a bonus game is still
		// running and will keep adding to it.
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

		// Created after the possible StartSpin above, which is why HideAllWonEffects checks
		// m_WonLines for null.
		m_WonLines		= new List<CWonLineSilverFox>();
		m_IsAutoSpin	= false;
		m_ScatterCount	= 0;

        // set fps
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    /// <summary>
    /// Drives three timers each frame: the button press cooldown, the delayed stop spin button, and
    /// the won line display time. The last one calls HideWonEffect to move to the next line.
    /// </summary>
    private void Update()
	{
		// Wait disable block
		if (m_ButtonDisabledTimeout < ButtonDisabledTime)
		{
			// Stops growing once it reaches the threshold, so it cannot overflow between clicks.
			m_ButtonDisabledTimeout += Time.deltaTime;
		}

		if(m_CanShowStopSpinButton)
		{
			m_ShowStopSpinButtonTime += Time.deltaTime;

			if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
			{
				// Show stop spin button
				StopSpinButton.gameObject.SetActive(true);
				m_ShowStopSpinButtonTime = 0.0f;
				m_CanShowStopSpinButton = false;
			}
		}

		// Nothing below runs unless a won line is being shown.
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
	/// Begins one spin. It pays for it (credits in base mode, a free spin in bonus mode, the
	/// tournament's own accounting otherwise), locks the spin button and starts each reel with a
	/// random offset. Results arrive later through OnSymbolFinished and OnSymbolStopped.
	/// </summary>
	public void StartSpin()
	{
		m_ScatterCount			= 0;
		m_CanContinueSpin		= true;
		m_IsWonEffectEnabled	= false;
		m_WonLinesIndex			= 0;

		// Hide win animations
		HideAllWonEffects();

		// Bonus spins cost nothing; the remaining count is decremented before the spin, so it
		// reaches 0 on the last free spin.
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
			// Total stake is bet per line times active lines; for example a bet of 2 on 10 lines
			// removes 20 credits.
			m_Credits -= GetBet() * m_ActivePayLinesCount;
			CreditsText.text = m_Credits.ToString();
			m_WasBonusGamePlaing = false;
		}

		// Disable spin button
		SpinButton.interactable = false;

		// Only on non auto spin & non bonus mode show stop spin button
		if(!m_IsAutoSpin && !m_IsBonusGameActive)
		{
			// The stop button itself is revealed by Update after ShowStopSpinButtonTimeOut.
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0.0f;

			// Show auto spin button
			AutoButton.gameObject.SetActive(true);
		}

		m_SpinedSymbolsCount = 0;

		for(int i = 0, reelNum = m_Reels.Length; i < reelNum; i++)
		{
			// For right-to-left checking, reels start from the last one, so the start delay
			// follows reading order.
			int reelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? i : (reelNum - 1 - i);
			// Random.Range with ints excludes the upper bound, so the defaults give offsets from
			// -5 to 4.
			int reelOffset = UnityEngine.Random.Range(RandMin, RandMax);

			if (m_IsBonusGameActive)
			{
				// A roll of 0 to 99 at or above the chance strips scatters from that reel's
				// result; with a chance of 2, about 2 rolls in 100 keep the offset as is.
				if (Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
				{
					reelOffset = m_Reels[reelIndex].GetSpinOffsetWithoutScatter(reelOffset);
				}
			}

			// Reel i in spin order starts ReelDelayTime * i seconds late, for example 0, 0.4, 0.8
			// and so on.
			m_SpinedSymbolsCount += m_Reels[reelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, reelOffset);
			m_SpinedReels[i] = 0;
		}

		UpdateBetLineControls();
		SavePlayerStates();

		// Bonus spins skip the base spin sound.
		if(!m_IsBonusGameActive)
		m_Audio.PlayOneShot(ReelSpin);
	}
	/// <summary>
	/// Ends the spin early: it stops audio, hides the stop button and asks every reel to stop.
	/// Clearing m_CanContinueSpin prevents a scatter speed-up from starting afterwards. Scoring
	/// still happens through OnSymbolStopped.
	/// </summary>
	public void StopSpin()
	{
		m_Audio.Stop();

		// Hide stop spin button
		StopSpinButton.gameObject.SetActive(false);
		m_CanShowStopSpinButton = false;

		m_CanContinueSpin = false;

		foreach (CReelSilverFox reel in m_Reels)
		{
			reel.StopSpin();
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
		return CSlotMachineBase.ReelsCount;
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
	/// In tournament mode every index gives the same tournament bet, so bet controls have no effect
	/// on the stake.
	/// </summary>
	public int GetBetByIndex(int BetIndex)
	{
		// If tournament is active, get bet from tournament conditions
		return (!m_IsTournamentActive) ? BetLineConfig[BetIndex] : m_TournamentBet;
	}
	public override bool IsBonusGameActive()
	{
		return m_IsBonusGameActive;
	}
	public void SetBonusIconType(ESymbolTypeSilverFox _BonusType)
	{
		m_BonusIconType = (int)_BonusType;
	}
	public ESymbolTypeSilverFox GetBonusIconType()
	{
		return (ESymbolTypeSilverFox)(int)m_BonusIconType;
	}
	public int GetBonusSpinCount()
	{
		return m_BonusSpinCount;
	}

	/// <summary>
	/// Both reel sets are initialised and parented to the machine, and each gets a random starting
	/// offset. SetCurrentReel then picks the active set and hides the other set's symbols.
	/// </summary>
	private void InitReels()
	{
		m_Reels_Base = new CReelSilverFox[CSlotMachineBase.ReelsCount];
		m_Reels_Bonus = new CReelSilverFox[CSlotMachineBase.ReelsCount];
		m_SpinedReels = new int[CSlotMachineBase.ReelsCount];

		// Init Base Reels
		for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
		{
			CReelSilverFox reel = BaseReel[i];
			reel.Init(this, i);
			reel.GetComponent<Transform>().SetParent(this.transform);
			// Gives each reel a random start position so the opening grid differs between
			// sessions.
			reel.MoveOn(Random.Range(RandMin, RandMax));
			m_Reels_Base[i] = reel;
		}

		// Init Bonus Reels
		for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
		{
			CReelSilverFox reel = BonusReel[i];
			reel.Init(this, i);
			reel.GetComponent<Transform>().SetParent(this.transform);
			reel.MoveOn(Random.Range(RandMin, RandMax));
			m_Reels_Bonus[i] = reel;
		}
		
		SetCurrentReel(m_IsBonusGameActive);
	}

	/// <summary>
	/// Switches m_Reels and symbol visibility between the base and bonus reel sets. Callers must do
	/// this before a spin, because all reel calls go through m_Reels.
	/// </summary>
	public void SetCurrentReel(bool IsBonusGameActive)
	{
		if (!IsBonusGameActive)
		{
			Debug.Log("SET BASE REELS");

			m_Reels = m_Reels_Base;
			SetVisibleStatusReel(m_Reels_Base, true);
			SetVisibleStatusReel(m_Reels_Bonus, false);
		} else
		{
			Debug.Log("SET BONUS REELS");

			m_Reels = m_Reels_Bonus;
			SetVisibleStatusReel(m_Reels_Base, false);
			SetVisibleStatusReel(m_Reels_Bonus, true);
		}
	}

	/// <summary>
	/// Only symbol objects are toggled, not the reel objects themselves.
	/// </summary>
	private void SetVisibleStatusReel(CReelSilverFox[] ReelList, bool IsVisible)
	{
		foreach (CReelSilverFox reel in ReelList)
		{
			foreach (CSymbolSilverFox symbol in reel.m_Symbols)
			{
				symbol.gameObject.SetActive(IsVisible);
			}
		}
	}

	/// <summary>
	/// Clears the label offset counters and creates one pay line object per configured line,
	/// indexed the same way as PayLinesConfig.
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

		int linesCount = PayLinesConfig.GetLinesCount();
		m_PayLines = new CPayLine[linesCount];

		for (int i = 0; i < linesCount; i++)
		{
			// Each line is a fresh copy of the PayLineBase prefab, so the prefab itself is never
			// shown.
			CPayLine payLine = Object.Instantiate(PayLineBase);
			payLine.Init(this, i, linesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
			payLine.GetComponent<Transform>().SetParent(this.transform);
			m_PayLines[i] = payLine;
		}
	}
	/// <summary>
	/// Builds a temporary pay line through the given scatter cells, in the scatter colour;
	/// CheckPayLines makes one each time scatters pay.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
	{
		CPayLine payLine = Object.Instantiate(PayLineBase);
		payLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
		payLine.GetComponent<Transform>().SetParent(this.transform);
		return payLine;
	}

	/// <summary>
	/// One slot per visible cell; entries stay null until OnSymbolFinished fills them on the first
	/// spin.
	/// </summary>
	private void InitSymbols()
	{
		m_Symbols = new CSymbolSilverFox[CSlotMachineBase.ReelsCount, CSlotMachineBase.SymbolsCount];
	}

	/// <summary>
	/// Called as each symbol lands. Only visible rows are recorded into m_Symbols and counted
	/// toward m_SpinedReels and m_ScatterCount. When a reel has all its rows, it plays the stop or
	/// scatter sound and may slow down the remaining reels.
	/// </summary>
	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolSilverFox _Symbol)
	{
		// Symbols outside the visible rows are ignored, so off-screen landings don't affect
		// scoring or scatter counts.
		if (_SymbolIndex < 0 || _SymbolIndex >= CSlotMachineBase.SymbolsCount)
		{
			return;
		}

		m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
		m_SpinedReels[_ReelIndex]++;

		// Count scatters
		if (_Symbol.GetSymbolType() == ESymbolTypeSilverFox.ST_SCATTER)
		{
			m_ScatterCount++;
		}

		// Check scatters
		if (m_SpinedReels[_ReelIndex] == CSlotMachineBase.SymbolsCount)
		{
			// The rest of this block runs once per reel, when its last visible row lands.
			int reelsCount = m_Reels.Length;
			bool hasScatter = false;

			for (int i = 0; i < CSlotMachineBase.SymbolsCount; i++)
			{
				if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeSilverFox.ST_SCATTER)
				{
					hasScatter = true;
					break;
				}
			}

			// A scatter sound plays only if this reel shows a scatter and three scatters are still
			// reachable. For example, with 5 reels, reel index 2 stopping with 1 scatter so far
			// gives 1 + 5 - 2 - 1 = 3, which is enough.
			bool canContinueSpin = hasScatter && !((m_ScatterCount + reelsCount - _ReelIndex - 1) < 3);
			AudioClip reelStopClip = (canContinueSpin) ? Scatters[m_ScatterCount-1] : ReelStop;
			m_Audio.PlayOneShot(reelStopClip);

			// Once two scatters are down and more reels remain, each remaining reel keeps spinning
			// slower and longer, with the special sound starting after the stop clip.
			if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < (reelsCount - 1))
			{
				StartCoroutine(
					DelayAction(reelStopClip.length, delegate
						{
							m_Audio.Stop();
							m_Audio.PlayOneShot(ReelSpinBonus);
						}
					));

				// Stop times grow by half a ScatterSpinTime per reel: with 1.5 that is 1.5, 2.25,
				// 3.0 seconds.
				float disableBonusSpeedUpTime = ScatterSpinTime;

				for(int i = _ReelIndex; i < (reelsCount - 1); i++)
				{
					m_Reels[i+1].СontinueSpin(disableBonusSpeedUpTime, ScatterSpinSpeed);
					disableBonusSpeedUpTime += (ScatterSpinTime / 2.0f);
				}

				m_CanContinueSpin = false;
			}
		}
	}
	/// <summary>
	/// Called for every symbol that stops. Only when the count reaches zero does it wait out the
	/// stop clip and score the grid, so CheckPayLines runs once per spin.
	/// </summary>
	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolSilverFox _Symbol)
	{
		m_SpinedSymbolsCount--;

		if (m_SpinedSymbolsCount > 0)
		{
			return;
		}

		m_Audio.Stop();

		StartCoroutine(
			DelayAction(ReelStop.length, delegate
			{
				CheckPayLines();

				StopSpinButton.gameObject.SetActive(false);
				m_CanShowStopSpinButton = false;
			}
		));
	}
	public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
	{
		bool IsBonusGameWasActive = _IsBonusGameActive;

		// The bonus panel reports whether the bonus ended; the active flag follows that and is
		// saved at once.
		m_IsBonusGameActive = !_IsBonusGameFinished;
		SavePlayerStates();

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;

		HideAllWonEffects();

		m_IsAutoSpin = false;

		// On a finished bonus, the accumulated win waits for Take or Risk. Otherwise the next free
		// spin starts, or the first one after entering bonus mode.
		if(_IsBonusGameFinished)
		{
			m_WasBonusGamePlaing = true;

			SetBonusIconType(ESymbolTypeSilverFox.ST_INVALID);
			PlayWaitingTakeWon();
		}
		else
		{
			if(IsBonusGameWasActive)
			{
				float deltaTime = CheckBonusGameIcon();

				StartCoroutine(
					DelayAction(deltaTime, delegate
					{
						StartSpin();
					}
				));
			}
			else
			{
				StartSpin();
			}
		}
	}
	public void OnRiskGameCardSelected()
	{
		TakeButton.interactable = false;
		RiskButton.interactable = false;
	}
	/// <summary>
	/// Handles the three risk outcomes. A loss clears the pending win, a dead heat keeps it
	/// unchanged, and a win doubles it, for example 40 becomes 80. In both non-loss cases the
	/// waiting Take/Risk cycle restarts.
	/// </summary>
	public void OnRiskGameFinished(ERiskResult _Result)
	{
		RiskButton.interactable = true;

		if (_Result == ERiskResult.RR_Lost)
		{
			TakeButton.interactable = false;

			RiskButton.gameObject.SetActive(false);
			CloseRiskButton.gameObject.SetActive(true);

			// After a loss, only the close button stays visible, so the round can't be taken or
			// risked again.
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

			if(_Result == ERiskResult.RR_DeadHeat)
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
	/// All exits play the close sound, wait ExitTimeout so it can finish, shut down ads if present,
	/// then load the target scene.
	/// </summary>
	public override void ExitToLobby()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(
			DelayAction(ExitTimeout, delegate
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
        StartCoroutine(
            DelayAction(ExitTimeout, delegate
            {
                if (m_AdsSystem != null)
                {
                    m_AdsSystem.Shutdown();
                }

                // Records a previous scene name before leaving, for the free credits scene to use.
                UserManager.Instance.SetPreviorsScene("Slot1");
                SceneManager.LoadScene("FreeCredits");
                
            }
        ));
    }

	public override void ExitToTournaments()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(
			DelayAction(ExitTimeout, delegate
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
	/// Debug action: it forces a bonus game with 5 spins and opens the panel as if a scatter win
	/// had finished.
	/// </summary>
	public void OnCheatBonusButtonClick()
	{
		m_BonusSpinCount = 5;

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

	/// <summary>
	/// Opens the info menu after stopping any win display, and refreshes its pay table for the
	/// current bet and lines.
	/// </summary>
	public void OnInfoButtonClick()
	{
		if(!IsButtonClickEnabled())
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
	/// Turns on auto spin; the next CheckPayLines or HideWonEffect decides when to take the win and
	/// spin again.
	/// </summary>
	public void OnAutoButtonClick()
	{
		if(!IsButtonClickEnabled())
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
		if(!IsButtonClickEnabled())
		{
			return;
		}

		m_IsAutoSpin = false;

		// If wins are still on show when auto spin is turned off, the Take, Risk and Spin controls
		// come back at once, because that round will no longer be taken automatically.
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
	/// Closes any open risk game, stops the waiting cycle, credits the win and may show a video ad
	/// after a bonus game.
	/// </summary>
	public void OnTakeButtonClick()
	{
		if(!IsButtonClickEnabled())
		{
			return;
		}

		// Closing the risk panel here also hides the Take and Risk buttons before the win is
		// taken.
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
	/// Opens the risk panel without the click cooldown check; the Risk button becomes
	/// non-interactive until the risk game reports a result.
	/// </summary>
	public void OnRiskButtonClick()
	{
		m_IsRiskGameActive = true;
		StopWaitingEfect();
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		this.RiskButton.interactable = false;
		m_RiskGame.ShowPanel();
	}
	/// <summary>
	/// Resets Take and Risk to hidden but interactive, ready for the next win. OnRiskGameHided
	/// later checks credits and tournament state.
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
	/// Moves the pending win into credits and clears it, then checks that another spin is
	/// affordable. The save and display update only happen when there was a win and credits are
	/// positive.
	/// </summary>
	private void TakeWin()
	{
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		m_Credits += m_WinSum;

		if (m_WinSum > 0 && m_Credits > 0)
		{
			m_Audio.PlayOneShot(this.TakeWon);

			CreditsText.text	= m_Credits.ToString();

			AddTournamentsScore(m_WinSum);

			m_WinSum			= 0; 
			WinText.text		= m_WinSum.ToString();
			SetTournamentsWin(m_WinSum);
			SavePlayerStates();
		}

		CheckCredits();
		CheckTournamentsGame();
	}
	/// <summary>
	/// Lowers the bet, then the line count, until a spin fits within credits plus any pending win.
	/// If even one line at the chosen bet is too much, it ends the game. Tournament mode always
	/// passes.
	/// </summary>
	private bool CheckCredits()
	{
		if(m_IsTournamentActive)
		{
			return true;
		}


		bool hasCredits = false;
		// A pending win counts as available, since it is credited before the next spin.
		int credits = m_Credits + m_WinSum;

		// Steps the bet index down but never below 0. For example, with 30 credits, 10 lines and
		// bets of 5 and 2, the 50 stake fails and 20 fits, so the index settles on bet 2.
		for (int betLine = m_BetLineIndex; betLine >= 0; betLine--)
		{
			if (GetBetByIndex(betLine) * m_ActivePayLinesCount <= credits || betLine == 0)
			{
				m_BetLineIndex = betLine;
				break;
			}
		}

		// Then trims lines from the current count down to 1 at that bet; if no line count fits,
		// hasCredits stays false.
		for (int payLine = m_ActivePayLinesCount; payLine >= 1; payLine--)
		{
			if (GetBet() * payLine <= credits)
			{
				m_ActivePayLinesCount = payLine;
				hasCredits = true;
				break;
			}
		}

		// Runs even when game over follows, so the displays show the reduced bet and lines.
		UpdateBetLineControls();

		if (!hasCredits)
		{
			GameOver();
			return false;
		}

		return true;
	}

	/// <summary>
	/// Disables every play control and shows the game over menu, or in tournament mode ends the
	/// tournament and shows its score.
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

		if(!m_IsTournamentActive)
		{
			m_MenuInfo.ShowGameOverMenu();
		}
		else
		{
			// In tournament mode
			m_TournamentGame.GameOver();
			m_MenuInfo.ShowTournamentOverMenu(m_TournamentGame.GetScore());
		}
	}

	/// <summary>
	/// Changes the active line count within 1 to the number of lines. It hides the old lines and
	/// shows the new first _Count lines. Clicks during the cooldown, or counts out of range, are
	/// ignored without effect.
	/// </summary>
	private void SetActivePayLinesCount(int _Count)
	{
		if(!IsButtonClickEnabled())
		{
			return;
		}

		// Cehck data
		if(_Count < 1 || _Count > m_PayLines.Length)
		{
			return;
		}

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;

		HideAllWonEffects();

		// Hide old lines
		for(int i = 0; i < m_ActivePayLinesCount; i++)
		{
			// Active lines are always the first m_ActivePayLinesCount entries of m_PayLines.
			m_PayLines[i].HideLine();
		}

		m_ActivePayLinesCount = _Count;

		// Show new lines
		for (int i = 0; i < m_ActivePayLinesCount; i++)
		{
			m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);
		}

		UpdateBetLineControls();
		TryUpdateMenuInfo();

		m_ButtonsAudio.PlayOneShot(this.Lines);
		SavePlayerStates();
	}
	/// <summary>
	/// Same pattern as SetActivePayLinesCount, for the bet index within BetLineConfig.
	/// </summary>
	private void SetBetLineIndex(int _Index)
	{
		if(!IsButtonClickEnabled())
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
	/// Refreshes the bet, line and bet-per-line texts and enables the plus and minus buttons. It
	/// also hides every line beyond the active count.
	/// </summary>
	private void UpdateBetLineControls()
	{
		BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
		LinesText.text = m_ActivePayLinesCount.ToString();
		BetLineText.text = GetBet().ToString();

		// Increasing is allowed only if the larger stake still fits in credits alone, without the
		// pending win.
		bool canIncLines = (m_ActivePayLinesCount < m_PayLines.Length) && !((GetBet() * (m_ActivePayLinesCount + 1)) > m_Credits);
		bool canIncBets = (m_BetLineIndex < (BetLineConfig.Length - 1)) && !((GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount) > m_Credits);

		// Bet controls unlock only when the machine is idle: no auto spin, bonus, win display,
		// risk game, spin in progress or untaken win.
		bool value = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

		IncLinesButton.interactable = value && canIncLines;
		IncBetLineButton.interactable = value && canIncBets;
		DecLinesButton.interactable = value && (m_ActivePayLinesCount > 1);
		DecBetLineButton.interactable = value && (m_BetLineIndex > 0);

		for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
		{
			m_PayLines[i].HideLine();
		}
	}
	/// <summary>
	/// Shows or hides the base game's bet, line and credit displays; Init hides them in tournament
	/// mode, which also hides all pay lines.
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

		if(!_IsVisible)
		{
			// Hide all pay lines
			for (int i = 0; i < m_PayLines.Length; i++)
			{
				m_PayLines[i].HideLine();
			}
		}
	}
	/// <summary>
	/// Refreshes the pay table only while the info menu is open.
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
	/// Converts grid coordinates to world position, centred on the middle reel and row using
	/// integer halves. For example, with 5 reels and 3 rows, cell (2, 1) maps to (0, 0) and cell
	/// (0, 0) maps to (-2.8, -1.28).
	/// </summary>
	public override Vector2 CoordToPos(Vector2 _Coord)
	{
		Vector2 position = new Vector2((_Coord.x - (CSlotMachineBase.ReelsCount / 2)) * CellSize.x, (_Coord.y - (CSlotMachineBase.SymbolsCount / 2)) * CellSize.y);
		return position;
	}
	/// <summary>
	/// Each call for the same row hands out the next label position, alternating around the centre.
	/// The counter values 0, 1, 2, 3, 4 give 0, -1, +1, -2, +2 steps, and one step is 1.28 / 5 =
	/// 0.256. The counters are never reset after InitPayLines.
	/// </summary>
	public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
	{
		float step = CellSize.y / LabelOnSymbol;
		int value = m_LeftLabelPositionYOffsets[_SymbolIndex];
		m_LeftLabelPositionYOffsets[_SymbolIndex] = value + 1;

		if ((value % 2) != 0)
		{
			value = (-value) - 1;
		}

		// value / 2 is integer division and happens before the multiply, so odd values map to
		// whole negative steps.
		return (value / 2) * step;
	}

	/// <summary>
	/// Mirror of GetLeftLabelPositionYOffset with its own counters, so left and right labels stack
	/// independently.
	/// </summary>
	public override float GetRightLabelPositionYOffset(int _SymbolIndex)
	{
		float step = CellSize.y / LabelOnSymbol;
		int value = m_RightLabelPositionYOffsets[_SymbolIndex];
		m_RightLabelPositionYOffsets[_SymbolIndex] = value + 1;

		if ((value % 2) != 0)
		{
			value = (value * (-1)) - 1;
		}

		return (value / 2) * step;
	}

	/// <summary>
	/// Scores the stopped grid. Each active line is scored from its first cell in reading order,
	/// with wilds counting, and a wild-only lead is scored as an alternative. Scatters are then
	/// scored anywhere on the grid. The wins are added to m_WinSum, and the method decides what
	/// happens next: show wins, continue the bonus, auto spin or game over.
	/// </summary>
	private void CheckPayLines()
	{
		// Every payout during a bonus game is tripled.
		int multiplier = IsBonusGameActive() ? 3 : 1;
		m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;
		m_WonLines.Clear();

		for (int lineIndex = 0; lineIndex < m_ActivePayLinesCount; lineIndex++ )
		{
			List<int> cellReelsIndexes = new List<int>();
			List<CSymbolSilverFox> cellSumbols = new List<CSymbolSilverFox>();

			List<int> cellReelsIndexesWild = new List<int>();
			List<CSymbolSilverFox> cellSumbolsWild = new List<CSymbolSilverFox>();

			Vector2[] lineCells = PayLinesConfig.GetLineCells(lineIndex);
			// iteration is the position in the line where reading starts: 0, or the last cell for
			// right-to-left.
			int iteration = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : (lineCells.Length - 1);
			bool hasWild = false;
			CSymbolSilverFox symbol = m_Symbols[(int)lineCells[iteration].x, (int)lineCells[iteration].y];
			ESymbolTypeSilverFox type = symbol.GetSymbolType();
			// A leading wild matches anything, so the run has no fixed type until the first
			// non-wild symbol sets it.
			ESymbolTypeSilverFox checkType = (type == ESymbolTypeSilverFox.ST_WILD) ? ESymbolTypeSilverFox.ST_INVALID : type;

			cellReelsIndexes.Add(iteration);
			cellSumbols.Add(symbol);

			if (type == ESymbolTypeSilverFox.ST_WILD)
			{
				// Add wild
				cellReelsIndexesWild.Add(iteration);
				cellSumbolsWild.Add(symbol);

				// Check has wild
				hasWild = true;
			}

			// For example, W W A A B gives a mixed run of 4 (W W A A) paying as A with the wild
			// bonus, and a wild-only run of 2.
			for (int i = 1; i < lineCells.Length; i++)
			{
				int index = (CheckType == ECheckPayLinesType.LeftToRight) ? i : (iteration - i);
				CSymbolSilverFox nextSymbol = m_Symbols[(int)lineCells[index].x, (int)lineCells[index].y];
				ESymbolTypeSilverFox nextType = nextSymbol.GetSymbolType();

				// Skip check if has scatter
				if(nextType == ESymbolTypeSilverFox.ST_SCATTER || checkType == ESymbolTypeSilverFox.ST_SCATTER)
				{
					// Any scatter ends the run, including when the first cell is a scatter, so
					// scatters never pay on lines.
					break;
				}

				// A run continues only while the symbol matches the established type or is a wild.
				if ((checkType != ESymbolTypeSilverFox.ST_INVALID) && (checkType != nextType) && (nextType != ESymbolTypeSilverFox.ST_WILD))
				{
					break;
				}

				// symbol ends as the last non-wild in the run and provides the run's minimum size
				// and pay table.
				if (nextType != ESymbolTypeSilverFox.ST_WILD)
				{
					checkType = nextType;
					symbol = nextSymbol;
				}
				else
				{
					hasWild = true;
				}

				cellReelsIndexes.Add(index);
				cellSumbols.Add(nextSymbol);

				// Check wild lines
				if (nextType == ESymbolTypeSilverFox.ST_WILD && cellReelsIndexesWild.Count == i)
				{
					// The wild-only run grows only while every cell so far was wild, because its
					// count must equal the current position.
					cellReelsIndexesWild.Add(index);
					cellSumbolsWild.Add(nextSymbol);
				}

			}

			// The cell indexes are positions along the line, not reel numbers.
			int iconsCount = cellReelsIndexes.Count;
			int minIconsCount = symbol.GetMinSize();

			int iconsCountWild = cellReelsIndexesWild.Count;
			// With no leading wilds, this minimum equals the reel count, which the zero wild count
			// can never reach.
			int minIconsCountWild = GetReelsCount();

			if(iconsCountWild != 0)
			{
				minIconsCountWild = cellSumbolsWild[0].GetMinSize();
			}

			// The line pays if either run reaches its own minimum length.
			if (iconsCount < minIconsCount && iconsCountWild < minIconsCountWild)
			{
				continue;
			}

			// Any wild in the mixed run doubles its payout.
			int lineMultiplier = hasWild ? 2 : 1;

			// Check is wild have higher cost
			int cost = symbol.GetCost(iconsCount) * GetBet() * lineMultiplier * multiplier;
			int costWild = 0;


			if (iconsCountWild != 0)
			{
				costWild = cellSumbolsWild[0].GetCost(iconsCountWild) * GetBet() * multiplier;
			}

			// Both payouts are compared, and on a tie the wild-only result is used.
			if (cost > costWild)
			{
				float wonShowTime = WonEffectTime;
				EWonType wonType = EWonType.WT_BASE;

				// An all-wild line leaves checkType invalid, so the wild type is used to index the
				// win clips.
				if (checkType == ESymbolTypeSilverFox.ST_INVALID) checkType = ESymbolTypeSilverFox.ST_WILD;
				AudioClip clip = this.IconsWonShort[(int) checkType];

				// Three or four icons use the middle clip and five or more the long clip and extra
				// effect, given the thresholds 2 and 5.
				if (iconsCount > this.ShortWonEffectIconCount && iconsCount < this.ExtraWonEffectIconCount)
				{
					wonShowTime = WonEffectTime;
					wonType = EWonType.WT_BASE;

					clip = this.IconsWonMiddle[(int)checkType];
				}
				else
				{
					if (iconsCount >= this.ExtraWonEffectIconCount)
					{
						wonShowTime = ExtraWonEffectTime;
						wonType = EWonType.WT_EXTRA;

						clip = this.IconsWonLong[(int)checkType];
					}
				}

				// Enable darkness
				SetGreyscaleIconMode();

				// Show win symbols effects
				foreach (CSymbolSilverFox sumbol in cellSumbols)
				{
					sumbol.ShowWonEffect(wonType);
				}

				m_WonLines.Add(new CWonLineSilverFox(cost, m_PayLines[lineIndex], cellReelsIndexes, cellSumbols, wonShowTime, wonType, m_Audio, clip));
				m_WinSum += cost;
			}
			else
			{
				// Enable darkness
				SetGreyscaleIconMode();

				// Wild-only wins use a fixed entry of the clip lists instead of the symbol type.
				AudioClip clip = this.IconsWonShort[11];

				if(iconsCountWild > this.ShortWonEffectIconCount && iconsCountWild < this.ExtraWonEffectIconCount)
				{
					clip = this.IconsWonMiddle[11];
				}
				else
				{
					if(iconsCountWild >= this.ExtraWonEffectIconCount)
					{
						clip = this.IconsWonLong[11];
					}
				}

				// Show win symbols effects
				foreach (CSymbolSilverFox sumbol in cellSumbols)
				{
					sumbol.ShowWonEffect(EWonType.WT_BASE);
				}

				m_WonLines.Add(new CWonLineSilverFox(costWild, m_PayLines[lineIndex], cellReelsIndexesWild, cellSumbolsWild, WonEffectTime, EWonType.WT_BASE, m_Audio, clip));
				m_WinSum += costWild;
			}
		}

		// check Scatters
		List<Vector2> cellsScatter = new List<Vector2>();
		// Scatters pay anywhere on the grid. indexOnReels counts them and also numbers each
		// scatter cell for the won line.
		List<int> cellReelsIndexesScatter = new List<int>();
		List<CSymbolSilverFox> cellSumbolsScatter = new List<CSymbolSilverFox>();
		int indexOnReels = 0;

		// Scanning reel by reel, then row by row, orders the scatter line's cells from left to
		// right.
		for (int reel = 0; reel < CSlotMachineBase.ReelsCount; reel++)
		{
			for(int row = 0; row < CSlotMachineBase.SymbolsCount; row++)
			{
				CSymbolSilverFox buf = m_Symbols[reel, row];

				if(buf.GetSymbolType() != ESymbolTypeSilverFox.ST_SCATTER)
				{
					continue;
				}

				cellsScatter.Add(new Vector2(reel, row));
				cellSumbolsScatter.Add(buf);
				cellReelsIndexesScatter.Add(indexOnReels++);
			}
		}

		if (cellSumbolsScatter.Count > 0)
		{
			// The minimum count comes from the first scatter's own settings.
			if (cellSumbolsScatter[0].GetMinSize() <= indexOnReels)
			{
				// Enable darkness
				SetGreyscaleIconMode();

				CPayLine payLine = CreateScatterLine(cellsScatter);
				// The scatter payout scales with the total stake (bet times active lines), not
				// with a single line.
				int cost = cellSumbolsScatter[0].GetCost(indexOnReels) * GetBet() * m_ActivePayLinesCount * multiplier;
				AudioClip clip = indexOnReels >= 3 ? this.IconsWonScatterLong : this.IconsWonScatter;

				// Three or more scatters create a scatter type won line. Take and Risk stay locked
				// because, once it has shown, HideWonEffect starts the free spins.
				if (indexOnReels >= 3)
				{
					m_WonLines.Add(new CWonLineSilverFox(cost, payLine, cellReelsIndexesScatter, cellSumbolsScatter, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, clip));

					TakeButton.interactable = false;
					RiskButton.interactable = false;
				}
				else
				{
					m_WonLines.Add(new CWonLineSilverFox(cost, payLine, cellReelsIndexesScatter, cellSumbolsScatter, ScatterEffectTime, EWonType.WT_BASE, m_Audio, clip));

					// Show win symbols effects
					foreach (CSymbolSilverFox sumbol in cellSumbolsScatter)
					{
						sumbol.ShowWonEffect(EWonType.WT_BASE);
					}
				}

				m_WinSum += cost;
			}
		}

		// The total is saved before any branching, so an untaken win survives a restart.
		WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);
		SavePlayerStates();

		// If credits plus win can't cover a minimal spin, CheckCredits has already shown game
		// over, so nothing more happens.
		if(!m_IsTournamentActive && !CheckCredits())
		{
            return;
        }

		if (m_IsBonusGameActive)
		{
			m_BonusGame.SetWinText(m_WinSum);
		}

		// A losing spin in tournament mode can end the tournament here when no spins remain.
		if (m_WonLines.Count == 0)
		{
			if(!CheckTournamentsGame())
			{
				return;
			}
		}

		// In manual mode, spinning again is allowed straight away; starting a spin clears the
		// shown wins.
		if (!m_IsAutoSpin)
		{
			SpinButton.interactable = true;
			AutoButton.gameObject.SetActive(false);
		}

		if (m_WonLines.Count > 0)
		{
			// Has wons
			if (!m_IsAutoSpin)
			{
				TakeButton.gameObject.SetActive(true);
				RiskButton.gameObject.SetActive(true);
			}

			m_IsWonEffectShowFirstTime = true;
			ShowAllWonEffects();
		}
		else
		{
			// A losing bonus spin goes on to the next free spin, or to FinishBonusGame after the
			// last one.
			if(m_IsBonusGameActive)
			{

				float deltaTime = CheckBonusGameIcon();

				StartCoroutine(
					DelayAction(deltaTime, delegate
					{
						OnBonusEffectFinished();
					}
				));
			}
			else
			{
				// A losing auto spin still calls TakeWin so credits are rechecked, then spins
				// again after AutoSpinTimeout.
				if(m_IsAutoSpin)
				{
					TakeWin();

					StartCoroutine(
						DelayAction(this.AutoSpinTimeout, delegate
						{
							StartSpin();
						}
					));
				}
			}
		}
	}

	/// <summary>
	/// Greys all landed symbols once per scoring pass, the first time a win is found, because later
	/// calls see a non-empty m_WonLines. It does nothing unless the grayscale effect is selected.
	/// </summary>
	private void SetGreyscaleIconMode()
	{
		if(m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
		{
			return;
		}

		foreach (CSymbolSilverFox sumbol in m_Symbols)
		{
			if(sumbol == null)
			{
				continue;
			}

			sumbol.SetGrayScaleMode();
		}
	}

	/// <summary>
	/// Starts the won line cycle from the first line and pauses the bonus background music while
	/// wins play.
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
	/// Stops any sound and returns all lines, symbols and won lines to normal. Callers use it
	/// before every spin, bet change or menu.
	/// </summary>
	private void HideAllWonEffects()
	{
		if (m_Audio.isPlaying)
		{
			m_Audio.Stop();
		}

		foreach (CPayLine payLine in m_PayLines)
		{
			payLine.HideOutLines();
			payLine.SetLabelBaseColor();
		}

		foreach (CSymbolSilverFox symbol in m_Symbols)
		{
			if(symbol == null)
			{
				continue;
			}

			symbol.SetBaseColor();
			symbol.HideWonEffect();
		}

		// m_WonLines is still null during the first StartSpin called from Init.
		if (m_WonLines != null)
		{
			foreach (CWonLineSilverFox wonLine in m_WonLines)
			{
				wonLine.HideWonEffect(false);
			}
		}
	}

	/// <summary>
	/// Darkens everything, then shows the current won line. Update hides it after m_EffectTimeout.
	/// </summary>
	private void ShowWonEffect()
	{
		SetDarkColor();

		// Show current line
		CWonLineSilverFox wonLine = m_WonLines[m_WonLinesIndex];
		// The first pass uses each line's own duration, for example 4 seconds for extra wins or 6
		// for scatters; repeat passes use 1 second per line.
		m_EffectTimeout = m_IsWonEffectShowFirstTime ? wonLine.GetShowTime() : WonEffectShowSecondTime;

		// A scatter line clears the per-symbol effects left over from line wins before
		// highlighting its own cells.
		if (wonLine.IsScatter())
		{
			foreach (CSymbolSilverFox symbol in m_Symbols)
			{
				symbol.HideWonEffect();
			}
		}
		
		wonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
	}

	/// <summary>
	/// Called by Update when a line's time is up. It advances to the next won line, or after the
	/// last one decides what the round does next.
	/// </summary>
	private void HideWonEffect()
	{
		m_WonEffectTime = 0.0f;
		// Read before the index advances, so after the final line this tells whether that last
		// line was a scatter win.
		bool isSctter = m_WonLines[m_WonLinesIndex].IsScatter();
		m_WonLines[m_WonLinesIndex].HideWonEffect(false);
		m_WonLinesIndex++;

		// More lines remain, so the cycle continues.
		if (m_WonLinesIndex < m_WonLines.Count)
		{
			ShowWonEffect();
		}
		else
		{
			m_IsWonEffectEnabled = false;

			// Kept so the waiting cycle only starts after the first full pass.
			bool isShowFirstTime = m_IsWonEffectShowFirstTime;
			m_IsWonEffectShowFirstTime = false;
			m_WonLinesIndex = 0;

			foreach (CPayLine payLine in m_PayLines)
			{
				payLine.HideOutLines();
				payLine.SetLabelBaseColor();
			}
			if (m_IsBonusGameActive)
			{
				m_BonusBackAudio.Play();
			}

			// A scatter win as the final line starts or extends the bonus game: a fresh count in
			// the base game, added spins during a bonus.
			if (isSctter)
			{
				SetDarkColor();

				// Entering from the base game resets the count, while during a bonus the new spins
				// are added on top.
				if(!m_IsBonusGameActive)
				{
					m_BonusSpinCount = BonusSpinCount;
				}
				else
				{
					m_BonusSpinCount += BonusSpinCount;
				}

				m_BonusGame.ShowPanel(m_IsBonusGameActive, false);

				if(m_IsTournamentActive && !m_IsBonusGameActive)
				{
					m_TournamentGame.SetUIVisible(false, true);
				}

				m_IsBonusGameActive = true;
				SavePlayerStates();
			}
			else
			{
				if (m_IsBonusGameActive)
				{
					float deltaTime = CheckBonusGameIcon();

					StartCoroutine(
						DelayAction(deltaTime, delegate
						{
							OnBonusEffectFinished();
						}
					));
				}
				else
				{
					// Auto spin takes the win and spins again unless the tournament has just
					// ended.
					if (m_IsAutoSpin)
					{
						// Take to credits
						TakeWin();

						if(!CheckTournamentsGame())
						{
							return;
						}

						StartCoroutine(
							DelayAction(AutoSpinTimeout, delegate
							{
								StartSpin();
							}
						));
					}
					else
					{
						// In manual mode the wins keep cycling, using the shorter repeat time,
						// until Take, Risk or another action hides them.
						ShowAllWonEffects();

						if (isShowFirstTime)
						{
							PlayWaitingTakeWon();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Darkens all symbols when the grayscale effect is selected, and always darkens the pay line
	/// labels.
	/// </summary>
	private void SetDarkColor()
	{
		if(m_CheatEffectType == EEffectType.ET_Grayscale)
		{
			foreach (CSymbolSilverFox symbol in m_Symbols)
			{
				symbol.SetDarkColor();
			}
		}

		foreach (CPayLine payLine in m_PayLines)
		{
			payLine.SetLabelDarkColor();
		}
	}

	/// <summary>
	/// Closes the bonus through its panel and offers Take and Risk for the bonus total; auto spin
	/// controls are hidden.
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
	/// Coroutine that waits the given number of seconds, then runs the callback.
	/// </summary>
	System.Collections.IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}

	/// <summary>
	/// Saves state and returns the delay before the next bonus step; it is currently always zero.
	/// </summary>
	float CheckBonusGameIcon()
	{
		SavePlayerStates();
		return 0.0f;
	}

	/// <summary>
	/// Finishes the bonus when no free spins remain, otherwise starts the next one.
	/// </summary>
	void OnBonusEffectFinished()
	{
		if(m_BonusSpinCount <= 0)
		{
			FinishBonusGame();
		}
		else
		{
			StartSpin();
		}
	}

	/// <summary>
	/// Enables Take and Risk and starts, or restarts, the blinking cycle. The previous repeat
	/// coroutine is stopped first so two cycles don't overlap.
	/// </summary>
	void PlayWaitingTakeWon()
	{
		TakeButton.interactable = true;
		RiskButton.interactable = true;

		m_IsWaitingEnabled = true;
		// Only the repeating coroutine is tracked; the single sprite toggles already queued still
		// run.
		if (m_WaitingCoroutine != null)
		{
			StopCoroutine(m_WaitingCoroutine);
		}
		PlayWaitingEffect();
	}

	/// <summary>
	/// One cycle lasts PlayWaitingEffectTime. The sprites toggle four times, at 0, 0.5, 1.0 and 1.5
	/// seconds with the default of 2, alternating which button looks enabled. The cycle then queues
	/// itself again for the next period.
	/// </summary>
	void PlayWaitingEffect()
	{
		if (!m_IsWaitingEnabled)
		{
			return;
		}

		float deltaTime = 0.0f;
		// Even steps show Take as enabled and Risk as disabled; odd steps swap them.
		for (int i = 0, CyclesCount = 4; i < CyclesCount; i++)
		{
			deltaTime = (PlayWaitingEffectTime / CyclesCount) * i;
			bool IsTakeEnabled = (i % 2 == 0);
			StartCoroutine(
				DelayAction(deltaTime, delegate
				{
					SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
				}
			));
		}

		m_Audio.PlayOneShot(WaitingTakeWon);

		// The cycle keeps repeating until m_IsWaitingEnabled is false; the next call then returns
		// early.
		m_WaitingCoroutine = StartCoroutine(
			DelayAction(PlayWaitingEffectTime, delegate
			{
				PlayWaitingEffect();
			}
		));
	}

	/// <summary>
	/// The sprites must be restored before the flag is cleared, because SetTakeRiskButtonSprite
	/// ignores calls once it is false.
	/// </summary>
	void StopWaitingEfect()
	{
		SetTakeRiskButtonSprite(true, true);
		m_IsWaitingEnabled = false;
	}

	/// <summary>
	/// Swaps the button images only while the waiting effect is on, so late toggles do nothing
	/// after StopWaitingEfect.
	/// </summary>
	void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
	{
		if (!m_IsWaitingEnabled)
		{
			return;
		}

		TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
		RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
	}

	/// <summary>
	/// Outside tournaments, bonus state goes to ObscuredPrefs while lines, bet, win and credits go
	/// through UserManager. In tournaments, everything is handed to the tournament game, so normal
	/// saves are left untouched.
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

			return;
		}

		m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
	}

	/// <summary>
	/// Chooses the data source by the saved tournament flag. A normal session uses saved values or
	/// defaults, and the line count always comes from UserManager.MaxLines. A tournament session
	/// starts from DefaultCredits and takes its bet, win and bonus state from the current
	/// tournament.
	/// </summary>
	void LoadPlayerStates()
	{
		// Read first, because it decides which source every other value comes from.
		m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

		if (!m_IsTournamentActive)
		{
			m_Credits = 	ObscuredPrefs.HasKey("Credits")			? ObscuredPrefs.GetInt("Credits")		: DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 		ObscuredPrefs.HasKey("BetIndex")		? ObscuredPrefs.GetInt("BetIndex")		: DefaultBetIndex;
			m_WinSum = 				ObscuredPrefs.HasKey("WinSum")			? ObscuredPrefs.GetInt("WinSum")		: 0;
			m_IsBonusGameActive = 	ObscuredPrefs.HasKey("IsBonusGameActive")	? ObscuredPrefs.GetBool("IsBonusGameActive")		: false;
			m_BonusIconType = 		ObscuredPrefs.HasKey("BonusIconType")	? ObscuredPrefs.GetInt("BonusIconType") : (int)ESymbolTypeSilverFox.ST_INVALID;
			m_BonusSpinCount = 		ObscuredPrefs.HasKey("BonusSpinCount")	? ObscuredPrefs.GetInt("BonusSpinCount")				: 0;
		}
		else
		{
			// Takes tournament data
			CCurrentTournamentData data = UserManager.Instance.GetCurrentTournament();
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;
			m_TournamentBet = data.m_Bet;
			m_WinSum = data.m_WinSum;
			m_IsBonusGameActive = data.m_IsBonusGameActive;
			m_BonusIconType = data.m_BonusIconType;
			m_BonusSpinCount = data.m_BonusSpinCount;

			m_TournamentGame.LoadPlayerStates(data.m_ID, data.m_Score, data.m_SpinCount, data.m_TimeLeft);
		}
	}

	/// <summary>
	/// Shows a video ad only once after a finished bonus game, then clears the flag.
	/// </summary>
	void TryShowVideoAds()
	{
		if(!m_WasBonusGamePlaing)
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
	/// Allows one accepted click per ButtonDisabledTime window. A successful check resets the
	/// timer, so a second check in the same window, even from the same click, returns false.
	/// </summary>
	bool IsButtonClickEnabled()
	{
		if(m_ButtonDisabledTimeout < ButtonDisabledTime)
		{
			return false;
		}
		
		m_ButtonDisabledTimeout = 0.0f;
		return true;
	}

	/// <summary>
	/// Mirrors the pending win to the tournament only in tournament mode.
	/// </summary>
	void SetTournamentsWin(int _Win)
	{
		if(!m_IsTournamentActive)
		{
			return;
		}

		m_TournamentGame.SetWin(_Win);
	}

	void AddTournamentsScore(int _Score)
	{
		if(!m_IsTournamentActive)
		{
			return;
		}

		m_TournamentGame.AddScore(_Score);
	}

	/// <summary>
	/// Ends the game when a tournament can't continue, but never during a bonus game. Returns false
	/// in that case so callers stop their follow-up spin.
	/// </summary>
	bool CheckTournamentsGame()
	{
		if(m_IsTournamentActive && !m_IsBonusGameActive && !m_TournamentGame.CanContinueGame())
		{
			m_IsAutoSpin = false;
			GameOver();

			return false;
		}

		return true;
	}

    /// <summary>
    /// A tournament time-out is acted on only when the machine is idle: no won lines left to show,
    /// no spin running and no bonus game. Otherwise the normal flow checks the tournament later.
    /// </summary>
    public override void OnTournamentTimeFinushed()
	{
		if(m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
		{
			return;
		}

		CheckTournamentsGame();
	}
}
