/*
 * A reel symbol that scrolls itself. During a spin, Update moves it down along a sine speed curve
 * and wraps it from the finish to the start position. Once, after about 20 cells or at the end, it
 * jumps by the spin's random index via MoveOn. When scroll time runs out it eases up to the next
 * cell boundary and calls OnSymbolFinished, then OnSymbolStopped once it settles. It also switches
 * animator states between base, bonus and won, and supplies pay data, costs, bonus sprites, tint
 * and material modes. Init must run before any spin, since it caches the animator, cell height and
 * wrap bounds.
 */
using UnityEngine;

public class CSymbolBookOfAztec : CSymbolBase
{
    public string Prefix;
    public ESymbolTypeBookOfAztec Type;
    public CPayData[] PayData;
    public Sprite BonusIconOnReeel;
    public Sprite BonusIconOnHUD;
    public Material DefaultMaterial;
    public Material GrayScaleMaterial;
    public GameObject LastCadr;

    /// <summary>
    /// Z value given to every symbol placed by SetPosition.
    /// </summary>
    const float BaseOrder = 1000f;
    float m_ScrollSpeed;
    float m_MaxScrollTime;
    float m_ScrollTime;
    float m_ScrollDelay;
    bool m_IsScrollingActive;
    /// <summary>
    /// Upward speed in units per second for the final settle onto a cell boundary.
    /// </summary>
    const float m_ReversScrollSpeed = 2.5f;

    ScrollType m_ScrollType;
    float m_CellHeight;
    float m_TargetCellPosY;
    CSlotMachineBookOfAztec m_SlotMachine;
    int m_ReelIndex;
    float m_StartPositionY;
    float m_FinishPositionY;

    Animator m_Animator;
    /// <summary>
    /// Number of cells scrolled before the one-time jump by the random index.
    /// </summary>
    const int m_ShiftedCellsToRamdomized = 20;
    RuntimeAnimatorController m_BaseAnimatorController;
    float m_ShiftedDistance;
    int m_RandomIndex;
    bool m_CanRandomize;

    /// <summary>
    /// State that HideWonEffect returns to; MoveOn, StopSpin and SetBonusAnimatorController change
    /// it.
    /// </summary>
    string m_StateName = "Base";
    Color m_BaseColor;
    SpriteRenderer m_LastCadrSpriteRenderer;

    bool m_IsVisible;

    enum ScrollType
    {
        SCROLL_DOWN,
        SCROLL_UP
    };

    public void Init (CSlotMachineBookOfAztec _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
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

    /// <summary>
    /// Resets the scroll to the down phase and allows one random jump; a positive delay postpones
    /// movement for that many seconds.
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
    /// Extra time is accepted only while scrolling down; it stretches the sine curve, so the symbol
    /// keeps moving longer.
    /// </summary>
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        if (ScrollType.SCROLL_DOWN != m_ScrollType)
            return;

        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }

    /// <summary>
    /// In the down phase this moves scroll time to 90% of the maximum, so the symbol runs the slow
    /// tail of the curve and then settles; it does not halt at once.
    /// </summary>
    public void StopSpin()
    {
        if (m_ScrollType == ScrollType.SCROLL_DOWN)
            m_ScrollTime = m_MaxScrollTime * 0.9f;

        SetDefaultMode();
        SetBaseAnimatorController();
        m_StateName = "Base";

        HideWonEffect();
    }

    public void MoveOn(int _Index)
    {
        m_CanRandomize = false;

        // Shifts by _Index cells, reduced modulo the reel span, then wraps. With cell 1, start 3
        // and finish -3 (span 6), index 8 at y 1 gives -8 % 6 = -2, so y becomes -1. Index 2 at y
        // -2 gives -4, which wraps to 3 - 4 + 3 = 2.
        float deltaOffset = (-_Index * m_CellHeight) % (m_StartPositionY - m_FinishPositionY);
        float offset = transform.position.y + deltaOffset;

        if (offset <= m_FinishPositionY)
        {
            offset = m_StartPositionY + offset - m_FinishPositionY;
        }
        else if (offset >= m_StartPositionY)
        {
            offset = m_FinishPositionY + offset - m_StartPositionY;
        }

        transform.position = new Vector3(transform.position.x, offset, transform.position.z);

        CheckVisibleState();
        SetDefaultMode();
        
        SetBaseAnimatorController();
        m_StateName = "Base";

        // Stays in the bonus state if it is the chosen bonus symbol during a bonus game, or if a
        // bonus animator controller is still assigned.
        if ((m_SlotMachine.IsBonusGameActive() && m_SlotMachine.GetBonusIconType() == Type) ||
            m_Animator.runtimeAnimatorController != m_BaseAnimatorController)
        {
            m_StateName = "Bonus";
        }

        HideWonEffect();
    }

    public void SetPosition(Vector2 _Position)
    {
        transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);
        CheckVisibleState();
    }

    /// <summary>
    /// State priority: a bonus controller, then the bonus symbol on a bonus win, then an extra win,
    /// then a wild on a scatter win. Anything else plays BaseWon.
    /// </summary>
    public void ShowWonEffect(EWonType _WonType)
    {
        SetDefaultMode();
        string state = "BaseWon";

        if (m_Animator.runtimeAnimatorController != m_BaseAnimatorController)
        {
            state = "BonusWon";
        }
        else if (m_SlotMachine.IsBonusGameActive() && m_SlotMachine.GetBonusIconType() == Type && _WonType == EWonType.WT_BONUS)
        {
            state = "BonusWon";
        }
        else if (_WonType == EWonType.WT_EXTRA)
        {
            state = "ExtraWon";
        }
        else if (_WonType == EWonType.WT_SCATTER && Type == ESymbolTypeBookOfAztec.ST_WILD)
        {
            state = "BonusWon";
        }

        m_Animator.PlayInFixedTime(state);
    }

    public void HideWonEffect()
    {
        m_Animator.PlayInFixedTime(m_StateName);
    }

    public ESymbolTypeBookOfAztec GetSymbolType()
    {
        return Type;
    }

    /// <summary>
    /// Reel index derived from height: y of -1 cell gives 0, y of 0 gives 1, and y of 1.3 cells
    /// gives 3.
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
    /// Returns the cost of the first PayData entry with that count, or -1 when none matches.
    /// </summary>
    public int GetCost(int _Count)
    {
        int result = -1;

        foreach(CPayData data in PayData)
        {
            if (data.Count == _Count)
                return data.Cost;
        }

        return result;
    }

    /// <summary>
    /// Smallest count in PayData, starting from the reel count, so an empty PayData returns the
    /// reel count.
    /// </summary>
    public int GetMinSize()
    {
        int result = m_SlotMachine.GetReelsCount();

        foreach (CPayData data in PayData)
        {
            if (data.Count < result)
                result = data.Count;
        }

        return result;
    }

    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    /// <summary>
    /// Color.white components are 1, so this halves R, G and B and keeps alpha; (1, 0.8, 0.6)
    /// becomes (0.5, 0.4, 0.3).
    /// </summary>
    public void SetDarkColor()
    {
        Color darkBase = m_BaseColor;
        darkBase.r /= Color.white.r * 2;
        darkBase.g /= Color.white.g * 2;
        darkBase.b /= Color.white.b * 2;

        GetComponent<SpriteRenderer>().color = darkBase;
        m_LastCadrSpriteRenderer.color = darkBase;
    }

    public void SetGrayScaleMode()
    {
        GetComponent<SpriteRenderer>().material = GrayScaleMaterial;
    }

    public void SetDefaultMode()
    {
        GetComponent<SpriteRenderer>().material = DefaultMaterial;
    }

    // Update is called once per frame
    void Update ()
    {
        if (!m_IsScrollingActive)
            return;

        switch (m_ScrollType)
        {
            case ScrollType.SCROLL_DOWN:
                m_ScrollDelay -= Time.deltaTime;
                if(m_ScrollDelay > 0)
                    break;

                m_ScrollTime += Time.deltaTime;

                if (m_ScrollTime < m_MaxScrollTime)
                {
                    // The sine factor makes speed zero at the start and end of the scroll time and
                    // highest halfway. Multiplying by deltaTime times targetFrameRate makes
                    // ScrollSpeed roughly a distance per frame at the target frame rate.
                    float deltaOffset = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                    transform.position += Vector3.down * deltaOffset;

                    float offset = transform.position.y - m_FinishPositionY;
                    // Falling below the finish position carries the overshoot over to the start
                    // position, so the reel loops.
                    if(offset < 0)
                    {
                        transform.position = new Vector3(transform.position.x, m_StartPositionY + offset, transform.position.z);
                    }

                    m_ShiftedDistance += deltaOffset;

                    // The jump happens once: MoveOn clears m_CanRandomize, so later frames skip
                    // this branch.
                    if(m_CanRandomize && (Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight) == m_ShiftedCellsToRamdomized))
                    {
                        MoveOn(m_RandomIndex);
                    }
                }
                else
                {
                    // Makes sure the jump happens even when the scroll ended before 20 cells were
                    // covered.
                    if(m_CanRandomize)
                    {
                        MoveOn(m_RandomIndex);
                    }
                    // Rounds up to the cell boundary above, so the up phase moves less than one
                    // cell.
                    m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
                    m_ScrollType = ScrollType.SCROLL_UP;
                    int index = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                    m_SlotMachine.OnSymbolFinished(m_ReelIndex, index, this);
                }
                break;
            case ScrollType.SCROLL_UP:
                // Climbs at the fixed upward speed until it reaches or passes the target, then
                // snaps onto it and stops scrolling.
                if (transform.position.y < m_TargetCellPosY)
                {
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

        CheckVisibleState();
    }

    /// <summary>
    /// A symbol is visible within half of SymbolsCount + 1 cells of the centre; with 3 symbols that
    /// is ±2 cells. Outside that band both renderers and the animator are disabled.
    /// </summary>
    void CheckVisibleState()
    {
        float top = (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2f;
        float bottom = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2f;

        m_IsVisible = transform.position.y <= top && transform.position.y >= bottom;

        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }

    public override bool IsWild()
    {
        return Type == ESymbolTypeBookOfAztec.ST_WILD;
    }

    public override bool IsScatter()
    {
        return Type == ESymbolTypeBookOfAztec.ST_WILD;
    }
}
