/*
 * Drives one reel symbol through a spin. After a start delay it scrolls down at a speed that rises
 * and falls along a sine curve and wraps from the bottom bound back to the top. Partway through it
 * jumps by a random cell count, then settles upward onto a cell boundary. The slot machine is
 * called once when the down scroll ends (OnSymbolFinished) and once when the symbol rests
 * (OnSymbolStopped). Other members switch its look for wins: animator states, bonus animator
 * controller, grayscale material and darkened colour. Init must run first, since cell height,
 * bounds and renderers are cached there.
 */
using UnityEngine;

public class CSymbolWildNightHunter : CSymbolBase
{
    /// <summary>
    /// Z used by SetPosition for every symbol.
    /// </summary>
    private float BaseOrder = 1000.0f;
    private float m_ReversScrollSpeed = 2.5f;
    /// <summary>
    /// Cells the symbol must travel before the random jump from StartSpin is applied.
    /// </summary>
    private int m_ShiftedCellsToRamdomized = 20;

    // public параметры
    public string Prefix;
    public ESymbolTypeWildNightHunter Type;
    public CPayData[] PayData;
    public Sprite BonusIconOnReeel;
    public Sprite BonusIconOnHUD;
    public Material DefaultMaterial;
    public Material GrayScaleMaterial;
    public GameObject LastCadr;

    // Локальные переменные
    private float m_ScrollSpeed;
    private float m_MaxScrollTime;
    private float m_ScrollTime;
    private float m_ScrollDelay;
    private bool m_IsScrollingActive;
    private ScrollType m_ScrollType;

    private float m_CellHeight;
    private float m_TargetCellPosY;
    private CSlotMachineWildNightHunter m_SlotMachine;
    private int m_ReelIndex;
    private float m_StartPositionY;
    private float m_FinishPositionY;
    private Animator m_Animator;
    private RuntimeAnimatorController m_BaseAnimatorController;
    /// <summary>
    /// Animator state replayed by HideWonEffect: "Base" normally, "Bonus" after
    /// SetBonusAnimatorController.
    /// </summary>
    private string m_StateName = "Base";
    private float m_ShiftedDistance = 0;
    private int m_RandomIndex = 0;
    private bool m_CanRandomize = false;
    private Color m_BaseColor;
    private SpriteRenderer m_LastCadrSpriteRenderer;

    bool m_IsVisible;

    // код перечисления
    enum ScrollType
    {
        SCROLL_DOWN = 0,
        SCROLL_UP = 1,
    }

    public void Init(CSlotMachineWildNightHunter _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
    {
        m_SlotMachine = _SlotMachine;
        m_ReelIndex = _ReelIndex;

        m_Animator = gameObject.GetComponent<Animator>();
        m_BaseAnimatorController = m_Animator.runtimeAnimatorController;

        m_CellHeight = m_SlotMachine.GetCellSize().y;

        m_StartPositionY = _StartPositionY;
        m_FinishPositionY = _FinishPositionY;

        m_BaseColor = GetComponent<SpriteRenderer>().color;
        m_LastCadrSpriteRenderer = LastCadr.GetComponent<SpriteRenderer>();

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Resets the per-spin state; the actual movement happens in Update.
    /// </summary>
    public void StartSpin(float _MaxScrollTime, float _ScrollSpeed, float _ScrollDelay, int _RandomIndex)
    {
        HideWonEffect();

        m_IsScrollingActive = true;
        m_MaxScrollTime = _MaxScrollTime;
        m_ScrollDelay = _ScrollDelay;
        m_ScrollSpeed = _ScrollSpeed;
        m_ScrollTime = 0;
        m_ScrollType = ScrollType.SCROLL_DOWN;
        m_RandomIndex = _RandomIndex;
        m_ShiftedDistance = 0;
        m_CanRandomize = true;
    }

    /// <summary>
    /// Extra time is added only while still scrolling down; once the symbol is settling upward the
    /// call does nothing.
    /// </summary>
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        if (m_ScrollType != ScrollType.SCROLL_DOWN)
            return;

        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }

    /// <summary>
    /// Jumping to 90% of the duration puts the sine curve in its tail, where speed is about 31% of
    /// peak, so the symbol slows quickly and stops.
    /// </summary>
    public void StopSpin()
    {
        if (m_ScrollType == ScrollType.SCROLL_DOWN)
            m_ScrollTime = m_MaxScrollTime * 0.9f;
    }

    public void MoveOn(int _Index)
    {
        // The shift is taken modulo the range height and wrapped back into the range. With cell 1,
        // start 5 and finish -5, index 23 gives -3; from y = -4 that reaches -7, which wraps to 5
        // - 7 + 5 = 3.
        float PosOffsetY = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);
        float NewPositionY = transform.position.y + PosOffsetY;

        if (NewPositionY <= m_FinishPositionY)
            NewPositionY = m_StartPositionY + NewPositionY - m_FinishPositionY;
        else if (NewPositionY >= m_StartPositionY)
            NewPositionY = m_FinishPositionY + NewPositionY - m_StartPositionY;

        transform.position = new Vector3(transform.position.x, NewPositionY, transform.position.z);

        // A jump also resets the look to the plain state: default material, base controller and
        // the Base animation.
        CheckVisibleState();
        SetDefaultMode();
        SetBaseAnimatorController();
        m_StateName = "Base";
        HideWonEffect();
    }

    public void SetPosition(Vector2 _Position)
    {
        transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);
        CheckVisibleState();
    }

    /// <summary>
    /// Plays "BaseWon" whatever won type is given, after clearing grayscale.
    /// </summary>
    public void ShowWonEffect(EWonType _WonType)
    {
        // Отключение Grayscale эффекта
        SetDefaultMode();

        string anim_type = "BaseWon";
        m_Animator.PlayInFixedTime(anim_type);
    }

    public void HideWonEffect()
    {
        m_Animator.PlayInFixedTime(m_StateName);
    }

    public ESymbolTypeWildNightHunter GetSymbolType()
    {
        return Type;
    }

    /// <summary>
    /// Maps height to a 1-based row: with cell 1, y = 0 and y = -0.3 both give 1, and y = 1 gives
    /// 2.
    /// </summary>
    public int GetIndexOnReel()
    {
        return Mathf.CeilToInt(transform.position.y / m_CellHeight) + 1;
    }

    public RuntimeAnimatorController GetAnimatorController()
    {
        return m_BaseAnimatorController;
    }

    public void SetBonusAnimatorController(RuntimeAnimatorController _BonusAnimatorController)
    {
        m_Animator.runtimeAnimatorController = _BonusAnimatorController;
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

    /// <summary>
    /// Returns the cost of the first entry whose count matches exactly, or -1 when none does.
    /// </summary>
    public int GetCost(int _Count)
    {
        int Cost = -1;

        foreach (var Data in PayData)
        {
            if (Data.Count == _Count)
                return Data.Cost;
        }

        return Cost;
    }

    /// <summary>
    /// Smallest count in PayData, never above the reel count; an empty PayData gives the reel
    /// count.
    /// </summary>
    public int GetMinSize()
    {
        int MinSize = m_SlotMachine.GetReelsCount();
        foreach (var Data in PayData)
        {
            if (Data.Count < MinSize)
                MinSize = Data.Count;
        }
        return MinSize;
    }

    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    /// <summary>
    /// Halves red, green and blue but keeps alpha, so (1, 1, 1, 1) becomes (0.5, 0.5, 0.5, 1), on
    /// both sprites.
    /// </summary>
    public void SetDarkColor()
    {
        Color BaseColor = m_BaseColor;
        BaseColor.r /= 2;
        BaseColor.g /= 2;
        BaseColor.b /= 2;
        GetComponent<SpriteRenderer>().color = BaseColor;
        m_LastCadrSpriteRenderer.color = BaseColor;
    }

    public void SetGrayScaleMode()
    {
        GetComponent<SpriteRenderer>().material = GrayScaleMaterial;
    }

    public void SetDefaultMode()
    {
        GetComponent<SpriteRenderer>().material = DefaultMaterial;
    }

    private void Update()
    {
        if (!m_IsScrollingActive)
            return;

        switch (m_ScrollType)
        {
            case ScrollType.SCROLL_DOWN:
                // The start delay counts down first, so symbols given larger delays start later.
                m_ScrollDelay -= Time.deltaTime;
                if (m_ScrollDelay > 0)
                    break;

                m_ScrollTime += Time.deltaTime;
                if (m_ScrollTime < m_MaxScrollTime)
                {
                    // The sine of elapsed/duration × π rises from 0 to 1 at mid-spin and falls
                    // back to 0, so the reel speeds up, then slows. Multiplying by deltaTime and
                    // the target frame rate makes m_ScrollSpeed the distance per frame at that
                    // rate.
                    float OffsetSpeed = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                    transform.position += Vector3.down * OffsetSpeed;
                    float CurreOffset = transform.position.y - m_FinishPositionY;

                    // Below the finish bound, the symbol reappears above at start plus the
                    // negative overshoot, keeping the column continuous.
                    if (CurreOffset < 0)
                    {
                        transform.position = new Vector3(transform.position.x, m_StartPositionY + CurreOffset, transform.position.z);
                    }

                    m_ShiftedDistance += OffsetSpeed;

                    // When the travelled distance, rounded up to whole cells, equals the set
                    // count, the random jump is applied once while the reel is moving fast.
                    if (m_CanRandomize && Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight) == m_ShiftedCellsToRamdomized)
                    {
                        MoveOn(m_RandomIndex);
                        m_CanRandomize = false;
                    }
                }
                else
                {
                    // If the jump did not fire during scrolling, it is done now, so the random
                    // result is applied on every spin.
                    if (m_CanRandomize)
                    {
                        MoveOn(m_RandomIndex);
                        m_CanRandomize = false;
                    }
                    // Rounding up targets the nearest cell boundary at or above the current
                    // height, which the up phase climbs to at m_ReversScrollSpeed units per
                    // second.
                    m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
                    m_ScrollType = ScrollType.SCROLL_UP;

                    int IndexOnReel = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                    m_SlotMachine.OnSymbolFinished(m_ReelIndex, IndexOnReel, this);
                }
                break;
            case ScrollType.SCROLL_UP:
                if (transform.position.y < m_TargetCellPosY)
                {
                    transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                }
                else
                {
                    // Snapping removes any overshoot from the last step before the stop is
                    // reported.
                    transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                    m_IsScrollingActive = false;

                    int IndexOnReel = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                    m_SlotMachine.OnSymbolStopped(m_ReelIndex, IndexOnReel, this);
                }
                break;
        }

        CheckVisibleState();
    }

    /// <summary>
    /// The symbol, its last-frame sprite and its animator are enabled only within ±(SymbolsCount +
    /// 1)/2 cells of the centre; outside that band they are switched off.
    /// </summary>
    private void CheckVisibleState()
    {
        float MaxPositionY = (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2;
        float MinPositionY = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2;

        m_IsVisible = transform.position.y <= MaxPositionY && transform.position.y >= MinPositionY;

        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }

    public override bool IsWild()
    {
        return Type == ESymbolTypeWildNightHunter.ST_WILD;
    }

    public override bool IsScatter()
    {
        return Type == ESymbolTypeWildNightHunter.ST_SCATTER;
    }
}
