/*
 * A single reel symbol that scrolls itself down its reel in Update after StartSpin, wraps from the
 * bottom bound back to the top, jumps once by a random offset through MoveOn, then eases up to
 * snap onto a cell. It reports to the slot machine twice: OnSymbolFinished when the downward
 * scroll ends and OnSymbolStopped when it has snapped. Init must run first, since it caches the
 * machine, cell height, wrap bounds, animator controller and base color that the spin, display and
 * pay methods read. Between spins the machine drives its looks: idle and win animator states, dark
 * or base tint, default or grayscale material, and, for ring symbols, whether it counts as a wild
 * or as an inactive ring.
 */
using UnityEngine;

public class CSymbolPharaohsRing : CSymbolBase
{

    public string Prefix;
    public ESymbolTypePharaohsRing Type;
    /// <summary>
    /// When set, SetDefaultMode keeps the current material unless it is forced or the machine's
    /// extra bet is active, so a grayscale ring stays gray.
    /// </summary>
    public bool IsRingType;
    /// <summary>
    /// Written only by SetIsActiveRing, together with the matching Type.
    /// </summary>
    [HideInInspector]
    public bool IsActiveRing;
    public CPayData[] PayData;
    public Sprite BonusIconOnReeel;
    public Sprite BonusIconOnHUD;
    public Material DefaultMaterial;
    public Material GrayScaleMaterial;
    public GameObject LastCadr;

    private enum ScrollType : int
    {
        SCROLL_DOWN = 0,
        SCROLL_UP = 1
    };

    /// <summary>
    /// Z value SetPosition gives the symbol; the caller supplies only x and y.
    /// </summary>
    private float BaseOrder = 1000.0f;

    private float m_ScrollSpeed;
    private float m_MaxScrollTime;
    private float m_ScrollTime;
    private float m_ScrollDelay;
    private bool m_IsScrollingActive;
    private ScrollType m_ScrollType;
    private float m_CellHeight;
    /// <summary>
    /// World units per second for the upward settle; unlike the downward step it is not scaled by
    /// the target frame rate.
    /// </summary>
    private float m_ReversScrollSpeed = 2.5f;
    /// <summary>
    /// Cell-aligned y where the upward settle stops, rounded up from the y at which the downward
    /// scroll ended.
    /// </summary>
    private float m_TargetCellPosY;

    private CSlotMachinePharaohsRing m_SlotMachine;
    private int m_ReelIndex;
    /// <summary>
    /// Top wrap bound; a symbol pushed below the finish bound reappears this far up, less its
    /// overshoot.
    /// </summary>
    private float m_StartPositionY;
    private float m_FinishPositionY;

    private Animator m_Animator;
    private RuntimeAnimatorController m_BaseAnimatorController;

    /// <summary>
    /// Downward distance travelled this spin; once it reaches m_ShiftedCellsToRamdomized cells,
    /// MoveOn applies m_RandomIndex, and m_CanRandomize makes that happen once per spin.
    /// </summary>
    private float m_ShiftedDistance = 0;
    private int m_ShiftedCellsToRamdomized = 20;
    private int m_RandomIndex;
    private bool m_CanRandomize;

    private Color m_BaseColor;
    private SpriteRenderer m_LastCadrSpriteRenderer;


    private bool m_IsVisible;

    /// <summary>
    /// Idle animator state that HideWonEffect returns to, either "Base" or "Bonus".
    /// </summary>
    private string m_StateName = "Base";

    public void Init(CSlotMachinePharaohsRing _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
    {
        m_SlotMachine = _SlotMachine;
        m_ReelIndex = _ReelIndex;
        m_Animator = GetComponent<Animator>();
        // Kept so SetBaseAnimatorController can restore it after a bonus controller replaces it,
        // and so ShowWonEffect can tell whether a bonus controller is set.
        m_BaseAnimatorController = m_Animator.runtimeAnimatorController;

        m_CellHeight = m_SlotMachine.GetCellSize().y;

        m_StartPositionY = _StartPositionY;
        m_FinishPositionY = _FinishPositionY;

        // Base color is stored once so SetDarkColor always halves the original and repeated calls
        // do not darken further.
        m_BaseColor = GetComponent<SpriteRenderer>().color;
        m_LastCadrSpriteRenderer = LastCadr.GetComponent<SpriteRenderer>();
        gameObject.SetActive(true);
    }

    public void StartSpin(float _MaxScrollTime, float _ScrollSpeed, float _ScrollDelay, int _RandomIndex)
    {
        // Returns the animator to the idle state before a new spin; movement starts only after
        // _ScrollDelay seconds have passed in Update.
        HideWonEffect();
        m_IsScrollingActive = true;
        m_MaxScrollTime = _MaxScrollTime;
        m_ScrollDelay = _ScrollDelay;
        m_ScrollSpeed = _ScrollSpeed;
        m_ScrollTime = 0.0f;
        m_ScrollType = ScrollType.SCROLL_DOWN;
        m_RandomIndex = _RandomIndex;
        // Cleared so the one random jump happens again this spin.
        m_ShiftedDistance = 0;
        m_CanRandomize = true;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        // Ignored once the symbol is settling upward; only a spin still scrolling down can be
        // extended.
        if (ScrollType.SCROLL_DOWN != m_ScrollType) return;

        // Lengthening the max time also shifts the sine phase m_ScrollTime / m_MaxScrollTime used
        // in Update, so the speed curve stretches rather than restarting.
        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;

    }

    public void StopSpin()
    {
        // Jumps to 90% of the scroll time, leaving only the tail of the sine curve; e.g. a max of
        // 3 s leaves 0.3 s of slowing scroll.
        if (ScrollType.SCROLL_DOWN == m_ScrollType)
            m_ScrollTime = m_MaxScrollTime * 0.9f;
    }

    public void MoveOn(int _Index)
    {
        // The shift is _Index cells downward, reduced modulo the band height; e.g. cell 1, band
        // 10, index 13 gives dy = -13 % 10 = -3.
        float dy = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);
        float ty = transform.position.y + dy;

        //StartPositionY - отвечает за позицию символа ВЕРХУ
        if (ty <= m_FinishPositionY)
            ty = m_StartPositionY + ty - m_FinishPositionY;
        else if (ty >= m_StartPositionY)
            ty = m_FinishPositionY + ty - m_StartPositionY;

        transform.position = new Vector3(transform.position.x, ty, transform.position.z);

        CheckVisibleState();
        // After the jump the material and base controller are restored, so any win or grayscale
        // look from the last round is dropped unless SetDefaultMode keeps a ring's material.
        SetDefaultMode(false);
        SetBaseAnimatorController();
        m_StateName = "Base";

        // The idle state becomes Bonus for the symbol whose type is the chosen bonus icon while
        // the bonus game is active.
        if (m_SlotMachine.IsBonusGameActive() && m_SlotMachine.GetBonusIconType() == Type ||
            m_Animator.runtimeAnimatorController != m_BaseAnimatorController)
        {
            m_StateName = "Bonus";
        }
        HideWonEffect();
    }

    public void SetPosition(Vector2 _Position)
    {
        // Visibility is refreshed because the new position may lie outside the visible band.
        transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);

        CheckVisibleState();
    }

    public void ShowWonEffect(EWonType _WonType)
    {
        // Ring symbols keep a grayscale material here unless the extra bet is active.
        SetDefaultMode(false);

        // Any symbol carrying a non-base controller plays BonusWon; otherwise BonusWon goes to the
        // chosen bonus icon on a bonus win during the bonus game and to a wild on a scatter win,
        // ExtraWon to an extra win, and BaseWon to the rest.
        string stateName = "BaseWon";
        if (m_Animator.runtimeAnimatorController != m_BaseAnimatorController)
        {
            stateName = "BonusWon";
        }
        else
        {
            if (m_SlotMachine.IsBonusGameActive() &&
            m_SlotMachine.GetBonusIconType() == Type && _WonType == EWonType.WT_BONUS)
                stateName = "BonusWon";
            else if (_WonType == EWonType.WT_EXTRA)
                stateName = "ExtraWon";
            else if (_WonType == EWonType.WT_SCATTER && Type == ESymbolTypePharaohsRing.ST_WILD)
                stateName = "BonusWon";
        }
        m_Animator.PlayInFixedTime(stateName);
    }


    public void HideWonEffect()
    {
        // PlayInFixedTime restarts the idle state from its beginning.
        m_Animator.PlayInFixedTime(m_StateName);
    }

    public ESymbolTypePharaohsRing GetSymbolType()
    {
        return Type;
    }

    public int GetIndexOnReel()
    {
        // Rounds y up to whole cells and adds one, the same formula Update reports with; e.g. cell
        // 1.5: y -1.5 gives ceil(-1) + 1 = 0, y 0.1 gives 1 + 1 = 2.
        return (int)(Mathf.CeilToInt(transform.position.y / m_CellHeight)+1);
    }

    public RuntimeAnimatorController GetAnimatorController()
    {
        return m_BaseAnimatorController;
    }

    public void SetBonusAnimatorController(RuntimeAnimatorController _BonusAnimatorController)
    {
        m_Animator.runtimeAnimatorController = _BonusAnimatorController;
        // The bonus idle state persists until MoveOn resets m_StateName; SetBaseAnimatorController
        // does not reset it.
        m_StateName = "Bonus";
        HideWonEffect();
    }

    public void SetBaseAnimatorController()
    {
        m_Animator.runtimeAnimatorController = m_BaseAnimatorController;
        HideWonEffect();
    }

    public Sprite GetBonusIconOnReeel()
    {
        return BonusIconOnReeel;
    }

    public Sprite GetBonusIconOnHUD()
    {
        return BonusIconOnHUD;
    }

    public override CPayData[] GetPayData()
    {
        return PayData;
    }

    public int GetCost(int _Count)
    {
        // Returns the cost of the first entry whose Count matches exactly, or -1 when none does.
        int cost = -1;
        foreach (CPayData payData in PayData)
        {
            if (payData.Count == _Count)
            {
                return payData.Cost;
            }
        }

        return cost;
    }
    public int GetMinSize()
    {
        // Smallest pay count, capped at the reel count: e.g. 5 reels and counts 3, 4, 5 give 3; an
        // empty PayData gives 5.
        var result = m_SlotMachine.GetReelsCount();
        foreach (var pd in PayData)
        {
            if (pd.Count < result)
                result = pd.Count;
        }
        return result;
    }


    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    public void SetDarkColor()
    {  
        // Halves red, green and blue and leaves alpha; e.g. (1, 0.8, 0.6) becomes (0.5, 0.4, 0.3),
        // applied to both renderers.
        var darkColor = m_BaseColor;
        darkColor.r = darkColor.r / 2;
        darkColor.g = darkColor.g / 2;
        darkColor.b = darkColor.b / 2;
        GetComponent<SpriteRenderer>().color = darkColor;
        m_LastCadrSpriteRenderer.color = darkColor;
    }

    public void SetGrayScaleMode()
    {
        GetComponent<SpriteRenderer>().material  = GrayScaleMaterial;
    }

    public void SetDefaultMode(bool SetPrimateToRing = false)
    {
        // Non-ring symbols always get DefaultMaterial; ring symbols get it only when forced by the
        // parameter or when the extra bet is active.
        if (IsRingType && !SetPrimateToRing&&!m_SlotMachine.IsExtraBetActive)
        {
            return;
        }
        GetComponent<SpriteRenderer>().material = DefaultMaterial;
    }
    void Update()
    {
        if (!m_IsScrollingActive)
            return;

        switch (m_ScrollType)
        {
            case ScrollType.SCROLL_DOWN:
                // The start delay counts down first and nothing moves until it runs out.
                m_ScrollDelay -= Time.deltaTime;

                if (m_ScrollDelay > 0.0f)
                    break;

                m_ScrollTime += Time.deltaTime;
                if (m_ScrollTime < m_MaxScrollTime)
                {
                    
                    // The step follows half a sine over the scroll time: near zero at start, peak
                    // at the midpoint, near zero at the end; multiplying by targetFrameRate makes
                    // ScrollSpeed a per-frame distance at that rate, e.g. speed 0.2, target 60 and
                    // delta 1/60 give 0.2 at the midpoint.
                    var offsetY = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                    transform.position += Vector3.down * offsetY;                    

                    var outOffset = transform.position.y - m_FinishPositionY;

                    // Dropping below the bottom bound wraps to the top by the same overshoot,
                    // keeping the band continuous.
                    if (outOffset < 0.0f)
                        transform.position = new Vector3(transform.position.x, m_StartPositionY + outOffset, transform.position.z);

                    m_ShiftedDistance += offsetY;
                    // The jump fires when the travelled distance rounds up to exactly 20 cells,
                    // e.g. 19.3 with cell 1; if a single step skips past that count, the
                    // end-of-scroll branch below applies it instead.
                    if (m_CanRandomize && Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight) == m_ShiftedCellsToRamdomized)
                    {
                        MoveOn(m_RandomIndex);
                        m_CanRandomize = false;
                    }
                }
                else
                {
                    if (m_CanRandomize)
                    {
                        MoveOn(m_RandomIndex);
                        m_CanRandomize = false;
                    }
                    // Rounding up makes the settle move upward; e.g. cell 1 and y -2.3 give a
                    // target of -2.
                    m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;

                    m_ScrollType = ScrollType.SCROLL_UP;

                    var curIndex = (int)Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight)+1;
                    // Reported once, when the downward scroll ends and before the settle.
                    m_SlotMachine.OnSymbolFinished(m_ReelIndex, curIndex, this);
                }
                break;
            case ScrollType.SCROLL_UP:

                if (transform.position.y < m_TargetCellPosY)
                {
                    transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                }
                else
                {
                    // Snaps exactly onto the target, since the last upward step can overshoot it.
                    transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                    m_IsScrollingActive = false;

                    var curIndex = (int)Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight)+1;
                    m_SlotMachine.OnSymbolStopped(m_ReelIndex, curIndex, this);
                }
                break;
        }

        CheckVisibleState();
    }

    private void CheckVisibleState()
    {
        // The visible band is centered on y = 0 and spans SymbolsCount + 1 cells; e.g.
        // SymbolsCount 3 and cell 1 give -2 to 2. Outside it the sprite, frame sprite and animator
        // are disabled.
        var maxVisibleY = (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight/2.0f;
        var minVisibleY = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight/2.0f;
        m_IsVisible = transform.position.y <= maxVisibleY && transform.position.y >= minVisibleY;

        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }

    public override bool IsWild()
    {
        return Type == ESymbolTypePharaohsRing.ST_WILD;
    }

    public override bool IsScatter()
    {
        return Type == ESymbolTypePharaohsRing.ST_WILD;
    }

    public void SetIsActiveRing(bool IsExtraBetActive)
    {
        
        // Active rings become wilds with the default material forced on; inactive ones become
        // ST_RINGOFF in grayscale, which changes what IsWild and ShowWonEffect see.
        this.IsActiveRing = IsExtraBetActive;
        if(IsActiveRing)
        {
            SetDefaultMode(true);
            this.Type = ESymbolTypePharaohsRing.ST_WILD;
        }
        else
        {
            SetGrayScaleMode();
            this.Type = ESymbolTypePharaohsRing.ST_RINGOFF;
        }
        
    }

}
