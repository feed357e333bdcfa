/*
 * Represents one reel symbol: its type and payout table, its animation states, its colour and
 * material modes, and its per-frame scrolling during a spin. StartSpin arms it. Update waits out
 * the delay, then moves it down on a sine speed curve, wrapping from the finish position to the
 * start. Once per spin, MoveOn jumps it by the random index. When the time runs out, it picks the
 * cell boundary above, calls OnSymbolFinished, creeps up to that boundary and calls
 * OnSymbolStopped. ContinueSpin and StopSpin only change the timing while moving down. Init must
 * run first.
 */
using UnityEngine;

/// <summary>
/// IsWild and IsScatter test ST_WILD and ST_SCATTER, and the reel searches for ST_SCATTER.
/// </summary>
public enum  ESymbolTypeJuiceFruits
{
    ST_NONE,
    ST_WILD,
    ST_SCATTER,
    ST_NORMAL
}


public class CSymbolJuiceFruits : CSymbolBase
{
    public string Prefix;
    public ESymbolTypeJuiceFruits Type;
	/// <summary>
	/// Entries are matched by Count in GetCost and read for the minimum in GetMinSize.
	/// </summary>
	public CPayData [] PayData;
    public Sprite  BonusIconOnReeel;
    public Sprite  BonusIconOnHUD;
    public Material DefaultMaterial;
    public Material GrayScaleMaterial;
    /// <summary>
    /// Child whose SpriteRenderer is recoloured, shown and hidden together with the main one.
    /// </summary>
    public GameObject LastCadr;




    /// <summary>
    /// Z coordinate given to every symbol placed through SetPosition.
    /// </summary>
    float BaseOrder = 1000.0f;

    float m_ScrollSpeed;
    float m_MaxScrollTime;
    float m_ScrollTime;

    bool m_IsScrollingActive = false;


    enum ScrollType
    {
        SCROLL_DOWN,
        SCROLL_UP
    };
    ScrollType m_ScrollType;


    CSlotMachineJuiceFruits m_SlotMachine;
    int m_ReelIndex;
    float m_CellHeight;
    float m_TargetCellPosY;
    float m_StartPositionY;
    float m_FinishPositionY;

    bool m_IsVisible = false;
    /// <summary>
    /// Animator state replayed by HideWonEffect: "Base" normally, "Bonus" after
    /// SetBonusAnimatorController, and reset to "Base" by MoveOn.
    /// </summary>
    string m_StateName = "Base";
    Animator m_Animator;
    RuntimeAnimatorController m_BaseAnimatorController;
    /// <summary>
    /// Units per second for the upward settle; unlike the downward speed, it is not scaled by the
    /// frame rate.
    /// </summary>
    float m_ReversScrollSpeed = 2.5f;
    float m_ScrollDelay;
    float m_ShiftedDistance = 0;

    /// <summary>
    /// The start and finish positions set the wrap range: dropping below finish by d re-enters at
    /// start minus d.
    /// </summary>
    public void Init(CSlotMachineJuiceFruits _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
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
        this.gameObject.SetActive(true);
    }

    //--------------------------- SPIN --------------------------------

    int m_ShiftedCellsToRamdomized = 20;
    /// <summary>
    /// Cell offset that MoveOn applies once per spin, either when 20 cells have scrolled or at the
    /// end of the spin if that point was never hit.
    /// </summary>
    int m_RandomIndex;
    bool m_CanRandomize = false;


    /// <summary>
    /// Clears the previous win animation and restarts all timers, so the symbol can be re-spun
    /// after it stops.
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
    /// Works only while moving down. Extending the total time stretches the sine curve: at 1 s of 2
    /// s (the peak), adding 2 s moves the symbol to a quarter of the curve.
    /// </summary>
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        if (m_ScrollType != ScrollType.SCROLL_DOWN)
        {
            return;
        }

        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }

    /// <summary>
    /// Jumps the elapsed time to 90% of the maximum, leaving only the slowing last tenth of the
    /// curve to play.
    /// </summary>
    public void StopSpin()
    {
        if (m_ScrollType == ScrollType.SCROLL_DOWN)
        {
            m_ScrollTime = m_MaxScrollTime * 0.9f;
        }
    }

    /// <summary>
    /// Shifts by -_Index cells modulo the wrap range, then wraps back once. With cell 1, start 3,
    /// finish -2, y 0 and index 7: -7 % 5 = -2, and -2 ≤ finish gives 3 + (-2) - (-2) = 3. The
    /// material, controller and state are reset too.
    /// </summary>
    public void MoveOn(int _Index)
    {
        float BaseY = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);
        float NewY = transform.position.y + BaseY;

        if (NewY <= m_FinishPositionY)
        {
            NewY = m_StartPositionY + NewY - m_FinishPositionY;
        }
        else if(NewY>= m_StartPositionY)
        {
            NewY = m_FinishPositionY + NewY - m_StartPositionY;
        }

        transform.position = new Vector3(transform.position.x, NewY, transform.position.z);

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

    public void ShowWonEffect(EWonType _WonType)
    {
        SetDefaultMode();
        string NewStateName = "BaseWon";
        m_Animator.PlayInFixedTime(NewStateName);
    }

    public void HideWonEffect()
    {
        m_Animator.PlayInFixedTime(m_StateName);
    }

    public ESymbolTypeJuiceFruits GetSymbolType()
    {
        return Type;
    }
    /// <summary>
    /// With cell height 1, y 0.3 gives ceil 1 + 1 = 2, and y -2 gives -1.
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
        m_Animator.runtimeAnimatorController  = _BonusAnimatorController;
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
    /// Returns -1 when PayData has no entry for _Count.
    /// </summary>
    public int GetCost(int _Count)
    {
        int Result = -1;
        foreach (CPayData data in PayData)
        {
            if (data.Count == _Count)
            {
                return data.Cost;
            }
        }
        return Result;
    }

    /// <summary>
    /// Returns the smallest Count, capped at the reel count; counts 3, 4 and 5 on 5 reels give 3,
    /// and an empty PayData gives 5.
    /// </summary>
    public int GetMinSize()
    {
        int ReelsCount = m_SlotMachine.GetReelsCount();
        int MinSize = ReelsCount;

        foreach (CPayData data in PayData)
        {

            if (data.Count<MinSize)
            {
                MinSize = data.Count;
            }
        }
        return MinSize;
    }

    Color m_BaseColor;
    SpriteRenderer m_LastCadrSpriteRenderer;
    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    /// <summary>
    /// Halves red, green and blue and keeps alpha, on both renderers.
    /// </summary>
    public void SetDarkColor()
    {
        Color Color = m_BaseColor;
        Color.r = Color.r/2;
        Color.g = Color.g / 2;
        Color.b = Color.b/2;
        GetComponent<SpriteRenderer>().color = Color;
        m_LastCadrSpriteRenderer.color = Color;
    }

    public void SetGrayScaleMode()
    {
    }
    
    public void SetDefaultMode()
    {
        GetComponent<SpriteRenderer>().material = DefaultMaterial;
    }

    //------------------Unity---------------------

    void Update()
    {
        // Nothing moves after OnSymbolStopped until the next StartSpin.
        if (!m_IsScrollingActive)
            return;
        switch (m_ScrollType)
        {
            case ScrollType.SCROLL_DOWN:
                {
                    // The per-symbol delay counts down before any spin time accrues.
                    m_ScrollDelay -= Time.deltaTime;
                    if (m_ScrollDelay > 0)
                        break;
                    m_ScrollTime += Time.deltaTime;
                    if (m_ScrollTime < m_MaxScrollTime)
                    {
                        // Speed follows the sine of the elapsed fraction: zero at the start, peak
                        // at the midpoint, falling toward the end. At a target of 60 with a 1/60 s
                        // frame, the peak step equals m_ScrollSpeed.
                        float Offset = Mathf.Sin((m_ScrollTime / m_MaxScrollTime) * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                        transform.position += Vector3.down * Offset;
                        float Distance = transform.position.y - m_FinishPositionY;
                        // A drop below finish re-enters near start, keeping the overshoot.
                        if (Distance<0)
                        {
                            transform.position = new Vector3(transform.position.x, m_StartPositionY + Distance, transform.position.z);
                        }

                        m_ShiftedDistance += Offset;
                        // The equality check fires on the frame the distance enters the 20th cell.
                        // If one frame skips past it, randomising falls to the end-of-spin branch.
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
                        // Rounds up to the cell boundary at or above the symbol; with cell 1, y
                        // -1.4 gives a target of -1, so the settle always moves upward.
                        m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
                        m_ScrollType = ScrollType.SCROLL_UP;
                        int NewIndexOnReel = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                        // Called once, when the downward phase ends, with the index the symbol
                        // will rest at.
                        m_SlotMachine.OnSymbolFinished(m_ReelIndex, NewIndexOnReel, this);
                    }
                } break;
            case ScrollType.SCROLL_UP:
                {
                    if (transform.position.y < m_TargetCellPosY)
                    {
                        // The last step may overshoot; the next frame snaps the symbol to the
                        // target.
                        transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                   
                    }
                    else
                    {
                        transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                        m_IsScrollingActive = false;

                        int NewIndexOnReel = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                        // Called once per spin, after the symbol rests exactly on its cell.
                        m_SlotMachine.OnSymbolStopped(m_ReelIndex, NewIndexOnReel, this);
                    }
                } break;
        }
        CheckVisibleState();
    }

    /// <summary>
    /// Symbols count as visible within ±(SymbolsCount+1)/2 cells of the origin; with 3 and cell 1,
    /// that is ±2. Outside that band, both renderers and the animator are disabled.
    /// </summary>
    void CheckVisibleState()
    {
        float StartYPosition = ((float) CSlotMachineBase.SymbolsCount+1) * m_CellHeight / 2.0f;
        float FinishYPosition = -((float)CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2.0f;
        m_IsVisible = transform.position.y <= StartYPosition && transform.position.y >= FinishYPosition;

        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }


    public override bool IsWild()
    {
        return Type == ESymbolTypeJuiceFruits.ST_WILD;
    }


    public override bool IsScatter()
    {
        return Type == ESymbolTypeJuiceFruits.ST_SCATTER;
    }
    
};
