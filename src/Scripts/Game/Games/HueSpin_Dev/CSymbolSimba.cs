/*
 * A reel symbol that scrolls itself. After its start delay it moves down on a sine speed profile,
 * wrapping from the finish bound back to the start bound. Partway through it jumps to a randomized
 * offset, then eases up to a cell boundary. It reports OnSymbolFinished and then OnSymbolStopped
 * to the machine. It also handles the won animation, swaps between base and bonus animator
 * controllers, dims its colour, and culls rendering outside the visible window. Init must run
 * first, since it caches the animator, the renderers, the base colour and the cell height.
 */
using System;
using UnityEngine;

public class CSymbolSimba : CSymbolBase
{
    // PRIVATE DATA

    enum ScrollType
    {
        SCROLL_DOWN,
        SCROLL_UP
    }

    /// <summary>
    /// Z coordinate that SetPosition always applies.
    /// </summary>
    private float BaseOrder = 1000.0f;

    private float m_ScrollSpeed;
    private float m_MaxScrollTime;
    private float m_ScrollTime;
    private float m_ScrollDelay;
    private bool m_IsScrollingActive;

    private ScrollType m_ScrollType;

    private float m_CellHeight;
    private float m_TargetCellPosY;

    private CSlotMachineSimba m_SlotMachine = null;
    private int m_ReelIndex;
    private float m_StartPositionY;
    private float m_FinishPositionY;

    private Animator m_Animator = null;
    private RuntimeAnimatorController m_BaseAnimatorController = null;

    /// <summary>
    /// Upward settle speed, in units per second.
    /// </summary>
    private float m_ReversScrollSpeed = 2.5f;
    private float m_ShiftedDistance;
    /// <summary>
    /// Number of cells scrolled before MoveOn(m_RandomIndex) applies the randomized offset.
    /// </summary>
    private int m_ShiftedCellsToRamdomized = 20;
    private int m_RandomIndex;
    private bool m_CanRandomize;

    private Color m_BaseColor;
    private SpriteRenderer m_LastCadrSpriteRenderer;

    private string m_StateName = "Base";
    private bool m_IsVisible;

    // PUBLIC DATA

    public string Prefix = "";
    public ESymbolTypeSimba Type = ESymbolTypeSimba.ST_1;
    public CPayData[] PayData = null;
    public Sprite BonusIconOnReeel = null;
    public Sprite BonusIconOnHUD = null;
    public Material DefaultMaterial = null;
    public Material GrayScaleMaterial = null;
    public GameObject LastCadr = null;

    // PUBLIC FUNCTION

    public void Init(CSlotMachineSimba _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
    {
        m_SlotMachine = _SlotMachine;
        m_ReelIndex = _ReelIndex;
        m_Animator = GetComponent<Animator>();
        m_BaseAnimatorController = m_Animator.runtimeAnimatorController;
        m_CellHeight = m_SlotMachine.GetCellSize().y;
        m_StartPositionY = _StartPositionY;
        m_FinishPositionY = _FinishPositionY;
        m_BaseColor = GetComponent<SpriteRenderer>().color;
        m_LastCadrSpriteRenderer = LastCadr.GetComponent<SpriteRenderer>();

        gameObject.SetActive(true);
    }

    public void StartSpin(float _MaxScrollTime, float _ScrollSpeed, float _ScrollDelay, int _RandomIndex)
    {
        HideWonEffect();

        m_IsScrollingActive = true;
        m_MaxScrollTime = _MaxScrollTime;
        m_ScrollDelay = _ScrollDelay;
        m_ScrollSpeed = _ScrollSpeed;
        m_ScrollTime = 0.0f;
        m_ScrollType = ScrollType.SCROLL_DOWN;
        m_RandomIndex = _RandomIndex;
        m_ShiftedDistance = 0.0f;
        m_CanRandomize = true;
    }

    /// <summary>
    /// Acts only during the downward phase: it extends the total scroll time and replaces the
    /// speed.
    /// </summary>
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        if (m_ScrollType != ScrollType.SCROLL_DOWN)
            return;

        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }

    /// <summary>
    /// Jumps the elapsed time to 90% so that only the short tail of the sine remains. With a 2 s
    /// scroll, 0.2 s is left.
    /// </summary>
    public void StopSpin()
    {
        if (m_ScrollType == ScrollType.SCROLL_DOWN)
        {
            m_ScrollTime = m_MaxScrollTime * 0.9f;
        }
    }

    /// <summary>
    /// Shifts the symbol down by _Index cells, modulo the wrap range, then wraps it back into the
    /// bounds. Example: with a cell of 1, a start of 3, a finish of -3 and an index of 8, -8 % 6 =
    /// -2. A symbol at y=-2 reaches -4, which is at or below -3, so it wraps to 3-4+3 = 2. All
    /// visual state is then reset to Base.
    /// </summary>
    public void MoveOn(int _Index)
    {
        float TargetCellPosY = (-_Index * m_CellHeight) % (m_StartPositionY - m_FinishPositionY);
    
        float CurrentPosY = transform.position.y + TargetCellPosY;

        if (CurrentPosY <= m_FinishPositionY)
        {
            CurrentPosY = m_StartPositionY + CurrentPosY - m_FinishPositionY;
        }
        else if (CurrentPosY >= m_StartPositionY)
        {
            CurrentPosY = m_FinishPositionY + CurrentPosY - m_StartPositionY;
        }

        transform.position = new Vector3(transform.position.x, CurrentPosY, transform.position.z);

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
    /// Every won type plays the same BaseWon state.
    /// </summary>
    public void ShowWonEffect(EWonType _WonType)
    {
        SetDefaultMode();

        string AnimationName = "BaseWon";
        m_Animator.PlayInFixedTime(AnimationName);
    }

    public void HideWonEffect()
    {
        // Returns to m_StateName, which is Base or Bonus depending on the active controller.
        m_Animator.PlayInFixedTime(m_StateName);
    }

    public ESymbolTypeSimba GetSymbolType()
    {
        return Type;
    }
                  
    public override bool IsWild()
    {
        return Type == ESymbolTypeSimba.ST_WILD;
    }
                             
    public override bool IsScatter()
    {
        return Type == ESymbolTypeSimba.ST_SCATTER;
    }

    public int GetIndexOnReel()
    {
        // Example with a cell of 1: y=0 gives 1, and y=-2 gives -1.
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
    /// Returns the Cost of the first PayData entry whose Count matches, or -1 when none does.
    /// </summary>
    public int GetCost(int _Count)
    {
        int Result = -1;

        foreach (CPayData Data in PayData)
        {
            if (Data.Count == _Count)
            {
                return Data.Cost;
            }
        }

        return Result;
    }

    /// <summary>
    /// Smallest Count in PayData, capped at the reel count, so an empty PayData yields the reel
    /// count.
    /// </summary>
    public int GetMinSize()
    {
        int Result = m_SlotMachine.GetReelsCount();

        foreach (CPayData Data in PayData)
        {
            if (Data.Count < Result)
            {
                Result = Data.Count;
            }
        }

        return Result;
    }

    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    /// <summary>
    /// Halves RGB and keeps alpha, on both the symbol and LastCadr renderers.
    /// </summary>
    public void SetDarkColor()
    {
        Color DarkColor = m_BaseColor;

        DarkColor.r /= 2.0f;
        DarkColor.g /= 2.0f;
        DarkColor.b /= 2.0f;

        GetComponent<SpriteRenderer>().color = DarkColor;
        m_LastCadrSpriteRenderer.color = DarkColor;
    }

    public void SetGrayScaleMode()
    {
    }

    public void SetDefaultMode()
    {
        GetComponent<SpriteRenderer>().material = DefaultMaterial;
    }

    // MONO BEHAVIOUR FUNCTION

    void Update()
    {
        if (!m_IsScrollingActive)
            return;

        switch (m_ScrollType)
        {
            case ScrollType.SCROLL_DOWN:
                m_ScrollDelay -= Time.deltaTime;

                if (m_ScrollDelay > 0.0f)
                    break;

                m_ScrollTime += Time.deltaTime;

                if (m_ScrollTime < m_MaxScrollTime)
                {
                    // The step is sin(pi*t/T) * speed * dt * targetFrameRate. The speed rises from
                    // zero, peaks at T/2 and falls back, and speed is scaled as units per frame at
                    // the target rate.
                    float ScrollValue = Mathf.Sin((m_ScrollTime / m_MaxScrollTime) * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                    transform.position += Vector3.down * ScrollValue;

                    float OffsetY = transform.position.y - m_FinishPositionY;

                    // Below the finish bound, the symbol reappears at the start bound minus the
                    // overshoot, which keeps the spacing continuous.
                    if (OffsetY < 0.0f)
                    {
                        transform.position = new Vector3(transform.position.x,
                                                         m_StartPositionY + OffsetY,
                                                         transform.position.z);
                    }

                    m_ShiftedDistance += ScrollValue;

                    int ShiftedCellDistance = Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight);

                    // The check is an exact match on the ceiling cell count. If the count passes
                    // 20 without equalling it, the randomization is applied when the scroll time
                    // ends instead.
                    if (m_CanRandomize && ShiftedCellDistance == m_ShiftedCellsToRamdomized)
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
                    // Rounds up to the next cell boundary, so the settle always moves upward.
                    // Example: y=-1.3 cells targets -1 cells.
                    m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
                     
                    m_ScrollType = ScrollType.SCROLL_UP;

                    int SlotRow = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;

                    m_SlotMachine.OnSymbolFinished(m_ReelIndex, SlotRow, this);
                }
                break;

            case ScrollType.SCROLL_UP:

                if (transform.position.y < m_TargetCellPosY)
                {
                    transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                }
                else
                {
                    transform.position = new Vector3(transform.position.x, 
                                                     m_TargetCellPosY,
                                                     transform.position.z);

                    m_IsScrollingActive = false;
                    
                    int SlotRow = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;                    
                    m_SlotMachine.OnSymbolStopped(m_ReelIndex, SlotRow, this);
                }

                break;
        }

        CheckVisibleState();
    }

    /// <summary>
    /// The visible window is ±(SymbolsCount+1)/2 cells. With SymbolsCount 3 that is ±2 cells.
    /// Outside it, both renderers and the animator are disabled.
    /// </summary>
    void CheckVisibleState()
    {
        int Count = (CSlotMachineBase.SymbolsCount + 1);

        float MaxY = Count * m_CellHeight * 0.5f;
        float MinY = -Count * m_CellHeight * 0.5f;

        m_IsVisible = transform.position.y <= MaxY && transform.position.y >= MinY;

        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }
}
