/*
 * A single reel symbol. It scrolls down with a sine-shaped speed and wraps from the bottom of its
 * reel to the top. Once per spin it jumps by a random number of cells, then eases up onto a cell
 * boundary and reports to the slot machine. StartSpin arms the spin, СontinueSpin and StopSpin
 * change its length, and Update runs the SCROLL_DOWN phase and then SCROLL_UP, calling
 * OnSymbolFinished and OnSymbolStopped. The other members swap animator controllers, tint the
 * sprite and its LastCadr child, read pay data and hide the symbol outside the visible window.
 * Init must run before all of them.
 */
using UnityEngine;
using System;


public class CSymbolSilverFox : CSymbolBase
{
    public string Prefix;

    public ESymbolTypeSilverFox Type;

    public CPayData[] PayData;

    public Sprite BonusIconOnReeel;
    public Sprite BonusIconOnHUD;

    public Material DefaultMaterial;
    public Material GrayScaleMaterial;

    public GameObject LastCadr;

    private enum ScrollType
    {
        SCROLL_DOWN,
        SCROLL_UP
    };


    //--------------------------------------------------

    private float m_ScrollSpeed;
    /// <summary>
    /// Length of the down phase; m_ScrollTime counts up toward it, and the ratio of the two drives
    /// the speed curve.
    /// </summary>
    private float m_MaxScrollTime;
    private float m_ScrollTime;
    /// <summary>
    /// Counted down before any movement starts.
    /// </summary>
    private float m_ScrollDelay;

    private bool m_IsScrollingActive = false;
    private ScrollType m_ScrollType = ScrollType.SCROLL_DOWN;

    //-------------------------

    private float m_CellHeight;

    //-------------------------

    private float BaseOrder = 1000;
    /// <summary>
    /// Upward speed, in units per second, while the symbol settles onto its target cell.
    /// </summary>
    private float m_ReversScrollSpeed = 2.5f;
    /// <summary>
    /// Cells travelled before the random jump in MoveOn is applied.
    /// </summary>
    private int m_ShiftedCellsToRamdomized = 20;
    /// <summary>
    /// The cell boundary y the symbol settles on during SCROLL_UP.
    /// </summary>
    private float m_TargetCellPosY;

    private CSlotMachineSilverFox m_SlotMachine;
    private int m_ReelIndex;
    /// <summary>
    /// Wrap limits: a symbol that drops below finish continues from start, and MoveOn wraps in both
    /// directions.
    /// </summary>
    private float m_StartPositionY;
    private float m_FinishPositionY;

    private Animator m_Animator;
    /// <summary>
    /// Animator state that HideWonEffect returns to: "Base", or "Bonus" after
    /// SetBonusAnimatorController.
    /// </summary>
    private string m_StateName = "Base";
    private RuntimeAnimatorController m_BaseAnimatorController;

    /// <summary>
    /// Distance scrolled this spin without wrapping; m_CanRandomize keeps the random jump to once
    /// per spin.
    /// </summary>
    private float m_ShiftedDistance;
    private int m_RandomIndex;
    private bool m_CanRandomize;

    /// <summary>
    /// Sprite color captured in Init; SetBaseColor restores it and SetDarkColor derives from it.
    /// </summary>
    private Color m_BaseColor;

    private SpriteRenderer m_LastCadrSpriteRenderer;
    private bool m_IsVisible;

    public void Init(CSlotMachineSilverFox _SlotMachine, int _ReelIndex,
            float _StartPositionY, float _FinishPositionY)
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

    //--------------------------------------------------

    public void StartSpin(float _MaxScrollTime, float _ScrollSpeed, float _ScrollDelay, int _RandomIndex)
    {
        // Returns the animator to its idle state before the spin starts.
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

    //--------------------------------------------------

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        // Once the down phase has ended, extra time has no effect.
        if (m_ScrollType != ScrollType.SCROLL_DOWN)
        {
            return;
        }

        // Adding time mid-spin also lowers the ratio m_ScrollTime/m_MaxScrollTime, which stretches
        // the sine speed curve from that point on.
        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }

    //--------------------------------------------------

    public void StopSpin()
    {
        if (m_ScrollType == ScrollType.SCROLL_DOWN)
        {
            // Jumps to 90% of the down phase; the speed there is sin(0.9π), about 31% of the peak,
            // and it falls to zero from there.
            m_ScrollTime = m_MaxScrollTime * 0.9f;
        }
    }

    //--------------------------------------------------

    public void MoveOn(int _Index)
    {
        // C# evaluates this as ((-_Index) * m_CellHeight) % span, so the shift is less than one
        // span and points down for a positive index. With cell height 1, start 4 and finish -3
        // (span 7), index 10 gives -3.
        float moveDelta = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);

        float posY = transform.position.y + moveDelta;

        // One wrap brings the position back inside the range: in the example above, 0 - 3 = -3
        // reaches finish and becomes 4.
        if (posY <= m_FinishPositionY)
        {
            posY = m_StartPositionY + (posY - m_FinishPositionY);
        }
        else if (posY >= m_StartPositionY)
        {
            posY = m_FinishPositionY + (posY - m_StartPositionY);
        }

        transform.position = new Vector3(transform.position.x, posY, transform.position.z);

        // After the jump, visibility, material, animator controller and state are all reset to
        // their base values.
        CheckVisibleState();

        SetDefaultMode();

        SetBaseAnimatorController();
        m_StateName = "Base";

        HideWonEffect();
    }

    //--------------------------------------------------

    public void SetPosition(Vector2 _Position)
    {
        // z is always set to BaseOrder.
        transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);
        CheckVisibleState();
    }

    //--------------------------------------------------

    public void ShowWonEffect(EWonType _WonType)
    {
        SetDefaultMode();

        // The same clip plays whatever the won type.
        string animationName = "BaseWon";

        m_Animator.PlayInFixedTime(animationName);
    }

    //--------------------------------------------------

    public void HideWonEffect()
    {
        m_Animator.PlayInFixedTime(m_StateName);
    }

    //--------------------------------------------------

    public ESymbolTypeSilverFox GetSymbolType()
    {
        return Type;
    }

    //--------------------------------------------------

    public int GetIndexOnReel()
    {
        // ceil(y / cell height) + 1: with cell height 1, y = 0 gives 1, y = -1.3 gives 0 and y =
        // 2.2 gives 4.
        return Mathf.CeilToInt(transform.position.y / m_CellHeight) + 1;
    }

    //--------------------------------------------------

    public RuntimeAnimatorController GetAnimatorController()
    {
        return m_BaseAnimatorController;
    }

    //--------------------------------------------------

    public void SetBonusAnimatorController(RuntimeAnimatorController _BonusAnimatorController)
    {
        m_Animator.runtimeAnimatorController = _BonusAnimatorController;
        m_StateName = "Bonus";

        HideWonEffect();
    }

    //--------------------------------------------------
    public void SetBaseAnimatorController()
    {
        m_Animator.runtimeAnimatorController = m_BaseAnimatorController;
        HideWonEffect();
    }

    //--------------------------------------------------------------

    public Sprite GetBonusIconOnReeel()
    {
        return BonusIconOnReeel;
    }

    //--------------------------------------------------------------

    public Sprite GetBonusIconOnHUD()
    {
        return BonusIconOnHUD;
    }
    //--------------------------------------------------

    public override CPayData[] GetPayData()
    {
        return PayData;
    }

    //--------------------------------------------------

    public int GetCost(int _Count)
    {
        // Stays -1 when no entry matches _Count; otherwise the first matching entry's Cost is
        // returned.
        int ret = -1;

        foreach (CPayData payData in PayData)
        {
            if (payData.Count == _Count)
            {
                return payData.Cost;
            }
        }

        return ret;
    }

    //--------------------------------------------------

    public int GetMinSize()
    {
        // The smallest pay count, capped at the reel count; empty PayData gives the reel count.
        int ret = m_SlotMachine.GetReelsCount();

        foreach (CPayData payData in PayData)
        {
            if (payData.Count < ret)
            {
                ret = payData.Count;
            }
        }

        return ret;
    }

    //--------------------------------------------------------------

    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;

        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    //--------------------------------------------------------------

    public void SetDarkColor()
    {
        // Halves red, green and blue and keeps alpha; the LastCadr child gets the same color.
        Color newColor = m_BaseColor;
        newColor.r /= 2;
        newColor.g /= 2;
        newColor.b /= 2;

        GetComponent<SpriteRenderer>().color = newColor;

        m_LastCadrSpriteRenderer.color = newColor;
    }

    //--------------------------------------------------

    public void SetGrayScaleMode()
    {
        return;
    }

    public void SetDefaultMode()
    {
        GetComponent<SpriteRenderer>().material = DefaultMaterial;
    }

    //--------------------------------------------------

    private void Update()
    {
        if (m_IsScrollingActive == false)
        {
            return;
        }

        switch (m_ScrollType)
        {
            case ScrollType.SCROLL_DOWN:

                // The symbol does not move until its delay reaches zero, so different delays
                // stagger the symbols' start.
                m_ScrollDelay -= Time.deltaTime;
                if (m_ScrollDelay > 0)
                {
                    break;
                }

                m_ScrollTime += Time.deltaTime;
                if (m_ScrollTime < m_MaxScrollTime)
                {
                    // Speed follows a sine over the down phase: zero at the start, peak halfway
                    // and zero at the end. Multiplying by deltaTime and targetFrameRate makes
                    // m_ScrollSpeed the distance per frame at the target frame rate.
                    float speed = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                    transform.position += Vector3.down * speed;

                    float spaceDelta = transform.position.y - m_FinishPositionY;
                    // Overshoot below finish is carried over to start, so spacing between symbols
                    // is kept.
                    if (spaceDelta < 0)
                    {
                        transform.position = new Vector3(transform.position.x, m_StartPositionY + spaceDelta, transform.position.z);
                    }

                    // The jump fires when ceil(distance / cell height) equals 20, that is, for a
                    // distance in (19, 20] cells. If the down phase ends first, the else branch
                    // applies the jump at its end.
                    m_ShiftedDistance += speed;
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
                    // Ceiling picks the boundary at or above the symbol, so settling always moves
                    // up: y -1.3 with cell height 1 targets -1.
                    m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
                    m_ScrollType = ScrollType.SCROLL_UP;

                    int index = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                    // OnSymbolFinished is sent when scrolling down ends and OnSymbolStopped when
                    // the symbol has settled, both with the same index formula as GetIndexOnReel.
                    m_SlotMachine.OnSymbolFinished(m_ReelIndex, index, this);
                }
                break;
            case ScrollType.SCROLL_UP:
                if (transform.position.y < m_TargetCellPosY)
                {
                    // At 2.5 units per second, a 0.3-unit gap takes 0.12 s.
                    transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                }
                else
                {
                    transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                    m_IsScrollingActive = false;

                    int index = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                    m_SlotMachine.OnSymbolStopped(m_ReelIndex, index, this);
                }
                break;
        }

        // Visibility is rechecked on every scrolling frame, including the frame the spin stops; an
        // idle symbol returns early above.
        CheckVisibleState();
    }

    //--------------------------------------------------

    private void CheckVisibleState()
    {
        // With SymbolsCount 3 and cell height 1 the window is y in [-2, 2]; outside it, both
        // sprites and the Animator are disabled.
        float topLimit = (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2;
        float botLimit = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2;

        m_IsVisible = (transform.position.y <= topLimit
                        && transform.position.y >= botLimit);

        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;

        GetComponent<Animator>().enabled = m_IsVisible;
    }

    public override bool IsWild()
    {
        return Type == ESymbolTypeSilverFox.ST_WILD;
    }

    public override bool IsScatter()
    {
        return Type == ESymbolTypeSilverFox.ST_SCATTER;
    }
}
