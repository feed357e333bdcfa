/*
 * Drives a slot machine scene from load to payout. Start loads saved or tournament state, and Init
 * builds the pay lines, the base and bonus reel sets and the symbol grid, then initialises the
 * bonus, risk, tournament and info panels. A spin either takes the stake, uses a bonus spin or
 * defers to the tournament, then starts every reel. The reels report back through OnSymbolFinished
 * and OnSymbolStopped, and once the last symbol stops, CheckPayLines scores each active line and
 * the scatters into m_WonLines and m_WinSum. Update then cycles the won-line effects on a timer,
 * and the end of that cycle either enters or continues the bonus game, auto-spins again, or waits
 * for the player to take the win or gamble it in the risk game. Credits, bet, lines, pending win
 * and bonus state go to ObscuredPrefs and UserManager, or to the tournament object during a
 * tournament.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The AudioSource is required because Start reads it with GetComponent into m_Audio, which plays
/// every reel, win and risk sound.
/// </summary>
[RequireComponent (typeof (AudioSource))]
public class CSlotMachineRamses2 : CSlotMachineBase
{
    /// <summary>
    /// Starting balance, used when no saved "Credits" key exists and always at the start of a
    /// tournament session.
    /// </summary>
    public int DefaultCredits = 1000;
    /// <summary>
    /// Direction in which lines are scored and in which reels are started and then stop in
    /// sequence.
    /// </summary>
    public ECheckPayLinesType CheckType;

    /// <summary>
    /// Speed and duration handed to each reel's StartSpin for a normal spin.
    /// </summary>
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2.0f;

    /// <summary>
    /// Speed and base duration used to extend the remaining reels once two scatters have landed.
    /// </summary>
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;

    /// <summary>
    /// Bounds for the random reel offset; Start overwrites both from UserManager, and the int
    /// Random.Range excludes RandMax.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;
    /// <summary>
    /// Percent chance, out of 0..99, that a bonus-game reel keeps its raw offset and so may show a
    /// scatter.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;

    /// <summary>
    /// Bet index used when no saved "BetIndex" key exists.
    /// </summary>
    public int DefaultBetIndex;

    /// <summary>
    /// Two full reel sets; m_Reels points at one of them, chosen by SetCurrentReel.
    /// </summary>
    public CReelRamses2 [] BaseReel;
    public CReelRamses2 [] BonusReel;

    public CPayLine PayLineBase;
    public CPayLineConfig PayLinesConfig;

    public CMenuInfo m_MenuInfo;

    public Image BaseUIPanelImage;

    public TMPro.TextMeshProUGUI LinesText;
    public TMPro.TextMeshProUGUI CreditsText;

    public TMPro.TextMeshProUGUI BetText;
    public TMPro.TextMeshProUGUI BetLineText;

    public TMPro.TextMeshProUGUI WinText;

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
    /// Per-line stake per bet index, outside tournaments; m_BetLineIndex indexes it.
    /// </summary>
    public int[] BetLineConfig;
    public CBonusGameRamses2 m_BonusGame;
    public CRiskGameRamses2 m_RiskGame;

    /// <summary>
    /// Stagger between reel starts: reel i in check order starts ReelDelayTime * i seconds late.
    /// </summary>
    public float ReelDelayTime = 0.4f;
    /// <summary>
    /// Seconds after a manual spin starts before the stop button appears.
    /// </summary>
    public float ShowStopSpinButtonTimeOut = 1.6f;
    /// <summary>
    /// Free spins granted, or added during a bonus game, when a scatter line finishes its effect.
    /// </summary>
    public int BonusSpinCount = 10;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    public float AutoSpinTimeout = 0.5f;
    public float ExitTimeout = 1.0f;
    /// <summary>
    /// A line of up to this many icons uses the short sound; counts above it and below
    /// ExtraWonEffectIconCount use the middle sound.
    /// </summary>
    int ShortWonEffectIconCount = 2;
    int ExtraWonEffectIconCount = 5;
    /// <summary>
    /// Click debounce window used by IsButtonClickEnabled.
    /// </summary>
    private float ButtonDisabledTime = 0.3f;
    private float WonEffectShowSecondTime = 1.0f;
    private float WonEffectTime = 2.0f;
    private float ExtraWonEffectTime = 4.0f;
    private float ScatterEffectTime = 6.0f;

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
    public GameObject DebugPanel;

    /// <summary>
    /// Obscured types keep these values encoded in memory; they are read and written like ordinary
    /// ints and bools.
    /// </summary>
    private ObscuredInt m_Credits = 0;
    private ObscuredInt m_BetLineIndex = 0;
    private ObscuredInt m_ActivePayLinesCount = 0;
    private ObscuredInt m_WinSum = 0;
    /// <summary>
    /// Bonus state is saved with the rest, so a restart can resume free spins from Init.
    /// </summary>
    private ObscuredBool m_IsBonusGameActive = false;
    /// <summary>
    /// Holds an ESymbolTypeRamses2 cast to int; -1 when no saved value exists.
    /// </summary>
    private ObscuredInt m_BonusIconType = -1;
    private ObscuredInt m_BonusSpinCount = 0;

    private CReelRamses2[] m_Reels;
    private CReelRamses2[] m_Reels_Base;
    private CReelRamses2[] m_Reels_Bonus;

    private CPayLine[] m_PayLines;
    private CSymbolRamses2[,] m_Symbols;
    /// <summary>
    /// Count of symbols still moving in the current spin: StartSpin sums what each reel reports,
    /// OnSymbolStopped counts down, and zero means the spin is over.
    /// </summary>
    private int m_SpinedSymbolsCount;
    /// <summary>
    /// Per reel, how many visible rows have been reported by OnSymbolFinished this spin.
    /// </summary>
    private int[] m_SpinedReels;
    /// <summary>
    /// Per symbol row, how many side labels have already been placed, so later labels get fresh
    /// offsets.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets;
    private int[] m_RightLabelPositionYOffsets;
    
    /// <summary>
    /// Won lines of the last spin in the order they are shown; a scatter win, if any, is always
    /// appended last.
    /// </summary>
    private List<CWonLineRamses2> m_WonLines;
    /// <summary>
    /// Index of the won line whose effect is currently displayed.
    /// </summary>
    private int m_WonLinesIndex;

    /// <summary>
    /// While true, Update advances m_WonEffectTime and hides the current line's effect after
    /// m_EffectTimeout.
    /// </summary>
    private bool m_IsWonEffectEnabled;
    /// <summary>
    /// Time since the last accepted click; a click counts only once this reaches
    /// ButtonDisabledTime.
    /// </summary>
    private float m_ButtonDisabledTimeout;
    private float m_WonEffectTime;
    /// <summary>
    /// Display time of the current won line: its own show time on the first pass,
    /// WonEffectShowSecondTime on later passes.
    /// </summary>
    private float m_EffectTimeout;
    /// <summary>
    /// True during the first pass over the won lines of a spin; the end of that first pass starts
    /// the take/risk waiting effect.
    /// </summary>
    private bool m_IsWonEffectShowFirstTime = true;

    /// <summary>
    /// Set by a manual non-bonus spin so that Update reveals the stop button after
    /// ShowStopSpinButtonTimeOut.
    /// </summary>
    private bool m_CanShowStopSpinButton;
    private float m_ShowStopSpinButtonTime;

    private bool m_IsAutoSpin;

    private bool m_WasBonusGamePlaing;

    /// <summary>
    /// True while the risk panel is open; it blocks bet and line changes and makes Take close the
    /// panel first.
    /// </summary>
    private bool m_IsRiskGameActive;
    /// <summary>
    /// Scatters landed so far this spin, counted as each visible symbol reports in.
    /// </summary>
    private int m_ScatterCount;
    /// <summary>
    /// Allows the scatter-driven reel extension at most once per spin; StopSpin clears it so a
    /// forced stop is not extended.
    /// </summary>
    private bool m_CanContinueSpin;
    private float PlayWaitingEffectTime = 2.0f;
    /// <summary>
    /// Gate for the blinking take/risk sprites; scheduled sprite changes do nothing once it is
    /// false.
    /// </summary>
    private bool m_IsWaitingEnabled;
    private Coroutine m_WaitingCoroutine;

    private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;

    /// <summary>
    /// World size of one grid cell, used by CoordToPos and the label offsets.
    /// </summary>
    public static Vector2 CellSize = new Vector2 (1.4f, 1.28f);
    /// <summary>
    /// Number of label slots one cell height is split into.
    /// </summary>
    public static int LabelOnSymbol = 5;

    /// <summary>
    /// Only ET_Grayscale enables the greyscale and darkening passes over the symbols.
    /// </summary>
    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

    [HideInInspector]
    public AudioSource m_ButtonsAudio;

    /// <summary>
    /// Switches stakes to m_TournamentBet, routes saving to the tournament object and hides the
    /// base bet and line controls.
    /// </summary>
    public ObscuredBool m_IsTournamentActive = new ObscuredBool(false);
    public CTournamentGame m_TournamentGame;
    /// <summary>
    /// Fixed per-line stake during a tournament, loaded from the current tournament data.
    /// </summary>
    private int m_TournamentBet = 10;

    /// <summary>
    /// Setup runs at 10 fps while cameras, audio, saved state and Init are prepared; Init raises
    /// the rate to 40 with vSync at its end.
    /// </summary>
    void Start ()
    {
        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowBanners();
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 10;

        // All four cameras share the base class's display aspect, so reels, icons, lines and UI
        // stay aligned.
        GameObject.Find ("MainCamera").GetComponent<Camera> ().aspect = DisplayAspect;
        GameObject.Find ("IconsCamera").GetComponent<Camera> ().aspect = DisplayAspect;
        GameObject.Find ("LinesCamera").GetComponent<Camera> ().aspect = DisplayAspect;
        GameObject.Find ("UICamera").GetComponent<Camera> ().aspect = DisplayAspect;

        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

        // Spin randomness comes from UserManager and overrides the inspector values before the
        // reels are initialised.
        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        // The crypto key must be set before LoadPlayerStates reads any ObscuredPrefs value.
        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
        LoadPlayerStates ();
        Init ();
    }

    /// <summary>
    /// Order matters: pay lines and reels must exist before the panels are initialised and before a
    /// saved bonus game resumes with StartSpin.
    /// </summary>
    private void Init()
    {
        InitPayLines ();
        InitReels ();
        InitSymbols ();
        m_BonusGame.Init (this);
        m_RiskGame.Init (this);
        m_TournamentGame.Init (this);
        m_MenuInfo.Init (this);

        // Tournament sessions hide the regular bet, line, credit and win controls.
        SetBaseGameControlsVisible(!m_IsTournamentActive);

        // A saved bonus game resumes only if free spins remain; otherwise the flag is cleared and
        // the base reels are shown again.
        if(m_IsBonusGameActive)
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

        if(m_IsTournamentActive)
        {
            m_TournamentGame.StartGame();
        }

        // A win left pending by the last session is paid into credits here unless a bonus game is
        // still running; for example, 1000 credits plus a saved win of 50 gives 1050.
        if(!m_IsBonusGameActive && m_WinSum > 0) 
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

        m_WonLines = new List<CWonLineRamses2>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }
    
    /// <summary>
    /// Runs three timers: the click debounce, the delayed stop-button reveal and, when enabled, the
    /// won-effect display timeout.
    /// </summary>
    void Update ()
    {
        if(m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            m_ButtonDisabledTimeout += Time.deltaTime;
        }

        if(m_CanShowStopSpinButton)
        {
            m_ShowStopSpinButtonTime += Time.deltaTime;

            if(m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
            {
                StopSpinButton.gameObject.SetActive(true);
                m_ShowStopSpinButtonTime = 0.0f;
                m_CanShowStopSpinButton = false;
            }
        }

        // The rest runs only while won-line effects are cycling.
        if (!m_IsWonEffectEnabled)
        {
            return;
        }

        m_WonEffectTime += Time.deltaTime;

        if(m_WonEffectTime > m_EffectTimeout)
        {
            HideWonEffect();
        }
    }

    /// <summary>
    /// Each spin clears the previous round's effects and scatter count, then pays for the spin in
    /// one of three ways before starting the reels.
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
            // A bonus spin costs nothing and only uses one free spin.
            --m_BonusSpinCount;
            m_BonusGame.SetSpinCountText(m_BonusSpinCount);
        }
        else if(m_IsTournamentActive)
        {
            m_TournamentGame.Spin();
        }
        else
        {
            // The stake is bet times active lines; bet 2 on 10 lines removes 20 credits. Paying
            // for a spin also clears the flag that would show a video ad on the next take.
            m_Credits -= GetBet () * m_ActivePayLinesCount;
            CreditsText.text = m_Credits.ToString();
            m_WasBonusGamePlaing = false;
        }

        SpinButton.interactable = false;
        // The stop button and auto button are only offered on manual spins outside the bonus game.
        if(!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0.0f;
            AutoButton.gameObject.SetActive(true);
        }

        // Reels start in check order, each one ReelDelayTime later than the previous one, so they
        // also stop in that order.
        m_SpinedSymbolsCount = 0;
        int reelsCount = m_Reels.Length;
        for(int i = 0; i < reelsCount; i++)
        {
            // Right-to-left checking starts from the last reel: with five reels the order is 4, 3,
            // 2, 1, 0.
            int reelIndex = CheckType == ECheckPayLinesType.LeftToRight ? i : reelsCount - 1 - i;
            // Random offset in RandMin..RandMax-1, for example -5..4 with the defaults.
            int spinSpeed = UnityEngine.Random.Range(RandMin, RandMax);
            if(m_IsBonusGameActive)
            {
                // In the bonus game the raw offset is kept only when randVal is below
                // ChanceGetScatterInBonusGame; with 2 that is 2 in 100 reel spins. Otherwise the
                // reel picks an offset that avoids a scatter.
                int randVal = UnityEngine.Random.Range(0, 100);
                
                if(randVal >= ChanceGetScatterInBonusGame)
                {
                    spinSpeed = m_Reels[reelIndex].GetSpinOffsetWithoutScatter(spinSpeed);
                }
            }
            
            // The total moving symbols returned by the reels sets how many OnSymbolStopped calls
            // must arrive before the spin is scored.
            m_SpinedSymbolsCount += m_Reels[reelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, spinSpeed);
            // Every slot is reset, so the per-reel row counts start at zero for this spin.
            m_SpinedReels[i] = 0;
        }

        UpdateBetLineControls();
        SavePlayerStates ();

        if(!m_IsBonusGameActive)
        {
            m_Audio.PlayOneShot(ReelSpin);
        }
    }

    /// <summary>
    /// Forces all reels to stop and turns off the scatter-driven extension for the rest of this
    /// spin.
    /// </summary>
    public void StopSpin ()
    {
        m_Audio.Stop();
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_CanContinueSpin = false;
        foreach(CReelRamses2 reel in m_Reels)
        {
            reel.StopSpin();
        }
    }

    public float GetSpinSpeed ()
    {
        return SpinSpeed;
    }

    public Vector2 GetCellSize ()
    {
        return CellSize;
    }

    public int GetReelsCount ()
    {
        return ReelsCount;
    }

    public int GetWinSum ()
    {
        return m_WinSum;
    }

    public int GetBet()
    {
        return GetBetByIndex(m_BetLineIndex);
    }

    /// <summary>
    /// During a tournament every index maps to the same fixed bet, so bet stepping and credit
    /// checks always see m_TournamentBet.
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

    public void SetBonusIconType(ESymbolTypeRamses2 _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    /// <summary>
    /// m_BonusIconType is stored as int so that it can be obscured and saved; the cast back relies
    /// on it holding a valid enum value.
    /// </summary>
    public ESymbolTypeRamses2 GetBonusIconType()
    {
        return (ESymbolTypeRamses2)(int)m_BonusIconType;
    }

    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }

    /// <summary>
    /// Both reel sets are built from the inspector arrays, which need at least ReelsCount entries.
    /// Each reel is parented to this object and given a random starting offset.
    /// </summary>
    private void InitReels ()
    {
        m_Reels_Base = new CReelRamses2[ReelsCount];
        m_Reels_Bonus = new CReelRamses2[ReelsCount];
        m_SpinedReels = new int[ReelsCount];
        for(int i = 0; i < ReelsCount; i++)
        {
            CReelRamses2 reel = BaseReel[i];
            reel.Init (this, i);
            reel.GetComponent<Transform> ().SetParent (transform);
            reel.MoveOn (UnityEngine.Random.Range (RandMin, RandMax));
            m_Reels_Base[i] = reel;
        }

        for(int i = 0; i < ReelsCount; i++)
        {
            CReelRamses2 reel = BonusReel[i];
            reel.Init (this, i);
            reel.GetComponent<Transform> ().SetParent (transform);
            reel.MoveOn (UnityEngine.Random.Range (RandMin, RandMax));
            m_Reels_Bonus[i] = reel;
        }

        SetCurrentReel(m_IsBonusGameActive);
    }

    /// <summary>
    /// Switches which reel set m_Reels uses for spinning and shows only that set's symbols.
    /// </summary>
    public void SetCurrentReel(bool IsBonusGameActive)
    {
        if(IsBonusGameActive == false)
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
    /// Visibility is set per symbol object, not per reel.
    /// </summary>
    private void SetVisibleStatusReel(CReelRamses2[] ReelList, bool IsVisible)
    {
        foreach(CReelRamses2 _Reel in ReelList)
        {
            foreach(CSymbolRamses2 _Symbol in _Reel.m_Symbols)
            {
                _Symbol.gameObject.SetActive(IsVisible);
            }
        }
    }

    /// <summary>
    /// Clears the side-label counters, then creates one CPayLine instance per configured line.
    /// m_PayLines[i] always matches config line i.
    /// </summary>
    private void InitPayLines ()
    {
        m_LeftLabelPositionYOffsets = new int[SymbolsCount];
        m_RightLabelPositionYOffsets = new int[SymbolsCount];
        for(int i = 0; i < SymbolsCount; i++)
        {
            m_LeftLabelPositionYOffsets[i] = 0;
            m_RightLabelPositionYOffsets[i] = 0;
        }

        int linesCount = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[linesCount];
        for(int i = 0; i < linesCount; i++)
        {
            CPayLine line = Instantiate(PayLineBase);
            line.Init (this, i, linesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX);
            line.GetComponent<Transform> ().SetParent (transform);
            m_PayLines[i] = line;
        }
    }

    /// <summary>
    /// A fresh line instance is created for every scatter win, with the scatter colour and the
    /// given cells. Index 0, count 0 and the scatter flag mark it apart from the regular lines.
    /// </summary>
    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine line = Instantiate(PayLineBase);
        line.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX);
        line.GetComponent<Transform>().SetParent(transform);
        return line;
    }

    /// <summary>
    /// The grid is [reel, row] and fills as OnSymbolFinished reports symbols.
    /// </summary>
    private void InitSymbols ()
    {
        m_Symbols = new CSymbolRamses2 [ReelsCount, SymbolsCount];
    }

    /// <summary>
    /// Called as each symbol settles, with its reel and row. Row indices outside 0..SymbolsCount-1
    /// are ignored. When a reel's last visible row is in, it plays that reel's stop sound and may
    /// extend the spins of the remaining reels.
    /// </summary>
    public void OnSymbolFinished (int _ReelIndex, int _SymbolIndex, CSymbolRamses2 _Symbol)
    {
        if (_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount)
        {
            m_Symbols [_ReelIndex, _SymbolIndex] = _Symbol;
            m_SpinedReels [_ReelIndex]++;
            if(_Symbol.GetSymbolType() == ESymbolTypeRamses2.ST_SCATTER)
            {
                ++m_ScatterCount;
            }

            // Each reel reaches the SymbolsCount row count once per spin, so the block below runs
            // once per reel.
            int reelsCount = m_Reels.Length;
            if(m_SpinedReels [_ReelIndex] == SymbolsCount)
            {
                bool bHasScatter = false;
                for(int i = 0; i < SymbolsCount; i++)
                {
                    if(m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeRamses2.ST_SCATTER)
                    {
                        bHasScatter = true;
                        break;
                    }
                }

                // The scatter sound plays only if this reel shows a scatter and three scatters are
                // still possible. Example with five reels: reel 1 stopping with 2 scatters gives 2
                // + 5 - 1 - 1 = 5, which is at least 3.
                bool bCanPlayScatterEffect = (bHasScatter && (m_ScatterCount + reelsCount - _ReelIndex - 1) >= 3);
                // Scatters is indexed by how many scatters have landed so far, so it needs an
                // entry for every count that can occur.
                AudioClip reelStopSound = bCanPlayScatterEffect ? Scatters[m_ScatterCount-1] : ReelStop;
                m_Audio.PlayOneShot(reelStopSound);
                
                if(m_CanContinueSpin)
                {
                    // Two scatters before the last reel extends every later reel, each half a
                    // ScatterSpinTime longer than the one before. With 1.5 s and reel 1 stopping,
                    // reels 2, 3 and 4 get 1.5, 2.25 and 3.0 s.
                    if (m_ScatterCount >= 2 && _ReelIndex < reelsCount - 1)
                    {
                        // The bonus spin sound starts only after the scatter or stop sound has
                        // finished.
                        StartCoroutine(DelayAction(reelStopSound.length, delegate ()
                        {
                            m_Audio.Stop();
                            m_Audio.PlayOneShot(ReelSpinBonus);
                        }));

                        float ReelsMoveDeltaSec = ScatterSpinTime;
                        for(int i = _ReelIndex; i < reelsCount-1; i++)
                        {
                            m_Reels[i+1].СontinueSpin(ReelsMoveDeltaSec, ScatterSpinSpeed);
                            ReelsMoveDeltaSec += ScatterSpinTime / 2f;
                        }
                        m_CanContinueSpin = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The spin is scored only when the last moving symbol stops, after one ReelStop clip length so
    /// the final stop sound can finish.
    /// </summary>
    public void OnSymbolStopped (int _ReelIndex, int _SymbolIndex, CSymbolRamses2 _Symbol)
    {
        --m_SpinedSymbolsCount;
        if (m_SpinedSymbolsCount > 0)
        {
            return;
        }

        m_Audio.Stop ();

        StartCoroutine (DelayAction (ReelStop.length, delegate()
        {
            CheckPayLines ();
            StopSpinButton.gameObject.SetActive(false);
            m_CanShowStopSpinButton = false;
        }));
    }

    /// <summary>
    /// Receives the result of the bonus panel closing. The bonus game stays active unless it has
    /// finished; a finished bonus clears the bonus icon, marks the round for a video ad and starts
    /// the take/risk waiting effect.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        bool wasBonusGameActive = _IsBonusGameActive;
        m_IsBonusGameActive = !_IsBonusGameFinished;
        SavePlayerStates();

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        m_IsAutoSpin = false;

        if(_IsBonusGameFinished)
        {
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypeRamses2.ST_INVALID);
            PlayWaitingTakeWon();
        }
        else
        {
            // CheckBonusGameIcon saves state and returns 0, so the next free spin starts on the
            // next coroutine step.
            if(wasBonusGameActive)
            {
                float iconCheckTime = CheckBonusGameIcon();
                StartCoroutine(DelayAction(iconCheckTime, delegate()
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

    public void OnRiskGameCardSelected()
    {
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }

    /// <summary>
    /// A loss clears the pending win and leaves only the close button. A win doubles it, for
    /// example 40 to 80. A dead heat keeps the amount and only re-enables Take.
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
            m_Audio.PlayOneShot(RiskLost);
        }
        else
        {
            TakeButton.interactable = true;
            PlayWaitingTakeWon();

            if (_Result != ERiskResult.RR_DeadHeat)
            {
                m_WinSum *= 2;
                WinText.text = m_WinSum.ToString();
                SetTournamentsWin(m_WinSum);
                m_Audio.PlayOneShot(RiskWon);
            }
        }

        SavePlayerStates();
    }

    /// <summary>
    /// Once the risk panel closes, the bet is checked against the balance and the tournament
    /// against its end conditions.
    /// </summary>
    public void OnRiskGameHided()
    {
        CheckCredits();
        CheckTournamentsGame();
    }
    
    /// <summary>
    /// Each exit plays the close sound and waits ExitTimeout so the clip can play, then shuts down
    /// ads and loads the target scene.
    /// </summary>
    public override void ExitToLobby ()
    {
        m_ButtonsAudio.PlayOneShot (BackClose);
        
        StartCoroutine (DelayAction (ExitTimeout, delegate()
        {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown ();
            }

            SceneManager.LoadScene ("Lobby");
        }));
    }

    public override void ExitToFreeCredits ()
    {
        m_ButtonsAudio.PlayOneShot (BackClose);
        
        StartCoroutine (DelayAction (ExitTimeout, delegate()
        {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown ();
            }

            // The free-credits scene is told which scene to return to.
            UserManager.Instance.SetPreviorsScene("Slot1");
            SceneManager.LoadScene ("FreeCredits");
        }));
    }

    public override void ExitToTournaments()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);

        StartCoroutine(DelayAction(ExitTimeout, delegate ()
        {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown();
            }

            SceneManager.LoadScene("TournamentsMenu");
        }));
    }

    /// <summary>
    /// Line and bet stepping go through setters that validate the range and apply the click
    /// debounce.
    /// </summary>
    public void IncActivePayLines ()
    {
        SetActivePayLinesCount (m_ActivePayLinesCount + 1);
    }

    public void DecActivePayLines ()
    {
        SetActivePayLinesCount (m_ActivePayLinesCount - 1);
    }

    public void IncBetLine ()
    {
        SetBetLineIndex(m_BetLineIndex + 1);
    }

    public void DecBetLine ()
    {
        SetBetLineIndex(m_BetLineIndex - 1);
    }

    /// <summary>
    /// Grants 5 free spins and opens the bonus panel at once, hiding tournament UI the same way a
    /// scatter win does.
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
    /// Clears any won-line display before opening the info menu, then fills in the pay table for
    /// the current bet and lines.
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

        m_MenuInfo.ShowInfoMenu ();
        TryUpdateMenuInfo ();
        m_ButtonsAudio.PlayOneShot (InfoClose);
    }

    /// <summary>
    /// Auto mode takes effect at the next point where CheckPayLines or HideWonEffect would
    /// otherwise wait for the player.
    /// </summary>
    public void OnAutoButtonClick ()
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

    public void OnStopAutoButtonClick ()
    {
        if(!IsButtonClickEnabled())
        {
            return;
        }

        m_IsAutoSpin = false;
        // If won lines are still being shown, leaving auto mode hands control back to the player
        // with Take, Risk and Spin.
        if(m_IsWonEffectEnabled)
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
    /// Takes the pending win into credits, closing the risk panel first if it is open, and stops
    /// the blinking buttons.
    /// </summary>
    public void OnTakeButtonClick()
    {
        if(!IsButtonClickEnabled())
        {
            return;
        }

        if(m_IsRiskGameActive)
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
    /// Opening the risk game stops the won-line display and the blinking, and disables Risk until a
    /// result arrives.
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
    /// Closing the risk panel resets both buttons to hidden but interactable, ready for the next
    /// win.
    /// </summary>
    public void OnCloseRiskButtonClick()
    {
        m_ButtonsAudio.PlayOneShot (InfoClose);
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
    /// Moves m_WinSum into m_Credits. The sound, score, save and win reset only happen when there
    /// was a win and the balance is positive.
    /// </summary>
    private void TakeWin()
    {
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_Credits += m_WinSum;
        
        if (m_WinSum > 0 && m_Credits > 0)
        {
            m_Audio.PlayOneShot (TakeWon);

            CreditsText.text = m_Credits.ToString ();
            AddTournamentsScore(m_WinSum);
            m_WinSum = 0;
            WinText.text = m_WinSum.ToString ();
            SetTournamentsWin(m_WinSum);
            SavePlayerStates ();
        }

        // The bet check runs even with no win, so an auto-spin with no payout can still end the
        // game.
        CheckCredits();
        CheckTournamentsGame();
    }

    /// <summary>
    /// Lowers the bet index, then the line count, to the highest values the balance can cover, and
    /// calls GameOver if even one line at the chosen bet cannot be paid. Tournaments skip this and
    /// always continue.
    /// </summary>
    private bool CheckCredits ()
    {
        if(m_IsTournamentActive)
        {
            return true;
        }

        bool isGameContinue = false;
        // The pending win counts as spendable here, unlike in UpdateBetLineControls.
        int balance = m_Credits + m_WinSum;

        // Example: balance 30, bets {1, 2, 5}, index 2, 10 lines: 5×10 = 50 is too much, 2×10 = 20
        // fits, so the index becomes 1. Index 0 is taken even if unaffordable, and the line loop
        // then decides.
        for (int i = m_BetLineIndex.GetDecrypted() ; i >= 0; i--)
        {
            if (GetBetByIndex(i) * m_ActivePayLinesCount <= balance || i == 0)
            {
                m_BetLineIndex = i;
                break;
            }
        }

        // Keeps the current line count if it fits, otherwise tries one fewer down to 1; with bet 1
        // and balance 7 on 10 lines it settles on 7.
        for (int i = m_ActivePayLinesCount.GetDecrypted(); i >= 1; i--)
        {
            if (GetBet () * i <= balance)
            {
                m_ActivePayLinesCount = i;
                isGameContinue = true;
                break;
            }
        }
     
        UpdateBetLineControls ();
        if (!isGameContinue)
        {
            GameOver ();
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// Disables every control. Outside a tournament it shows the game-over menu; in a tournament it
    /// ends the tournament and shows its final score.
    /// </summary>
    public void GameOver ()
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

        m_ButtonsAudio.PlayOneShot (InfoClose);

        if(!m_IsTournamentActive)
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
    /// Valid counts are 1..number of lines; anything else, or a click inside the debounce window,
    /// is ignored without sound or save.
    /// </summary>
    private void SetActivePayLinesCount (int _Count)
    {
        if(!IsButtonClickEnabled())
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

        // Hides the old active lines before the count changes, then shows the new ones, so none
        // stay visible from either count.
        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            m_PayLines [i].HideLine ();
        }

        m_ActivePayLinesCount = _Count;

        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            m_PayLines [i].ShowLine (m_MenuInfo.isActiveAndEnabled);
        }

        UpdateBetLineControls ();
        TryUpdateMenuInfo ();
        m_ButtonsAudio.PlayOneShot (Lines);
        SavePlayerStates ();
    }

    /// <summary>
    /// Accepts only indices inside BetLineConfig; a click inside the debounce window is ignored.
    /// </summary>
    private void SetBetLineIndex (int _Index)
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

        UpdateBetLineControls ();
        TryUpdateMenuInfo ();

        m_ButtonsAudio.PlayOneShot (Bet);
        SavePlayerStates ();
    }

    /// <summary>
    /// Refreshes the bet, line and stake texts and decides which step buttons can be pressed.
    /// </summary>
    private void UpdateBetLineControls ()
    {
        BetText.text = (GetBet () * m_ActivePayLinesCount).ToString ();
        LinesText.text = m_ActivePayLinesCount.ToString ();
        BetLineText.text = GetBet ().ToString ();

        // Increase buttons need the next step to be affordable from credits alone; with bet 2, 9
        // lines and 19 credits, 2×10 = 20 blocks a tenth line.
        bool isIncLinesActive = m_ActivePayLinesCount < m_PayLines.Length && (GetBet () * (m_ActivePayLinesCount + 1) <= m_Credits);
        bool isIncBetLineActive = m_BetLineIndex < BetLineConfig.Length - 1 && (GetBetByIndex (m_BetLineIndex + 1) * m_ActivePayLinesCount <= m_Credits);
        // Any spin, bonus, won-line display, open risk panel, auto mode or unpaid win locks all
        // four step buttons.
        bool standartStatesEnabled = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

        IncLinesButton.interactable = standartStatesEnabled && isIncLinesActive;
        IncBetLineButton.interactable = standartStatesEnabled && isIncBetLineActive;
        DecLinesButton.interactable = standartStatesEnabled && m_ActivePayLinesCount > 1;
        DecBetLineButton.interactable = standartStatesEnabled && m_BetLineIndex > 0;

        // Lines beyond the active count are hidden each time this runs.
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
        {
            m_PayLines [i].HideLine ();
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

        // Hiding the base controls also hides every pay line.
        if (!_IsVisible)
        {
            for (int i = 0; i < m_PayLines.Length; i++)
            {
                m_PayLines[i].HideLine();
            }
        }
    }

    /// <summary>
    /// The pay table is refreshed only when the info menu is on screen.
    /// </summary>
    private void TryUpdateMenuInfo ()
    {
        if (!m_MenuInfo.isActiveAndEnabled)
        {
            return;
        }
        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet (), m_ActivePayLinesCount);
    }
    
    /// <summary>
    /// Centres the grid on the origin. ReelsCount / 2 and SymbolsCount / 2 are integer divisions,
    /// so with five reels and three rows, cell (0, 0) maps to (-2×1.4, -1×1.28) = (-2.8, -1.28).
    /// </summary>
    public override Vector2 CoordToPos (Vector2 _Coord)
    {
        Vector2 pos = new Vector2 ((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
        return pos;
    }

    // для раскладывания тектов в боковины на одном символе в очередь
    public override float GetLeftLabelPositionYOffset (int _SymbolIndex)
    {
        // Each call takes the next slot for this row and spreads labels alternately around the
        // centre. Slots 0, 1, 2, 3, 4 become 0, -2, 2, -4, 4, and the integer halving gives 0, -1,
        // 1, -2, 2 times CellSize.y / 5 (0.256).
        float ofset = CellSize.y / LabelOnSymbol;
        int index = m_LeftLabelPositionYOffsets [_SymbolIndex];
        ++m_LeftLabelPositionYOffsets [_SymbolIndex];
        if (index % 2 != 0)
        {
            index = -index - 1;
        }
        return index / 2 * ofset;
    }

    /// <summary>
    /// Same slot sequence as the left side but with its own counter, so the two sides fill
    /// independently.
    /// </summary>
    public override float GetRightLabelPositionYOffset (int _SymbolIndex)
    {
        float ofset = CellSize.y / LabelOnSymbol;
        int index = m_RightLabelPositionYOffsets [_SymbolIndex];
        ++m_RightLabelPositionYOffsets [_SymbolIndex];
        if (index % 2 != 0)
        {
            index *= -1;
            --index;
        }
        return index / 2 * ofset;
    }

    /// <summary>
    /// Scores every active pay line, then the scatters anywhere on the grid, and adds each win to
    /// m_WinSum and m_WonLines. It then decides what happens next: game over, a won-line display,
    /// the next bonus spin, an auto-spin, or waiting for the player.
    /// </summary>
    private void CheckPayLines ()
    {
        // Every line and scatter win is tripled in the bonus game.
        int BonusGameAddValue = IsBonusGameActive() == true ? 3 : 1;

        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();
        for (int pl = 0; pl < m_ActivePayLinesCount; pl++)
        {
            List<int> lineIconIndexList = new List<int>();
            List<CSymbolRamses2> lineIconList = new List<CSymbolRamses2>();

            List<int> wildIconIndexList = new List<int>();
            List<CSymbolRamses2> wildIconList = new List<CSymbolRamses2>();

            Vector2[] cells = PayLinesConfig.GetLineCells(pl);
            int reelsCount = cells.Length;

            // With right-to-left checking the walk starts from the line's last cell and moves
            // back.
            int firstReelIndex = (CheckType == ECheckPayLinesType.LeftToRight ? 0 : reelsCount - 1);

            bool bWildSymbolExist = false;
            // Cells hold (reel, row) as floats; they index the grid filled by OnSymbolFinished.
            CSymbolRamses2 firstSymbol = m_Symbols[(int)cells[firstReelIndex].x, (int)cells[firstReelIndex].y];

            ESymbolTypeRamses2 baseSymbol = firstSymbol.GetSymbolType();  // тип иконки дающей выигрышь
            ESymbolTypeRamses2 neighborSymbol = (baseSymbol == ESymbolTypeRamses2.ST_WILD ? ESymbolTypeRamses2.ST_INVALID : baseSymbol);     // для для проверок является ли следующая иконка дающей выигрышь

            lineIconIndexList.Add(firstReelIndex);
            lineIconList.Add(firstSymbol);

            if (baseSymbol == ESymbolTypeRamses2.ST_WILD)
            {
                wildIconIndexList.Add(firstReelIndex);
                wildIconList.Add(firstSymbol);
                bWildSymbolExist = true;
            }

            // Example, left to right: W W K K Q. The two wilds keep neighborSymbol invalid, K then
            // becomes the symbol to match, the second K extends the run, and Q ends it. This gives
            // 4 icons, 2 leading wilds and a cost based on K.
            for (int iReelIndex = 1 ; iReelIndex < cells.Length ; iReelIndex++)
            {
                int CurrentReelIndex = CheckType == ECheckPayLinesType.LeftToRight ? iReelIndex : firstReelIndex - iReelIndex;
                CSymbolRamses2 otherSymbol = m_Symbols[(int)cells[CurrentReelIndex].x, (int)cells[CurrentReelIndex].y];
                ESymbolTypeRamses2 otherSymbolType = otherSymbol.GetSymbolType();     // тип иконки следующей в линии
                // A scatter ends a line run in either position; scatters are only paid by the
                // grid-wide check below.
                if (otherSymbolType == ESymbolTypeRamses2.ST_SCATTER || neighborSymbol == ESymbolTypeRamses2.ST_SCATTER)
                {
                    break;
                }

                // A symbol that differs from the run and is not a wild ends the run. While only
                // wilds have been seen, anything matches.
                if (neighborSymbol != ESymbolTypeRamses2.ST_INVALID && neighborSymbol != otherSymbolType && otherSymbolType != ESymbolTypeRamses2.ST_WILD)
                {
                    break;
                }

                if(otherSymbolType != ESymbolTypeRamses2.ST_WILD)
                {
                    neighborSymbol = otherSymbolType;
                    firstSymbol = otherSymbol;               // значения в прогрессии, нужны для расчета выигрыша
                }
                else
                {
                    bWildSymbolExist = true;
                }

                lineIconIndexList.Add(CurrentReelIndex);
                lineIconList.Add(otherSymbol);

                // A wild joins the wild list only while every earlier position was also a wild, so
                // the list counts leading wilds only.
                if(otherSymbolType == ESymbolTypeRamses2.ST_WILD && wildIconIndexList.Count == iReelIndex)
                {
                    wildIconIndexList.Add(CurrentReelIndex);
                    wildIconList.Add(otherSymbol);
                }
            }

            int lineIconCount = lineIconIndexList.Count;                    // реальное количество иконок в линии
            int minPayLineSize = firstSymbol.GetMinSize();                  // минимальное количество заработка
            int wildCount = wildIconIndexList.Count;                        // количество Wild
            int maxReelsCount = GetReelsCount();                            // здесь можно будет контролить будут ли выигрыши если вайлдом заменить все

            // With leading wilds, a line shorter than the symbol's minimum can still pay if the
            // wild run reaches the wild's own minimum.
            if(wildCount != 0)
            {
                maxReelsCount = wildIconList[0].GetMinSize();
            }

            // A line is dropped only if neither the symbol run nor the leading-wild run is long
            // enough.
            if(lineIconCount < minPayLineSize && wildCount < maxReelsCount)
            {
                continue;
            }

            // Any wild in the run doubles the symbol win but not the wild-only win; with bet 1,
            // K.GetCost(4)×2 is compared with W.GetCost(2).
            int winMultiplyValue = (bWildSymbolExist == true ? 2 : 1);          // умножение при наличии WILD
            int lineIconCost = firstSymbol.GetCost(lineIconCount) * GetBet() * winMultiplyValue * BonusGameAddValue;   // деньги полученые за линию

            int wildIconCost = 0;
            if(wildCount != 0)
            {
                wildIconCost = wildIconList[0].GetCost(wildCount) * GetBet() * BonusGameAddValue;
            }
            
            // Обработка добавлений
            if(lineIconCost > wildIconCost)                                          // Выигрыш боле мощный
            {
                // Sound and display time depend on run length: up to 2 icons short, 3 or 4 middle,
                // 5 or more long with the longer extra display time.
                float showTime = WonEffectTime;
                EWonType wonType = EWonType.WT_BASE;
                // A run made only of wilds leaves neighborSymbol invalid, so it is switched to
                // WILD for indexing the sound lists.
                if (neighborSymbol == ESymbolTypeRamses2.ST_INVALID) neighborSymbol = ESymbolTypeRamses2.ST_WILD;
                AudioClip lineSoundWon = IconsWonShort[(int)neighborSymbol];
                if(lineIconCount > ShortWonEffectIconCount && lineIconCount < ExtraWonEffectIconCount)
                {
                    showTime = WonEffectTime;
                    wonType = EWonType.WT_BASE;
                    lineSoundWon = IconsWonMiddle[(int)neighborSymbol];
                }
                else if(lineIconCount >= ExtraWonEffectIconCount)
                {
                    showTime = ExtraWonEffectTime;
                    wonType = EWonType.WT_EXTRA;
                    lineSoundWon = IconsWonLong[(int)neighborSymbol];
                }

                // Greyscale is applied before the first won line is added; later calls return
                // early because the list is no longer empty.
                SetGreyscaleIconMode();

                foreach (CSymbolRamses2 iconToCheck in lineIconList)
                {
                    iconToCheck.ShowWonEffect(wonType);
                }

                m_WonLines.Add(new CWonLineRamses2(lineIconCost, m_PayLines[pl], lineIconIndexList, lineIconList, showTime, wonType, m_Audio, lineSoundWon));
                m_WinSum += lineIconCost;
            }
            else
            {
                // When the symbol win is not larger, the leading wilds are recorded as the win,
                // using wild sound entries at a fixed index 11 and the base display time.
                SetGreyscaleIconMode();

                AudioClip wildWonSound = IconsWonShort[11];
                if(wildCount > ShortWonEffectIconCount && wildCount < ExtraWonEffectIconCount)
                {
                    wildWonSound = IconsWonMiddle[11];
                }
                else if(wildCount >= ExtraWonEffectIconCount)
                {
                    wildWonSound = IconsWonLong[11];
                }

                foreach (CSymbolRamses2 item in lineIconList)
                {
                    item.ShowWonEffect (EWonType.WT_BASE);
                }
                m_WonLines.Add(new CWonLineRamses2 (wildIconCost, m_PayLines[pl], wildIconIndexList, wildIconList, WonEffectTime, EWonType.WT_BASE, m_Audio, wildWonSound));
                m_WinSum += wildIconCost;
            }
        }

        // Scatters pay wherever they land: every scatter on the grid is collected, and
        // scatterIndex ends up equal to their count.
        List<Vector2> scatterCells = new List<Vector2>();
        List<int> scatterIconIndexList = new List<int>();
        List<CSymbolRamses2> scatterIconList = new List<CSymbolRamses2>();
        int scatterIndex = 0;
        for (int i = 0; i < ReelsCount; i++)
        {
            for (int j = 0; j < SymbolsCount; j++)
            {
                CSymbolRamses2 item = m_Symbols [i, j];
                if (item.GetSymbolType () != ESymbolTypeRamses2.ST_SCATTER)
                {
                    continue;
                }
                scatterCells.Add (new Vector2 (i, j));
                scatterIconList.Add (item);
                scatterIconIndexList.Add (scatterIndex++);
            }
        }

        if (scatterIconList.Count > 0)
        {
            // The first scatter's minimum size decides whether the count pays at all.
            if (scatterIconList [0].GetMinSize () <= scatterIndex)
            {
                SetGreyscaleIconMode();

                CPayLine line = CreateScatterLine (scatterCells);
                // A scatter win is scaled by the total stake: GetCost(3) × bet × active lines ×
                // bonus factor.
                int win = scatterIconList [0].GetCost (scatterIndex) * GetBet () * m_ActivePayLinesCount * BonusGameAddValue;
                AudioClip lineSoundWon = scatterIndex >= 3 ? IconsWonScatterLong : IconsWonScatter;
                // Three or more scatters add a scatter-type line and lock Take and Risk, since
                // finishing its effect starts the bonus game. Fewer scatters pay as a base win.
                if (scatterIndex >= 3)
                {
                    m_WonLines.Add (new CWonLineRamses2 (win, line, scatterIconIndexList, scatterIconList, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, lineSoundWon));
                    TakeButton.interactable = false;
                    RiskButton.interactable = false;
                }
                else
                {
                    m_WonLines.Add (new CWonLineRamses2 (win, line, scatterIconIndexList, scatterIconList, ScatterEffectTime, EWonType.WT_BASE, m_Audio, lineSoundWon));
                    foreach (CSymbolRamses2 item in scatterIconList)
                    {
                        item.ShowWonEffect (EWonType.WT_BASE);
                    }
                }
                m_WinSum += win;
            }
        }

        // The total is shown and saved before any follow-up, so a restart from here pays it
        // through Init.
        WinText.text = m_WinSum.ToString ();
        SetTournamentsWin(m_WinSum);
        SavePlayerStates ();
        // A failed credit check has already called GameOver.
        if (!m_IsTournamentActive && !CheckCredits ())
        {
            return;
        }

        if(m_IsBonusGameActive)
        {
            m_BonusGame.SetWinText(m_WinSum);
        }

        // With no win, a tournament that cannot continue ends here.
        if (m_WonLines.Count == 0 && !CheckTournamentsGame())
        {
            return;
        }

        if (!m_IsAutoSpin)
        {        
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }

        // Won lines start the timed display, reset to a first pass. Without a win, the bonus game
        // moves on to the next spin and auto mode takes (a zero win) and spins again.
        if (m_WonLines.Count > 0)
        {
            if (!m_IsAutoSpin)
            {
                TakeButton.gameObject.SetActive(true);
                RiskButton.gameObject.SetActive(true);
            }
            m_IsWonEffectShowFirstTime = true;
            ShowAllWonEffects ();
        }
        else
        {
            if(m_IsBonusGameActive)
            {
                float iconCheckTime = CheckBonusGameIcon();
                StartCoroutine(DelayAction(iconCheckTime, delegate ()
                {
                    OnBonusEffectFinished();
                }));
            }
            else if(m_IsAutoSpin)
            {
                TakeWin();

                StartCoroutine(DelayAction(AutoSpinTimeout, delegate()
                {
                    StartSpin();
                }));
            }
        }
    }

    /// <summary>
    /// Turns every placed symbol grey, only for the greyscale effect type and only while no won
    /// line is recorded yet.
    /// </summary>
    private void SetGreyscaleIconMode()
    {
        if(m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count > 0)
        {
            return;
        }

        foreach(CSymbolRamses2 item in m_Symbols)
        {
            if(item != null)
            {
                item.SetGrayScaleMode();
            }
        }
    }

    // Отображение выигрышных иконок
    private void ShowAllWonEffects()
    {
        // Restarts the cycle from the first won line and pauses bonus background audio; it needs
        // at least one entry in m_WonLines.
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0.0f;
        m_WonLinesIndex = 0;

        if(m_IsBonusGameActive)
        {
            m_BonusBackAudio.Pause();
        }

        ShowWonEffect();
    }

    /// <summary>
    /// Stops current audio and returns every line, symbol and won line to its normal look; used
    /// before each spin and whenever the display must stop.
    /// </summary>
    private void HideAllWonEffects()
    {
        if(m_Audio.isPlaying)
        {
            m_Audio.Stop();
        }

        foreach (CPayLine line in m_PayLines)
        {
            line.HideOutLines();
            line.SetLabelBaseColor();
        }

        foreach (CSymbolRamses2 sym in m_Symbols)
        {
            if(sym != null)
            {
                sym.SetBaseColor ();
                sym.HideWonEffect ();
            }
        }

        if(m_WonLines != null)
        {
            foreach (CWonLineRamses2 wonLine in m_WonLines)
            {
                wonLine.HideWonEffect (false);
            }
        }
    }

    /// <summary>
    /// Shows the won line at m_WonLinesIndex and sets how long Update keeps it up before
    /// HideWonEffect moves on.
    /// </summary>
    private void ShowWonEffect()
    {
        SetDarkColor();

        CWonLineRamses2 wLine = m_WonLines[m_WonLinesIndex];
        m_EffectTimeout = m_IsWonEffectShowFirstTime == true ? wLine.GetShowTime() : WonEffectShowSecondTime;

        if(wLine.IsScatter()) // хз чего но Scatter не успевает все цифры погасить, значит можно
        {
            foreach(CSymbolRamses2 item in m_Symbols)
            {
                item.HideWonEffect();
            }
        }

        wLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    /// <summary>
    /// Runs when the current line's time is up. It moves to the next won line, and after the last
    /// one decides what the round does next.
    /// </summary>
    private void HideWonEffect()
    {
        m_WonEffectTime = 0.0f;
        // Read before the index moves, so it refers to the last line shown; a scatter win is
        // always last, so this detects it at the end of the cycle.
        bool isScattter = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);
        ++m_WonLinesIndex;

        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
            return;
        }

        // After the last line, the next cycle counts as a repeat, using the shorter display time.
        m_IsWonEffectEnabled = false;
        bool bWasFirstShow = m_IsWonEffectShowFirstTime;
        m_IsWonEffectShowFirstTime = false;
        m_WonLinesIndex = 0;

        foreach (CPayLine line in m_PayLines)
        {
            line.HideOutLines();
            line.SetLabelBaseColor();
        }

        if(m_IsBonusGameActive)
        {
            m_BonusBackAudio.Play();
        }

        // A scatter line starts the bonus game: a new game gets BonusSpinCount spins, a running
        // one adds them. The bonus panel then takes over, and state is saved with the bonus flag
        // set.
        if(isScattter)
        {
            SetDarkColor();

            if(!m_IsBonusGameActive)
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
        else
        {
            // A non-scatter ending either continues the bonus game, takes the win and auto-spins
            // again, or replays the display for the player.
            if(m_IsBonusGameActive)
            {
                float iconCheckTime = CheckBonusGameIcon();
                StartCoroutine(DelayAction(iconCheckTime, delegate()
                {
                    OnBonusEffectFinished();
                }));
            }
            else if(m_IsAutoSpin)
            {
                TakeWin();

                if (!CheckTournamentsGame())
                {
                    return;
                }

                StartCoroutine(DelayAction(AutoSpinTimeout, delegate()
                {
                    StartSpin();
                }));
            }
            else
            {
                ShowAllWonEffects();
                // The blinking take/risk prompt starts only after the first complete pass, not on
                // every repeat.
                if(bWasFirstShow)
                {
                    PlayWaitingTakeWon();
                }
            }
        }
    }

    /// <summary>
    /// Dims all symbols (greyscale mode only) and all line labels so the current won line stands
    /// out.
    /// </summary>
    private void SetDarkColor()
    {
        if(m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolRamses2 item in m_Symbols)
            {
                item.SetDarkColor();
            }
        }

        foreach (CPayLine line in m_PayLines)
        {
            line.SetLabelDarkColor();
        }
    }

    /// <summary>
    /// Shows the finished bonus panel, clears the free spins and offers Take and Risk for the
    /// accumulated win.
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
    /// Waits in scaled game time, then runs the callback; used for every timed step here.
    /// </summary>
    private IEnumerator DelayAction (float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds (_DeltaTime);
        _Callback ();
    }
    
    /// <summary>
    /// Saves state and returns the delay before the next bonus step, which is currently 0.
    /// </summary>
    private float CheckBonusGameIcon()
    {
        SavePlayerStates();
        return 0.0f;
    }

    /// <summary>
    /// Continues the bonus game while free spins remain, otherwise finishes it.
    /// </summary>
    private void OnBonusEffectFinished()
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
    /// Enables Take and Risk and restarts the blinking loop, stopping the previous loop coroutine
    /// so two loops do not run at once.
    /// </summary>
    private void PlayWaitingTakeWon()
    {
        TakeButton.interactable = true;
        RiskButton.interactable = true;
        m_IsWaitingEnabled = true;
        if(m_WaitingCoroutine != null)
        {
            StopCoroutine(m_WaitingCoroutine);
        }
        PlayWaitingEffect();
    }

    /// <summary>
    /// Each round schedules four sprite swaps PlayWaitingEffectTime / 4 apart (0, 0.5, 1.0, 1.5 s
    /// with 2 s), alternating between Take and Risk, then schedules itself again.
    /// </summary>
    private void PlayWaitingEffect()
    {
        if(!m_IsWaitingEnabled)
        {
            return;
        }

        float deltaTime = 0.0f;
        int iterations = 4;
        for(int i = 0; i < iterations; i++)
        {
            deltaTime = PlayWaitingEffectTime / iterations * i;
            // Declared inside the loop, so each callback keeps its own value.
            bool bTakeButtonEnabled = i % 2 == 0;
            StartCoroutine(DelayAction(deltaTime, delegate() { SetTakeRiskButtonSprite(bTakeButtonEnabled, !bTakeButtonEnabled); }));
        }

        m_Audio.PlayOneShot(WaitingTakeWon);
        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, delegate () { PlayWaitingEffect(); }));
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

    /// <summary>
    /// Does nothing once waiting is off, so swaps still scheduled from the last round cannot change
    /// the sprites after a stop.
    /// </summary>
    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        if (!m_IsWaitingEnabled)
        {
            return;
        }

        TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }

    /// <summary>
    /// Outside tournaments, bonus state goes to ObscuredPrefs and the rest to UserManager. During a
    /// tournament, the pending win and bonus state go to the tournament object and credits are not
    /// saved.
    /// </summary>
    public override void SavePlayerStates ()
    {
        if(!m_IsTournamentActive)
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
            m_TournamentGame.SavePlayerStates((int)m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
        }
    }

    /// <summary>
    /// Reads the tournament flag first, since it decides where every other value comes from.
    /// Missing keys fall back to defaults: no win, no bonus game, bonus icon -1.
    /// </summary>
    private void LoadPlayerStates()
    {
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");
        if(!m_IsTournamentActive)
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
            // A tournament always starts from DefaultCredits and bet index 0 with its own fixed
            // bet, and restores the pending win and bonus state from the tournament data.
            CCurrentTournamentData currentTournament = UserManager.Instance.GetCurrentTournament();
            m_Credits = DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = 0;
            m_TournamentBet = currentTournament.m_Bet;
            m_WinSum = currentTournament.m_WinSum;
            m_IsBonusGameActive = currentTournament.m_IsBonusGameActive;
            m_BonusIconType = currentTournament.m_BonusIconType;
            m_BonusSpinCount = currentTournament.m_BonusSpinCount;

            m_TournamentGame.LoadPlayerStates(currentTournament.m_ID, currentTournament.m_Score, currentTournament.m_SpinCount, currentTournament.m_TimeLeft);
        }
    }

    /// <summary>
    /// Shows a video ad only once after a finished bonus game, then clears the flag.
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
    /// Accepts a click only if ButtonDisabledTime has passed since the last accepted one, and
    /// restarts the window when it does.
    /// </summary>
    private bool IsButtonClickEnabled()
    {
        if(m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            return false;
        }

        m_ButtonDisabledTimeout = 0.0f;
        return true;
    }

    /// <summary>
    /// Tournament-only forwarders: they do nothing outside a tournament.
    /// </summary>
    private void SetTournamentsWin(int _Win)
    {
        if(!m_IsTournamentActive)
        {
            return;
        }

        m_TournamentGame.SetWin(_Win);
    }

    private void AddTournamentsScore(int _Score)
    {
        if(!m_IsTournamentActive)
        {
            return;
        }

        m_TournamentGame.AddScore(_Score);
    }

    /// <summary>
    /// Ends a tournament that cannot continue, outside the bonus game, by stopping auto mode and
    /// calling GameOver. It returns false in that case.
    /// </summary>
    private bool CheckTournamentsGame()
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
    /// A time-up notice is ignored while won lines are still showing, reels are moving or a bonus
    /// game is running.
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
