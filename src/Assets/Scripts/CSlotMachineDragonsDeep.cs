/*
 * Runs one slot machine scene. It loads saved or tournament state, spins the reels and scores pay
 * lines and scatters. It then shows each win in turn, and leads into bonus free spins, the risk
 * game, taking the win, auto spin or game over. StartSpin starts the reels. Each reel calls
 * OnSymbolFinished for every symbol that lands and OnSymbolStopped for every symbol that stops.
 * When the stop count reaches zero, CheckPayLines fills m_WonLines and adds to m_WinSum, and
 * Update then walks those lines through HideWonEffect. Credits, win sum, bet, lines and bonus
 * state are shared by all these steps and are saved through SavePlayerStates after most changes,
 * to the tournament game when a tournament is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;
using TMPro;
using System;
using UnityEngine.SceneManagement;

/// <summary>
/// Start takes this AudioSource as m_Audio, which plays the reel, win, risk and waiting sounds.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineDragonsDeep : CSlotMachineBase
{
    /// <summary>
    /// Sets which reel starts first in StartSpin and which end of each pay line CheckPayLines reads
    /// from.
    /// </summary>
    public ECheckPayLinesType CheckType;
    /// <summary>
    /// Starting credits when no "Credits" key is saved, and the credits used in every tournament.
    /// </summary>
    public int DefaultCredits = 1000;
    public int DefaultBetIndex;
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2.0f;
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;
    /// <summary>
    /// Start replaces both bounds with UserManager values. They go to Random.Range(int, int), whose
    /// upper bound is exclusive, so -5 and 5 give steps from -5 to 4.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;
    /// <summary>
    /// Percent chance per reel, in bonus spins, that the random step is kept as rolled. A roll of
    /// 0..99 at or above this value makes the reel use GetSpinOffsetWithoutScatter instead.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;
    /// <summary>
    /// Multiplied by each reel's place in the start order, so reels start one after another.
    /// </summary>
    public float ReelDelayTime = 0.4f;
    /// <summary>
    /// Seconds after a manual base spin starts before Update shows the stop button.
    /// </summary>
    public float ShowStopSpinButtonTimeOut = 1.6f;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    public float AutoSpinTimeout = 0.5f;

    /// <summary>
    /// BaseReel and BonusReel each need at least ReelsCount entries. InitReels sets up both sets,
    /// and m_Reels points at whichever set SetCurrentReel picked.
    /// </summary>
    public CReelDragonsDeep[] BaseReel;
    public CReelDragonsDeep[] BonusReel;
    private CReelDragonsDeep[] m_Reels;
    private CReelDragonsDeep[] m_Reels_Base;
    private CReelDragonsDeep[] m_Reels_Bonus;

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
    /// Bet per line, indexed by m_BetLineIndex; GetBetByIndex reads it only outside tournaments.
    /// </summary>
    public int[] BetLineConfig;

    public CBonusGameDragonsDeep m_BonusGame;
    public CRiskGameDragonsDeep m_RiskGame;

    private CPayLine[] m_PayLines;
    /// <summary>
    /// Landed symbols by [reel, row], filled by OnSymbolFinished. Pay-line cells give reel as x and
    /// row as y.
    /// </summary>
    private CSymbolDragonsDeep[,] m_Symbols;
    /// <summary>
    /// Symbols still moving: the sum of every reel's StartSpin result, decreased in
    /// OnSymbolStopped. Zero or less means the reels are idle.
    /// </summary>
    private int m_SpinedSymbolsCount;
    /// <summary>
    /// Symbols landed per reel this spin; a reel is fully landed when its count reaches
    /// SymbolsCount.
    /// </summary>
    private int[] m_SpinedReels;
    /// <summary>
    /// One counter per row; each label-offset call takes the next value from it.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets;
    private int[] m_RightLabelPositionYOffsets;
    /// <summary>
    /// Wins of the last scored spin in display order. When a scatter win exists it is added last.
    /// m_WonLinesIndex is the one now showing.
    /// </summary>
    private List<CWonLineDragonsDeep> m_WonLines;
    private int m_WonLinesIndex;
    /// <summary>
    /// On the first pass each line is shown for its own time; later passes use
    /// WonEffectShowSecondTime.
    /// </summary>
    private bool m_IsWonEffectShowFirstTime = true;
    private bool m_IsWonEffectEnabled;
    /// <summary>
    /// Seconds since the last accepted button click, checked by IsButtonClickEnabled.
    /// </summary>
    private float m_ButtonDisabledTimeout;

    /// <summary>
    /// World size of one reel cell, used by CoordToPos and by label spacing.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.415f, 1.28f);
    /// <summary>
    /// How many label steps one cell height is split into.
    /// </summary>
    public static int LabelOnSymbol = 5;
    private float ButtonDisabledTime = 0.3f;

    private float WonEffectShowSecondTime = 1.0f;
    private float WonEffectTime = 2.0f;
    private float ExtraWonEffectTime = 4.0f;
    private float ScatterEffectTime = 6.0f;
    private float m_WonEffectTime;
    private float m_EffectTimeout;
    private bool m_CanShowStopSpinButton = false;
    private float m_ShowStopSpinButtonTime = 0;

    /// <summary>
    /// A run longer than 2 and shorter than 5 uses the middle sound; 5 or more uses the extra
    /// effect and long sound.
    /// </summary>
    private int ShortWonEffectIconCount = 2;
    private int ExtraWonEffectIconCount = 5;

    /// <summary>
    /// Money and bonus values are held as anti-cheat obscured types and convert implicitly to plain
    /// values in arithmetic.
    /// </summary>
    private ObscuredInt m_Credits = 0;

    private ObscuredInt m_BetLineIndex = 0;
    private ObscuredInt m_ActivePayLinesCount = 0;

    private ObscuredInt m_WinSum = 0;

    private bool m_IsAutoSpin;

    private ObscuredBool m_IsBonusGameActive = false;
    /// <summary>
    /// Set when a bonus game finishes; TryShowVideoAds reads and clears it.
    /// </summary>
    private bool m_WasBonusGamePlaing;
    private bool m_IsRiskGameActive = false;
    /// <summary>
    /// -1 is the value used when no bonus icon type is saved.
    /// </summary>
    private ObscuredInt m_BonusIconType = -1;
    private ObscuredInt m_BonusSpinCount = 0;
    private int m_ScatterCount = 0;
    /// <summary>
    /// Allows the scatter spin extension in OnSymbolFinished once per spin; it is cleared after use
    /// or by StopSpin.
    /// </summary>
    private bool m_CanContinueSpin = false;

    /// <summary>
    /// The waiting effect loops while this flag is set; m_WaitingCoroutine is the pending restart
    /// of that loop.
    /// </summary>
    private bool m_IsWaitingEnabled = false;
    private Coroutine m_WaitingCoroutine;
    private float PlayWaitingEffectTime = 2;
    /// <summary>
    /// Grayscale mode greys the grid at the first win and lets SetDarkColor darken symbols.
    /// </summary>
    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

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

    private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;
    /// <summary>
    /// Button sounds play on their own source, so the m_Audio.Stop calls made when effects are
    /// hidden do not cut them off.
    /// </summary>
    [HideInInspector] public AudioSource m_ButtonsAudio;

    public float ExitTimeout = 1.0f;
    /// <summary>
    /// Scatters that awarded bonus spins, added up across retriggers in one bonus game.
    /// </summary>
    private int TotalQtyWinScatters;
    /// <summary>
    /// Saved state must be loaded before Init, because Init reads the tournament flag, bonus state
    /// and win sum. The frame rate stays at 10 during setup and Init raises it to 40 with vsync at
    /// its end.
    /// </summary>
    private void Start() 
    {
        TotalQtyWinScatters = 0;

        if (m_AdsSystem != null)
            m_AdsSystem.ShowBanners();

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 10;

        // All four cameras must exist under these names. Each takes DisplayAspect.
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

        // Server or profile values from UserManager replace the values set in the inspector.
        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        // The key is set before LoadPlayerStates reads any ObscuredPrefs value.
        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;

        LoadPlayerStates();

        Init();
    }

    /// <summary>
    /// Loaded from ObscuredPrefs in LoadPlayerStates. It switches bets, spin cost and saving to the
    /// tournament game.
    /// </summary>
    public ObscuredBool m_IsTournamentActive = false;
    /// <summary>
    /// Replaced by the current tournament's bet on load; in a tournament GetBetByIndex returns it
    /// for every index.
    /// </summary>
    private int m_TournamentBet = 10;
    public CTournamentGame m_TournamentGame;
    /// <summary>
    /// Builds pay lines, reels and the symbol grid, then wires the sub-games and menu to this
    /// machine. It resumes a saved bonus game or tournament and settles any pending win. Pay lines
    /// must exist before UpdateBetLineControls runs at the end.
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

        // A saved bonus game with spins left reloads and spins at once. One with no spins left is
        // dropped and the base reels are shown again.
        if (m_IsBonusGameActive == true)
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

        if (m_IsTournamentActive == true)
        {
            m_TournamentGame.StartGame();
        }

        // A win left from an earlier session outside a bonus game is paid straight into credits,
        // and into the tournament score, instead of being offered again.
        if (m_IsBonusGameActive == false && m_WinSum > 0)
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

        // Created only here, after a possible resume StartSpin above; HideAllWonEffects, reached
        // from that call, skips the list while it is null.
        m_WonLines = new List<CWonLineDragonsDeep>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    /// <summary>
    /// Advances three timers each frame: the click debounce, up to ButtonDisabledTime; the delay
    /// before the stop button shows; and the display time of the current win, which moves on
    /// through HideWonEffect once it passes m_EffectTimeout.
    /// </summary>
    private void Update()
    {
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            m_ButtonDisabledTimeout += Time.deltaTime;
        }

        if (m_CanShowStopSpinButton == true)
        {
            m_ShowStopSpinButtonTime += Time.deltaTime;
            if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
            {
                StopSpinButton.gameObject.SetActive(true);
                m_ShowStopSpinButtonTime = 0;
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
    /// Resets win display state and pays for the spin: a bonus spin uses one free spin, a
    /// tournament spin goes to the tournament game, and a base spin costs bet times lines. For
    /// example, bet 5 on 10 lines costs 50 credits. Each reel then starts, and the returned symbol
    /// counts become the stop countdown.
    /// </summary>
    public void StartSpin()
    {
        m_ScatterCount = 0;
        m_CanContinueSpin = true;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        if (m_IsBonusGameActive == true)
        {
            m_BonusSpinCount--;
            m_BonusGame.SetSpinCountText(m_BonusSpinCount);
        }
        else if (m_IsTournamentActive == true)
        {
            m_TournamentGame.Spin();
        }
        else
        {
            m_Credits -= (GetBet() * m_ActivePayLinesCount);
            CreditsText.text = m_Credits.ToString();
            m_WasBonusGamePlaing = false;
        }          
        
        SpinButton.interactable = false;

        // The stop button timer and Auto button apply only to manual base spins.
        if (m_IsAutoSpin == false && m_IsBonusGameActive == false)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0;
            AutoButton.gameObject.SetActive(true);
        }

        m_SpinedSymbolsCount = 0;
        int ReelQty = m_Reels.Length;
        for (int i = 0; i < ReelQty; ++i)
        {
            // RightToLeft starts the last reel first. With 5 reels, i = 0 picks reel 4 with delay
            // 0, and i = 1 picks reel 3 with a delay of 0.4.
            int ReelIndex = CheckType == ECheckPayLinesType.LeftToRight ? i : ReelQty - 1 - i;

            int randStep = UnityEngine.Random.Range(RandMin, RandMax);
            if (m_IsBonusGameActive == true)
            {
                // In bonus spins, unless the 0..99 roll falls below ChanceGetScatterInBonusGame,
                // the reel swaps the rolled step for one that lands without a scatter.
                if (UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
                    randStep = m_Reels[ReelIndex].GetSpinOffsetWithoutScatter(randStep);
            }


            m_SpinedSymbolsCount += m_Reels[ReelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, randStep);

            // Indexed by start order, but the loop covers every index, so every reel's count is
            // reset.
            m_SpinedReels[i] = 0;
        }        
        UpdateBetLineControls();
        // Saving here stores the debited credits before the spin result is known.
        SavePlayerStates();

        if (m_IsBonusGameActive == false)
            m_Audio.PlayOneShot(ReelSpin);
    }

    /// <summary>
    /// Cuts the spin short on every reel. Clearing m_CanContinueSpin stops OnSymbolFinished from
    /// extending reels once the spin has been stopped by hand.
    /// </summary>
    public void StopSpin()
    {
        m_Audio.Stop();
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_CanContinueSpin = false;

        foreach (CReelDragonsDeep reel in m_Reels)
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
    /// In a tournament the index is ignored and the tournament bet is returned.
    /// </summary>
    public int GetBetByIndex(int BetIndex)
    {
        return m_IsTournamentActive == false ? BetLineConfig[BetIndex] : m_TournamentBet;
    }

    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    public void SetBonusIconType(ESymbolTypeDragonsDeep _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    public ESymbolTypeDragonsDeep GetBonusIconType()
    {
        return (ESymbolTypeDragonsDeep)(int)m_BonusIconType;
    }

    /// <summary>
    /// 3 scatters give 5 spins, 4 give 10, and any other count gives 25. HideWonEffect calls this
    /// only for 3 or more.
    /// </summary>
    public int GetBonusSpinCount(int QtyWinScatter)
    {
        if (QtyWinScatter == 3)
            return 5;
        else if (QtyWinScatter == 4)
            return 10;

        return 25;
    }

    /// <summary>
    /// Both reel sets are set up and moved by a random step, so the grid does not start the same
    /// each time. SetCurrentReel then shows the set that matches the loaded bonus state.
    /// </summary>
    private void InitReels()
    {
        m_Reels_Base = new CReelDragonsDeep[ReelsCount];
        m_Reels_Bonus = new CReelDragonsDeep[ReelsCount];
        m_SpinedReels = new int[ReelsCount];

        for (int i = 0; i < ReelsCount; ++i)
        {
            CReelDragonsDeep Reel = BaseReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(transform);
            Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            m_Reels_Base[i] = Reel;
        }

        for (int i = 0; i < ReelsCount; ++i)
        {
            CReelDragonsDeep Reel = BonusReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(transform);
            Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            m_Reels_Bonus[i] = Reel;
        }

        SetCurrentReel(m_IsBonusGameActive);
    }

    /// <summary>
    /// Points m_Reels at the chosen set, shows its symbols and hides the other set's symbols.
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

    private void SetVisibleStatusReel(CReelDragonsDeep[] ReelList, bool IsVisible)
    {
        foreach (CReelDragonsDeep _Reel in ReelList)
            foreach (CSymbolDragonsDeep _Symbol in _Reel.m_Symbols)
                _Symbol.gameObject.SetActive(IsVisible);
    }

    /// <summary>
    /// Resets each row's label counters and creates one CPayLine per configured line. m_PayLines[i]
    /// pairs with config line i, which CheckPayLines relies on when it reads cells by index.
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

        int PayLinesCount = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[PayLinesCount];
        for (int i = 0; i < PayLinesCount; ++i)
        {
            CPayLine PayLine = Instantiate(PayLineBase);
            PayLine.Init(this, i, PayLinesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
            PayLine.GetComponent<Transform>().SetParent(transform);
            m_PayLines[i] = PayLine;
        }
    }

    /// <summary>
    /// Builds a new line through the cells of every scatter on the grid, in the scatter color, each
    /// time scatters pay.
    /// </summary>
    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine ScatterLine = Instantiate(PayLineBase);
        ScatterLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
        ScatterLine.GetComponent<Transform>().SetParent(transform);
        return ScatterLine;
    }

    private void InitSymbols()
    {
        m_Symbols = new CSymbolDragonsDeep[ReelsCount, SymbolsCount];
    }

    /// <summary>
    /// Records a landed symbol, but only for rows 0..SymbolsCount-1; symbols reported at other rows
    /// are ignored. When a reel is fully landed, it picks the stop sound and may extend the
    /// remaining reels for a scatter chance.
    /// </summary>
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolDragonsDeep _Symbol)
    {
        if (_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount)
        {
            m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
            ++m_SpinedReels[_ReelIndex];

            if (_Symbol.GetSymbolType() == ESymbolTypeDragonsDeep.ST_SCATTER)
                ++m_ScatterCount;

            int ReelCount = m_Reels.Length;
            if (m_SpinedReels[_ReelIndex] == SymbolsCount)
            {
                bool IsContainScatter = false;
                for (int i = 0; i < SymbolsCount; ++i)
                {
                    if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeDragonsDeep.ST_SCATTER)
                    {
                        IsContainScatter = true;
                        break;
                    }
                }

                // Plays a scatter sound if this reel holds a scatter and the scatters so far plus
                // the reels after this one can still reach 3. With 5 reels and 1 scatter, reel 2
                // gives 1 + 5 - 2 - 1 = 3, so Scatters[0] plays; reel 3 gives 2, so ReelStop
                // plays.
                bool CheckForScatter = IsContainScatter == true && (m_ScatterCount + ReelCount - _ReelIndex - 1 >= 3);
                // Scatters needs a clip for each scatter count that can reach this line.
                AudioClip clip = CheckForScatter == true ? Scatters[m_ScatterCount - 1] : ReelStop;

                m_Audio.PlayOneShot(clip);

                // Once two scatters have landed before the last reel, each later reel keeps
                // spinning: the next one for ScatterSpinTime and each after it for half that more.
                // With 1.5, that is 1.5, 2.25 and 3.0 seconds. After the stop clip, the loop
                // switches to ReelSpinBonus.
                if (m_CanContinueSpin == true && m_ScatterCount >= 2 && _ReelIndex < ReelCount - 1)
                {
                    StartCoroutine(DelayAction(clip.length, () =>
                    {
                        m_Audio.Stop();
                        m_Audio.PlayOneShot(ReelSpinBonus);
                    }));
                    
                    float Delay = ScatterSpinTime;
                    for (int i = _ReelIndex; i < ReelCount - 1; ++i)
                    {
                        m_Reels[i + 1].СontinueSpin(Delay, ScatterSpinSpeed);
                        Delay += ScatterSpinTime / 2;
                    }
                    m_CanContinueSpin = false;
                }
            }
        }
    }

    /// <summary>
    /// When the last moving symbol stops, it waits one ReelStop clip length and then scores the
    /// spin and hides the stop button.
    /// </summary>
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolDragonsDeep _Symbol)
    {
        --m_SpinedSymbolsCount;
        if (m_SpinedSymbolsCount <= 0)
        {
            m_Audio.Stop();
            StartCoroutine(DelayAction(ReelStop.length, () =>
            {
                CheckPayLines();
                StopSpinButton.gameObject.SetActive(false);
                m_CanShowStopSpinButton = false;
            }));
        }
    }

    /// <summary>
    /// Called when the bonus panel closes. The bonus stays active unless the panel reports it
    /// finished, and auto spin is always turned off. A finished bonus marks a video ad as due,
    /// clears the bonus icon type and starts the Take/Risk blinking. Otherwise the next free spin
    /// starts, after CheckBonusGameIcon's returned delay when a bonus was already running.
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

        if (_IsBonusGameFinished)
        {
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypeDragonsDeep.ST_INVALID);
            PlayWaitingTakeWon();
        }
        else
        {
            if (WasBonusGameActive == true)
            {
                float Timeout = CheckBonusGameIcon();
                StartCoroutine(DelayAction(Timeout, () => {
                    StartSpin();
                }));
            }
            else
                StartSpin();
        }
    }

    /// <summary>
    /// Locks Take and Risk while a risk card is being resolved.
    /// </summary>
    public void OnRiskGameCardSelected()
    {
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }

    /// <summary>
    /// A loss sets the win to 0, saves it and leaves only the close button. A win doubles it, so 40
    /// becomes 80, and saves it. A dead heat keeps the win as it is and returns before saving or
    /// playing a sound. In every case but a loss, Take comes back and the waiting blink starts.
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
                return;

            m_WinSum = m_WinSum * 2;
            WinText.text = m_WinSum.ToString();
            SetTournamentsWin(m_WinSum);
            SavePlayerStates();
            m_Audio.PlayOneShot(RiskWon);
        }
    }

    /// <summary>
    /// After the risk panel hides, bet and lines are fitted to the remaining money again and the
    /// tournament end is checked.
    /// </summary>
    public void OnRiskGameHided()
    {
        CheckCredits();
        CheckTournamentsGame();
    }

    /// <summary>
    /// Plays the close sound and waits ExitTimeout so it can be heard, then shuts down ads and
    /// loads the Lobby scene.
    /// </summary>
    public override void ExitToLobby()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, () =>
        {
            if (m_AdsSystem != null)
                m_AdsSystem.Shutdown();
            SceneManager.LoadScene("Lobby");
        }));
    }

    /// <summary>
    /// Same exit path, but it first stores this scene's name in UserManager before loading
    /// FreeCredits.
    /// </summary>
    public override void ExitToFreeCredits()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, () =>
        {
            if (m_AdsSystem != null)
                m_AdsSystem.Shutdown();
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
                m_AdsSystem.Shutdown();
            SceneManager.LoadScene("TournamentsMenu");
        }));
    }

    /// <summary>
    /// Bounds, debounce and saving are handled in SetActivePayLinesCount.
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
    /// Debug shortcut: grants 5 bonus spins as if 3 scatters had won and opens the bonus panel. The
    /// flag is set after ShowPanel, so the panel and tournament UI see whether a bonus was already
    /// running.
    /// </summary>
    public void OnCheatBonusButtonClick()
    {
        m_BonusSpinCount = 5;
        TotalQtyWinScatters = 3;
        m_BonusGame.ShowPanel(m_IsBonusGameActive, false, TotalQtyWinScatters);

        if (m_IsTournamentActive == true && m_IsBonusGameActive == false)
            m_TournamentGame.SetUIVisible(false, true);
        
        m_IsBonusGameActive = true;
    }

    /// <summary>
    /// Shows or hides the debug panel.
    /// </summary>
    public void OnCheatSwitchEffectButtonClick()
    {
        DebugPanel.SetActive(!DebugPanel.activeSelf);
    }

    /// <summary>
    /// Stops the win display and opens the info menu. The pay table is refreshed after the menu is
    /// shown, because TryUpdateMenuInfo does nothing while the menu is inactive.
    /// </summary>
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
    /// Only sets the auto flag and swaps buttons; the next spin starts from the end of
    /// CheckPayLines or HideWonEffect, which take the win and spin again after AutoSpinTimeout.
    /// </summary>
    public void OnAutoButtonClick()
    {
        if (IsButtonClickEnabled() == false)
            return;

        m_IsAutoSpin = true;
        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(true);
        SpinButton.interactable = false;
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;

        m_ButtonsAudio.PlayOneShot(AutoStart);
    }

    /// <summary>
    /// If wins are still being shown, the player gets Take, Risk and Spin back; otherwise only the
    /// Auto button returns.
    /// </summary>
    public void OnStopAutoButtonClick()
    {
        if (IsButtonClickEnabled() == false)
            return;

        m_IsAutoSpin = false;
        if (m_IsWonEffectEnabled == true)
        {
            AutoButton.gameObject.SetActive(false);
            TakeButton.gameObject.SetActive(true);
            RiskButton.gameObject.SetActive(true);
            SpinButton.interactable = true;
        }
        else
            AutoButton.gameObject.SetActive(true);

        StopAutoButton.gameObject.SetActive(false);

        m_ButtonsAudio.PlayOneShot(AutoStop);
    }

    /// <summary>
    /// An open risk game is closed first; that path hides Take and Risk and may show an ad.
    /// TryShowVideoAds runs again after TakeWin, but the flag is cleared on the first call, so at
    /// most one video plays.
    /// </summary>
    public void OnTakeButtonClick()
    {
        if (IsButtonClickEnabled() == false)
        {
            return;
        }

        if (m_IsRiskGameActive == true)
            OnCloseRiskButtonClick();

        StopWaitingEfect();


        TakeButton.gameObject.SetActive(false);
        RiskButton.gameObject.SetActive(false);

        TakeWin();
        TryShowVideoAds();
    }

    /// <summary>
    /// Opens the risk panel; unlike most buttons this one is not debounced. Effects are hidden so
    /// the panel is not covered.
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
    /// Closes the risk game and resets Risk, Take and the close button to their default state, with
    /// the buttons hidden and interactable.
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
    /// Moves the win into credits. Sound, text, tournament score, clearing the win and saving
    /// happen only when both the win and the new credits are above 0. Afterwards bet and lines are
    /// refitted and the tournament end is checked.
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

    /// <summary>
    /// Fits bet and lines to credits plus the untaken win. First it lowers the bet index to the
    /// highest affordable one at the current line count, stopping at 0 in any case. Then it lowers
    /// the lines to the most affordable at that bet. With 30 credits, bets [1,2,5,10], index 3 and
    /// 10 lines, index 2 needs 50 and is skipped, so index 1 is kept, and 2 × 10 = 20 keeps 10
    /// lines. If not even 1 line is affordable, the game ends. Tournaments skip the check.
    /// </summary>
    private bool CheckCredits()
    {
        if (m_IsTournamentActive == true)
            return true;

        bool IsCreditsEnouth = false;

        int MoneyForSpin = m_Credits + m_WinSum;

        for (int i = m_BetLineIndex; i >= 0; --i)
        {
            if (GetBetByIndex(i) * m_ActivePayLinesCount <= MoneyForSpin || i == 0)
            {
                m_BetLineIndex = i;
                break;
            }
        }

        for (int i = m_ActivePayLinesCount; i >= 1; --i)
        {
            if (GetBet() * i <= MoneyForSpin)
            {
                m_ActivePayLinesCount = i;
                IsCreditsEnouth = true;
                break;
            }
        }

        UpdateBetLineControls();

        if (IsCreditsEnouth == false)
        {
            GameOver();

            return false;
        }

        return true;
    }

    /// <summary>
    /// Disables every control and shows either the game-over menu or the tournament-over menu with
    /// the tournament score.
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
            m_MenuInfo.ShowGameOverMenu();
        else
        {
            m_TournamentGame.GameOver();
            m_MenuInfo.ShowTournamentOverMenu(m_TournamentGame.GetScore());
        }
    }

    /// <summary>
    /// Accepts 1..m_PayLines.Length lines, after the click debounce. It hides the old lines, shows
    /// the first _Count lines and saves. ShowLine is told whether the info menu is open.
    /// </summary>
    private void SetActivePayLinesCount(int _Count)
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
    /// Accepts indexes 0..BetLineConfig.Length-1, after the click debounce. It then updates the
    /// controls and pay table and saves.
    /// </summary>
    private void SetBetLineIndex(int _Index)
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
    /// Refreshes the texts and enables the bet and line buttons. Raising either one needs the next
    /// step to fit credits alone, without the untaken win. With bet 2, 9 lines and 19 credits, a
    /// 10th line needs 20 and stays disabled. No change is allowed during auto, bonus, risk, win
    /// display or spinning, or while a win is waiting to be taken.
    /// </summary>
    private void UpdateBetLineControls()
    {
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();

        bool IsCreditsEnouthForNextLine = (m_ActivePayLinesCount < m_PayLines.Length) && !(GetBet() * (m_ActivePayLinesCount + 1) > m_Credits);
        bool IsCreditsEnouthForNextBetLine = (m_BetLineIndex < BetLineConfig.Length - 1) && !(GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount > m_Credits);

        bool CanChangeBet = m_IsAutoSpin == false && m_IsBonusGameActive == false && m_IsWonEffectEnabled == false && m_IsRiskGameActive == false && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

        IncLinesButton.interactable = CanChangeBet && IsCreditsEnouthForNextLine;
        IncBetLineButton.interactable = CanChangeBet && IsCreditsEnouthForNextBetLine;
        DecLinesButton.interactable = CanChangeBet && (m_ActivePayLinesCount > 1);
        DecBetLineButton.interactable = CanChangeBet && (m_BetLineIndex > 0);

        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; ++i)
            m_PayLines[i].HideLine();
    }

    /// <summary>
    /// Tournament mode hides the base bet, line and money controls and every pay line.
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

        if (_IsVisible == false)
            for (int i = 0; i < m_PayLines.Length; ++i)
                m_PayLines[i].HideLine();
    }
            
    /// <summary>
    /// Refreshes the pay table only while the info menu is active.
    /// </summary>
    private void TryUpdateMenuInfo()
    {
        if (m_MenuInfo.isActiveAndEnabled == false)
        {
            return;
        }

        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

    /// <summary>
    /// Centers the grid on the origin with integer halves of the counts. If there are 5 reels and 3
    /// rows, coord (0,0) maps to (-2.83, -1.28) and (2,1) maps to (0,0).
    /// </summary>
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        Vector2 Pos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
        return Pos;
    }

    /// <summary>
    /// Each call hands out the next label slot for this row, alternating around the center. Counter
    /// values 0,1,2,3,4 give steps 0,-1,+1,-2,+2, each CellSize.y / 5 = 0.256. Counters are reset
    /// only in InitPayLines.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float OffsetStep = CellSize.y / LabelOnSymbol;
        int offset = m_LeftLabelPositionYOffsets[_SymbolIndex];
        m_LeftLabelPositionYOffsets[_SymbolIndex] = offset + 1;
        if (offset % 2 != 0)
        {
            offset = -offset - 1;
        }
        // offset / 2 is integer division, done before multiplying by the float step.
        return (offset / 2) * OffsetStep;
    }

    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float OffsetStep = CellSize.y / LabelOnSymbol;

        int offset = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex] = offset + 1;
        if (offset % 2 != 0)
        {
            offset = -(offset) - 1;
        }
        return (offset / 2) * OffsetStep;
    }

    /// <summary>
    /// Scores the landed grid. Each active pay line is walked from its start cell. A run keeps
    /// going while symbols match the first non-wild type or are wilds, and any scatter ends it. The
    /// leading all-wild run is scored separately, and whichever pays more is recorded. Scatters
    /// anywhere on the grid are then paid on total bet. Afterwards it updates the win, saves, and
    /// picks the next step: game over, win display, next bonus spin, or next auto spin.
    /// </summary>
    private void CheckPayLines()
    {
        int FreeBetMultiply = 1;
        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();
        for (int i = 0; i < m_ActivePayLinesCount; ++i)
        {
            List<int> WonSymbolsIndexes = new List<int>();
            List<CSymbolDragonsDeep> WonSymbols = new List<CSymbolDragonsDeep>();
            List<int> WilfSymbolsIndexes = new List<int>();
            List<CSymbolDragonsDeep> WilfSymbols = new List<CSymbolDragonsDeep>();

            Vector2[] LineCells = PayLinesConfig.GetLineCells(i);
            int LineCellsLength = LineCells.Length;

            int k = CheckType == ECheckPayLinesType.LeftToRight ? 0 : LineCellsLength - 1;

            bool IsWithWilds = false;

            CSymbolDragonsDeep PrevSymbol = m_Symbols[(int)LineCells[k].x, (int)LineCells[k].y];
            ESymbolTypeDragonsDeep FirstSymbolType = PrevSymbol.GetSymbolType();
            // A leading wild leaves the type open (ST_INVALID), so the first non-wild symbol
            // decides what the line pays for.
            ESymbolTypeDragonsDeep PrevSymbolType = FirstSymbolType == ESymbolTypeDragonsDeep.ST_WILD ? ESymbolTypeDragonsDeep.ST_INVALID : FirstSymbolType;

            WonSymbolsIndexes.Add(k);
            WonSymbols.Add(PrevSymbol);

            if (FirstSymbolType == ESymbolTypeDragonsDeep.ST_WILD)
            {
                WilfSymbolsIndexes.Add(k);
                WilfSymbols.Add(PrevSymbol);
                IsWithWilds = true;
            }

            for (int j = 1; j < LineCellsLength; ++j)
            {

                // RightToLeft counts back from the last cell, k - j.
                int CheckIndex = CheckType == ECheckPayLinesType.LeftToRight ? j : k - j;
                CSymbolDragonsDeep CurrSymbol = m_Symbols[(int)LineCells[CheckIndex].x, (int)LineCells[CheckIndex].y];
                ESymbolTypeDragonsDeep CurrSymbolType = CurrSymbol.GetSymbolType();

                if (CurrSymbolType == ESymbolTypeDragonsDeep.ST_SCATTER || PrevSymbolType == ESymbolTypeDragonsDeep.ST_SCATTER)
                {
                    break;
                }

                // Stops at the first non-wild symbol of a different type once the type is fixed.
                if (PrevSymbolType != ESymbolTypeDragonsDeep.ST_INVALID && PrevSymbolType != CurrSymbolType && CurrSymbolType != ESymbolTypeDragonsDeep.ST_WILD)
                {
                    break;
                }

                // Wilds extend the run without changing its type, so PrevSymbol ends as the last
                // non-wild symbol of the run, or the first symbol if all are wild.
                if (CurrSymbolType != ESymbolTypeDragonsDeep.ST_WILD)
                {
                    PrevSymbolType = CurrSymbolType;
                    PrevSymbol = CurrSymbol;
                }
                else
                {
                    IsWithWilds = true;
                }

                WonSymbolsIndexes.Add(CheckIndex);
                WonSymbols.Add(CurrSymbol);

                // Grows the wild run only while every cell so far is wild; Count == j means no gap
                // has appeared since the start.
                if (FirstSymbolType == ESymbolTypeDragonsDeep.ST_WILD && CurrSymbolType == ESymbolTypeDragonsDeep.ST_WILD && WilfSymbolsIndexes.Count == j)
                {
                    WilfSymbolsIndexes.Add(CheckIndex);
                    WilfSymbols.Add(CurrSymbol);
                }

                // From here on FirstSymbolType holds the previous cell's type, used by the wild
                // check above.
                FirstSymbolType = CurrSymbolType;
            }

            int WonSymbolsCount = WonSymbolsIndexes.Count;
            int SymbolMinSize = PrevSymbol.GetMinSize();

            int WilfSymbolsCount = WilfSymbolsIndexes.Count;
            int WilfMinSize = GetReelsCount();
            if (WilfSymbolsCount != 0)
                WilfMinSize = WilfSymbols[0].GetMinSize();
            // A line pays if the run reaches the paying symbol's minimum size or the wild run
            // reaches the wild's minimum. With no wilds that minimum is the reel count, which an
            // empty wild run never reaches.
            if (WonSymbolsCount < SymbolMinSize && WilfSymbolsCount < WilfMinSize)
                continue;

            int Cost = PrevSymbol.GetCost(WonSymbolsCount);
            int CommonCost = Cost * GetBet() * FreeBetMultiply;

            int WilfCost = 0;
            if (WilfSymbolsCount != 0)
                WilfCost = WilfSymbols[0].GetCost(WilfSymbolsCount) * GetBet() * FreeBetMultiply;
            
            // The larger payout is kept, and a tie goes to the wild branch. For example, if 4 A
            // pays 10 and 2 W pays 5, the line W W A A K at bet 2 gives 20 against 10 and is paid
            // as A.
            if (CommonCost > WilfCost)
            {
                float EffectTime = WonEffectTime;
                EWonType WonType = EWonType.WT_BASE;
                // The sound lists are indexed by the symbol type's enum value, so their order must
                // follow that enum.
                AudioClip WonSound = IconsWonShort[(int)PrevSymbolType];

                if (WonSymbolsCount > ShortWonEffectIconCount && WonSymbolsCount < ExtraWonEffectIconCount)
                {
                    EffectTime = WonEffectTime;
                    WonType = EWonType.WT_BASE;
                    WonSound = IconsWonMiddle[(int)PrevSymbolType];
                }
                else if (WonSymbolsCount >= ExtraWonEffectIconCount)
                {
                    EffectTime = ExtraWonEffectTime;
                    WonType = EWonType.WT_EXTRA;
                    WonSound = IconsWonLong[(int)PrevSymbolType];
                }

                // Greys the grid only before the first won line of this spin is added.
                SetGreyscaleIconMode();

                // Show Won Symbols
                foreach (CSymbolDragonsDeep WinSymbol in WonSymbols)
                {
                    WinSymbol.ShowWonEffect(WonType);
                }

                // Adds to m_WinSum, so any win not yet taken, including earlier bonus-spin wins,
                // is kept and grows.
                m_WonLines.Add(new CWonLineDragonsDeep(CommonCost, m_PayLines[i], WonSymbolsIndexes, WonSymbols, EffectTime, WonType, m_Audio, WonSound));
                
                m_WinSum += CommonCost;
            }
            else
            {
                SetGreyscaleIconMode();

                AudioClip WonSound = IconsWonShort[11];

                if (WilfSymbolsCount > ShortWonEffectIconCount && WilfSymbolsCount < ExtraWonEffectIconCount)
                    WonSound = IconsWonMiddle[11];
                else if (WilfSymbolsCount >= ExtraWonEffectIconCount)
                    WonSound = IconsWonLong[11];

                foreach (CSymbolDragonsDeep WinSymbol in WonSymbols)
                {
                    WinSymbol.ShowWonEffect(EWonType.WT_BASE);
                }
                // The whole run is lit, but the recorded win lists only the wild symbols and uses
                // the base effect time.
                m_WonLines.Add(new CWonLineDragonsDeep(WilfCost, m_PayLines[i], WilfSymbolsIndexes, WilfSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, WonSound));
                m_WinSum += WilfCost;
            }
        }

        List<Vector2> ScatterSymbolsCoords = new List<Vector2>();
        List<int> ScatterSymbolsIndexes = new List<int>();
        List<CSymbolDragonsDeep> ScatterSymbols = new List<CSymbolDragonsDeep>();
        int ScatterSymbolsCount = 0;
        // Scatters count wherever they are on the grid, apart from pay lines; their indexes are
        // simply 0..n-1.
        for (int i = 0; i < ReelsCount; ++i)
        {
            for (int j = 0; j < SymbolsCount; ++j)
            {
                CSymbolDragonsDeep Symbol = m_Symbols[i, j];
                if (Symbol.GetSymbolType() != ESymbolTypeDragonsDeep.ST_SCATTER)
                    continue;

                ScatterSymbolsCoords.Add(new Vector2(i, j));
                ScatterSymbols.Add(Symbol);
                ScatterSymbolsIndexes.Add(ScatterSymbolsCount ++);
            }
        }
        if (ScatterSymbols.Count > 0 && ScatterSymbols[0].GetMinSize() <= ScatterSymbolsCount)
        {
            SetGreyscaleIconMode();

            CPayLine ScatterLine = CreateScatterLine(ScatterSymbolsCoords);

            int Cost = ScatterSymbols[0].GetCost(ScatterSymbolsCount);
            // Scatter pay scales with active lines as well as bet. For example, a cost of 2 at bet
            // 5 on 10 lines pays 100.
            int CommonCost = Cost * GetBet() * m_ActivePayLinesCount * FreeBetMultiply;

            AudioClip WonSound = ScatterSymbolsCount >= 3 ? IconsWonScatterLong : IconsWonScatter;

            // 3 or more scatters lead into bonus spins once shown, so Take and Risk stay locked.
            // Fewer scatters are a plain win shown right away.
            if (ScatterSymbolsCount >= 3)
            {
                m_WonLines.Add(new CWonLineDragonsDeep(CommonCost, ScatterLine, ScatterSymbolsIndexes, ScatterSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, WonSound));
                TakeButton.interactable = false;
                RiskButton.interactable = false;
            }
            else
            {
                m_WonLines.Add(new CWonLineDragonsDeep(CommonCost, ScatterLine, ScatterSymbolsIndexes, ScatterSymbols, ScatterEffectTime, EWonType.WT_BASE, m_Audio, WonSound));
                foreach (CSymbolDragonsDeep Symbol in ScatterSymbols)
                {
                    Symbol.ShowWonEffect(EWonType.WT_BASE);
                }
            }

            m_WinSum += CommonCost;
        }

        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);

        SavePlayerStates();

        // Outside tournaments, running out of money ends the game here, before any win is shown.
        if (m_IsTournamentActive == false && CheckCredits() == false)
        {
            return;
        }

        if (m_IsBonusGameActive == true)
            m_BonusGame.SetWinText(m_WinSum);

        // A spin with no win stops here when the tournament cannot go on.
        if (m_WonLines.Count == 0 && CheckTournamentsGame() == false)
        {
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
        else if (m_IsBonusGameActive == true)
        {
            float Timeout = CheckBonusGameIcon();
            StartCoroutine(DelayAction(Timeout, () => {
                OnBonusEffectFinished();
            }));
        }
        else if (m_IsAutoSpin == true)
        {
            TakeWin();
            StartCoroutine(DelayAction(AutoSpinTimeout, () => {
                StartSpin();
            }));
        }
    }

    /// <summary>
    /// Works only in grayscale mode and only while no won line is recorded yet, so it runs once per
    /// spin; empty grid cells are skipped.
    /// </summary>
    private void SetGreyscaleIconMode()
    {
        if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
            return;

        int wi = m_Symbols.GetLength(0);
        int hi = m_Symbols.GetLength(1);
        for (int i = 0; i < wi; ++i)
        {
            for (int j = 0; j < hi; ++j)
            {
                CSymbolDragonsDeep Symbol = m_Symbols[i, j];
                if (Symbol != null)
                {
                    Symbol.SetGrayScaleMode();
                }
            }
        }
    }

    /// <summary>
    /// Starts the win cycle from the first line, pausing the bonus background music while wins are
    /// shown.
    /// </summary>
    private void ShowAllWonEffects()
    {
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0.0f;
        m_WonLinesIndex = 0;

        if (m_IsBonusGameActive == true)
            m_BonusBackAudio.Pause();

        ShowWonEffect();
    }

    /// <summary>
    /// Stops sounds and puts every pay line, grid symbol and recorded win back to the normal look.
    /// Null checks cover the grid before its first spin and the list before Init creates it.
    /// </summary>
    private void HideAllWonEffects()
    {
        if (m_Audio.isPlaying == true)
            m_Audio.Stop();

        foreach (CPayLine PayLine in m_PayLines)
        {
            PayLine.HideOutLines();
            PayLine.SetLabelBaseColor();
        }

        int wi = m_Symbols.GetLength(0);
        int hi = m_Symbols.GetLength(1);
        for (int i = 0; i < wi; ++i)
        {
            for (int j = 0; j < hi; ++j)
            {
                CSymbolDragonsDeep Symbol = m_Symbols[i, j];
                if (Symbol != null)
                {
                    Symbol.SetBaseColor();
                    Symbol.HideWonEffect();
                }
            }
        }
        if (m_WonLines != null)
        {
            foreach (CWonLineDragonsDeep WonLine in m_WonLines)
            {
                WonLine.HideWonEffect(false);
            }
        }
    }

    /// <summary>
    /// Shows the win at m_WonLinesIndex, which must be a valid index. The first pass uses the win's
    /// own time and later passes use 1 second. A scatter win first clears all symbol effects so
    /// only the scatters stand out.
    /// </summary>
    private void ShowWonEffect()
    {
        SetDarkColor();
        CWonLineDragonsDeep currentWonLine = m_WonLines[m_WonLinesIndex];
        m_EffectTimeout = (m_IsWonEffectShowFirstTime == true) ? currentWonLine.GetShowTime() : WonEffectShowSecondTime;

        if (currentWonLine.IsScatter() == true)
        {
            int wi = m_Symbols.GetLength(0);
            int hi = m_Symbols.GetLength(1);
            for (int i = 0; i < wi; ++i)
            {
                for (int j = 0; j < hi; ++j)
                {
                    CSymbolDragonsDeep Symbol = m_Symbols[i, j];
                    Symbol.HideWonEffect();
                }
            }
        }
        currentWonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    /// <summary>
    /// Moves to the next win, or after the last one decides what follows. Because the scatter win
    /// is recorded last, its scatter count is what is read here. With 3 or more it grants bonus
    /// spins: a fresh count in base play, or added during a bonus, so 4 scatters add 10. Otherwise
    /// it continues the bonus, takes the win and spins again in auto, or loops the display.
    /// </summary>
    private void HideWonEffect()
    {
        m_WonEffectTime = 0.0f;

        int WinQtyScatter = m_WonLines[m_WonLinesIndex].GetWinQtyScatters();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);
        ++m_WonLinesIndex;
        
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
            return;
        }

        m_IsWonEffectEnabled = false;
        // Copied before the reset, so the blinking below starts only after the first full pass.
        bool Buf_IsWonEffectShowFirstTime = m_IsWonEffectShowFirstTime;
        m_IsWonEffectShowFirstTime = false;
        m_WonLinesIndex = 0;

        foreach (CPayLine PayLine in m_PayLines)
        {
            PayLine.HideOutLines();
            PayLine.SetLabelBaseColor();
        }

        if (m_IsBonusGameActive == true)
            m_BonusBackAudio.Play();

        if (WinQtyScatter >= 3)
        {
            SetDarkColor();

            if (m_IsBonusGameActive == false)
            {
                m_BonusSpinCount = GetBonusSpinCount(WinQtyScatter);
                TotalQtyWinScatters = WinQtyScatter;
            }
            else
            {
                m_BonusSpinCount += GetBonusSpinCount(WinQtyScatter);
                TotalQtyWinScatters += WinQtyScatter;
            }

            // The panel is told whether a bonus was already running, before the flag is set to
            // true below.
            m_BonusGame.ShowPanel(m_IsBonusGameActive, false, WinQtyScatter);
            
            if (m_IsTournamentActive == true && m_IsBonusGameActive == false)
                m_TournamentGame.SetUIVisible(false, true);
            
            m_IsBonusGameActive = true;

            SavePlayerStates();
        }
        else if (m_IsBonusGameActive == true)
        {
            float Timeout = CheckBonusGameIcon();
            StartCoroutine(DelayAction(Timeout, () => {
                OnBonusEffectFinished();
            }));
        }
        else if (m_IsAutoSpin == true)
        {
            TakeWin();
            if (CheckTournamentsGame() == false)
                return;

            StartCoroutine(DelayAction(AutoSpinTimeout, () =>
            {
                StartSpin();
            }));
        }           
        else
        {
            ShowAllWonEffects();

            if (Buf_IsWonEffectShowFirstTime == true)
                PlayWaitingTakeWon();
        }
    }

    /// <summary>
    /// Symbols darken only in grayscale mode; labels darken always.
    /// </summary>
    private void SetDarkColor()
    {
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            int wi = m_Symbols.GetLength(0);
            int hi = m_Symbols.GetLength(1);
            for (int i = 0; i < wi; ++i)
            {
                for (int j = 0; j < hi; ++j)
                {
                    CSymbolDragonsDeep Symbol = m_Symbols[i, j];
                    Symbol.SetDarkColor();
                }
            }
        }
        foreach (CPayLine PayLine in m_PayLines)
        {
            PayLine.SetLabelDarkColor();
        }
    }

    /// <summary>
    /// Shows the bonus end panel, clears the remaining spins and offers Take and Risk on the bonus
    /// total.
    /// </summary>
    private void FinishBonusGame()
    {
        m_BonusGame.ShowPanel(m_IsBonusGameActive, true, 0);
        m_BonusSpinCount = 0;

        TakeButton.gameObject.SetActive(true);
        RiskButton.gameObject.SetActive(true);

        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs _Callback after _DeltaTime seconds as a coroutine of this component.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    /// <summary>
    /// Saves state and returns a delay of 0, which callers wait before going on.
    /// </summary>
    private float CheckBonusGameIcon()
    {
        SavePlayerStates();
        return 0;
    }

    /// <summary>
    /// With no free spins left the bonus ends; otherwise the next free spin starts.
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
    /// Re-enables Take and Risk and restarts the blink loop; stopping the stored coroutine cancels
    /// the pending restart of any earlier loop.
    /// </summary>
    private void PlayWaitingTakeWon()
    {
        TakeButton.interactable = true;
        RiskButton.interactable = true;
        m_IsWaitingEnabled = true;
        if (m_WaitingCoroutine != null)
            StopCoroutine(m_WaitingCoroutine);
        PlayWaitingEffect();
    }

    /// <summary>
    /// Every PlayWaitingEffectTime seconds it plays a sound and alternates the sprites four times,
    /// at 0, 0.5, 1 and 1.5 s, lighting Take at even steps and Risk at odd ones. It then
    /// reschedules itself until m_IsWaitingEnabled is cleared.
    /// </summary>
    private void PlayWaitingEffect()
    {
        if (m_IsWaitingEnabled == false)
            return;

        float TimeOut = 0;
        int EffectCount = 4;

        for (int i = 0; i < EffectCount; ++i)
        {
            TimeOut = PlayWaitingEffectTime / EffectCount * i;
            // Declared inside the loop, so each delayed callback gets its own value.
            bool IsTakeEnabled = i % 2 == 0;
            StartCoroutine(DelayAction(TimeOut, () =>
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
    /// Sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite does nothing
    /// once the flag is off.
    /// </summary>
    private void StopWaitingEfect()
    {
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }

    /// <summary>
    /// Does nothing when waiting is off, so sprite swaps still pending after a stop change nothing.
    /// </summary>
    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        if (m_IsWaitingEnabled == false)
            return;

        TakeButton.image.sprite = _IsTakeEnabled == true ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = _IsRiskEnabled == true ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }

    /// <summary>
    /// Outside tournaments, bonus state goes to ObscuredPrefs and lines, bet, win and credits go
    /// through UserManager. In a tournament all of it goes to the tournament game.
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
            m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
    }
    
    /// <summary>
    /// Reads the tournament flag first. Base play restores credits, bet, win and bonus state from
    /// saved keys, with defaults when a key is missing. A tournament starts from DefaultCredits and
    /// bet index 0 and restores its own bet, win, bonus state and progress. Line count always comes
    /// from UserManager.MaxLines.
    /// </summary>
    private void LoadPlayerStates()
    {
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

        if (m_IsTournamentActive == false)
        {
            m_Credits = ObscuredPrefs.HasKey("Credits") == true ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;

            m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex") == true ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
            m_WinSum = ObscuredPrefs.HasKey("WinSum") == true ? ObscuredPrefs.GetInt("WinSum") : 0;

            m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive") == true ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
            m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") == true ? ObscuredPrefs.GetInt("BonusIconType") : -1;
            m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount") == true ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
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

    /// <summary>
    /// Shows at most one video per finished bonus game, because the flag is cleared before the
    /// video call.
    /// </summary>
    private void TryShowVideoAds()
    {
        if (m_WasBonusGamePlaing == false)
            return;

        m_WasBonusGamePlaing = false;

        if (m_AdsSystem != null)
            m_AdsSystem.ShowVideo();
    }

    /// <summary>
    /// A successful check also restarts the timer, so clicks within 0.3 seconds of an accepted one
    /// are ignored.
    /// </summary>
    private bool IsButtonClickEnabled()
    {
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
            return false;

        m_ButtonDisabledTimeout = 0;

        return true;
    }

    /// <summary>
    /// Does nothing outside tournaments.
    /// </summary>
    private void SetTournamentsWin(int _Win)
    {
        if (m_IsTournamentActive == false)
            return;

        m_TournamentGame.SetWin(_Win);
    }

    /// <summary>
    /// Does nothing outside tournaments.
    /// </summary>
    private void AddTournamentsScore(int _Score)
    {
        if (m_IsTournamentActive == false)
            return;

        m_TournamentGame.AddScore(_Score);
    }

    /// <summary>
    /// Ends the game, and stops auto spin, only in a tournament outside a bonus game that cannot go
    /// on; it returns false in that case.
    /// </summary>
    private bool CheckTournamentsGame()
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
    /// Waits while won lines of the last spin are listed, reels are still moving or a bonus game is
    /// running. Otherwise it checks whether the tournament must end now.
    /// </summary>
    public override void OnTournamentTimeFinushed()
    {
        if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive == true)
            return;

        CheckTournamentsGame();
    }
}
