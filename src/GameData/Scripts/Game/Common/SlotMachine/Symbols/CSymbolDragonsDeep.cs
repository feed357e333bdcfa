/*
 * Moves one Dragons Deep reel symbol through a spin and handles its look. It scrolls down with a
 * sine-shaped speed and wraps from the bottom bound back to the top. Once per spin it jumps by a
 * random number of cells, which sets where it lands, then rises to snap onto a cell. The slot
 * machine is told when the scroll ends (OnSymbolFinished) and again when the symbol has settled
 * (OnSymbolStopped). It also switches animator controllers and states for wins and bonus, reports
 * pay data, darkens its colour on request, and turns off rendering outside the visible band. Init
 * must run before anything else, because it caches the animator, the cell height and the bounds.
 */
using UnityEngine;

//-------------------------------------------------------------------------------
public class CSymbolDragonsDeep : CSymbolBase
{
    public string               Prefix                                  = null;
    public ESymbolTypeDragonsDeep    Type                                    = ESymbolTypeDragonsDeep.ST_1;
    public CPayData[]           PayData                                 = null;
    public Sprite               BonusIconOnReeel                        = null;
    public Sprite               BonusIconOnHUD                          = null;
    public Material             DefaultMaterial                         = null;
    public Material             GrayScaleMaterial                       = null;
    public GameObject           LastCadr                                = null;
    private float               m_ScrollSpeed                           = 0f;
    private float               m_MaxScrollTime                         = 0f;
    private float               m_ScrollTime                            = 0f;
    private float               m_ScrollDelay                           = 0f;
    private bool                m_IsScrollingActive                     = false;
    private ScrollType          m_ScrollType                            = ScrollType.SCROLL_DOWN;
    private float               m_CellHeight                            = 0f;
    private float               m_TargetCellPosY                        = 0f;
    private CSlotMachineDragonsDeep  m_SlotMachine                           = null;
    private int                 m_ReelIndex                             = 0;
    private float               m_StartPositionY                        = 0f;
    private float               m_FinishPositionY                       = 0f;
    /// <summary>
    /// Used as the z position of every symbol.
    /// </summary>
    private float               BaseOrder                               = 1000f;
    /// <summary>
    /// Rise speed in units per second while settling onto the target cell.
    /// </summary>
    private float               m_ReversScrollSpeed                     = 2.5f;
    private Animator            m_Animator                              = null;
    private RuntimeAnimatorController m_BaseAnimatorController          = null;
    /// <summary>
    /// Distance scrolled this spin; once it reaches 20 cells the random jump happens.
    /// </summary>
    private float               m_ShiftedDistance                       = 0;
    private int                 m_ShiftedCellsToRamdomized              = 20;
    private int                 m_RandomIndex                           = 0;
    /// <summary>
    /// Allows one random jump per spin; StartSpin sets it and the first MoveOn call from Update
    /// clears it.
    /// </summary>
    private bool                m_CanRandomize                          = false;
    private Color               m_BaseColor                             = default(Color);
    /// <summary>
    /// Idle animator state that HideWonEffect returns to; it is "Base" or "Bonus" depending on the
    /// active controller.
    /// </summary>
    private string              m_StateName                             = "Base";
    private SpriteRenderer      m_LastCadrSpriteRenderer                = null;
    private bool                m_IsVisible                             = false;
    //----------------------------------------------------------------------------
    private enum ScrollType
    {
        SCROLL_DOWN                 = 0,
        SCROLL_UP                   = 1,
    }
    //----------------------------------------------------------------------------
    public void Init(CSlotMachineDragonsDeep _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
    {
        m_SlotMachine = _SlotMachine;
        m_ReelIndex = _ReelIndex;

        m_Animator = GetComponent<Animator>();
        // Keeps the original controller so SetBaseAnimatorController can put it back after a bonus
        // controller has replaced it.
        m_BaseAnimatorController = m_Animator.runtimeAnimatorController;

        m_CellHeight = m_SlotMachine.GetCellSize().y;
        m_StartPositionY = _StartPositionY;
        m_FinishPositionY = _FinishPositionY;

        // Starting colour, used both for restoring and as the base for the darkened colour.
        m_BaseColor = GetComponent<SpriteRenderer>().color;
        m_LastCadrSpriteRenderer = LastCadr.GetComponent<SpriteRenderer>();

        gameObject.SetActive(true);
    }
    //----------------------------------------------------------------------------
    public void StartSpin(float _MaxScrollTime, float _ScrollSpeed, float _ScrollDelay, int _RandomIndex)
    {    
        // Resets the spin state; the scroll starts only after _ScrollDelay seconds have passed in
        // Update.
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
    //----------------------------------------------------------------------------
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        // Extending is only possible while scrolling down; once the symbol is settling, the call
        // does nothing.
        if (m_ScrollType != ScrollType.SCROLL_DOWN) 
            return;

        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }
    //----------------------------------------------------------------------------
    public void StopSpin()
    {
        // Skips to 90% of the scroll time, so only the slow end of the sine curve is left; for a 3
        // s spin that means jumping to 2.7 s.
        if (m_ScrollType == ScrollType.SCROLL_DOWN)
            m_ScrollTime = m_MaxScrollTime * 0.9f;
    }
    //----------------------------------------------------------------------------
    public void MoveOn(int _Index)
    {
        // Moves the symbol down by _Index cells, reduced modulo the height between the bounds, and
        // wraps it back inside them. With h = 1, bounds 5 and −5 (span 10), y = −2 and index 8:
        // the offset is −8, NextY = −10, which wraps to 5 + (−10 + 5) = 0.
        float Offset = (-_Index * m_CellHeight) % (m_StartPositionY - m_FinishPositionY);
        float NextY = transform.position.y + Offset;

        if (NextY <= m_FinishPositionY)
        {
            NextY = m_StartPositionY + (NextY - m_FinishPositionY);        
        }
        else if (NextY >= m_StartPositionY)
        {
            NextY = m_FinishPositionY + (NextY - m_StartPositionY);     
        }

        transform.position = new Vector3(transform.position.x, NextY, transform.position.z);
        CheckVisibleState();

        // After a jump the symbol is put back into its base look: default material, base
        // controller and base idle state.
        SetDefaultMode();
        SetBaseAnimatorController();
        m_StateName = "Base";
        HideWonEffect();
    }
    //----------------------------------------------------------------------------
    public void SetPosition(Vector2 _Position)
    {
        // Sets x and y and puts the symbol on the fixed z depth.
        transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);
        CheckVisibleState();
    }
    //----------------------------------------------------------------------------
    public void ShowWonEffect(EWonType _WonType)
    {
        SetDefaultMode();
        
        string StateName = "BaseWon";
        m_Animator.PlayInFixedTime(StateName);
    }
    //----------------------------------------------------------------------------
    public void HideWonEffect()
    {
        // Returns to the current idle state, which is Base or Bonus depending on the controller in
        // use.
        m_Animator.PlayInFixedTime(m_StateName);
    }
    //----------------------------------------------------------------------------
    public ESymbolTypeDragonsDeep GetSymbolType()
    {
        return Type;
    }
    //----------------------------------------------------------------------------
    public int GetIndexOnReel()
    {
        // Converts height to a 1-based row index: with h = 1, y = 0 gives 1 and y = −1 gives 0.
        return Mathf.CeilToInt(this.transform.position.y / m_CellHeight) + 1;
    }
    //----------------------------------------------------------------------------
    public RuntimeAnimatorController GetAnimatorController()
    {
        return m_BaseAnimatorController;
    }
    //----------------------------------------------------------------------------
    public void SetBonusAnimatorController(RuntimeAnimatorController _BonusAnimatorController)
    {
        this.m_Animator.runtimeAnimatorController = _BonusAnimatorController;
        // The idle state switches to "Bonus" together with the controller, so later HideWonEffect
        // calls stay in bonus mode.
        m_StateName = "Bonus";
        HideWonEffect();
    }
    //----------------------------------------------------------------------------
    public void SetBaseAnimatorController()
    {
        m_Animator.runtimeAnimatorController = m_BaseAnimatorController;
        HideWonEffect();
    }
    //----------------------------------------------------------------------------
    public Sprite GetBonusIconOnReeel()
    {
        return BonusIconOnReeel;
    }
    //----------------------------------------------------------------------------
    public Sprite GetBonusIconOnHUD()
    {
        return BonusIconOnHUD;
    }
    //----------------------------------------------------------------------------
    public override CPayData[] GetPayData()
    {
        return PayData;
    }
    //----------------------------------------------------------------------------
    public int GetCost(int _Count)
    {
        // Returns the cost of the first entry whose count matches, or −1 when there is none;
        // OnSelectedIcon-style callers use the −1 to skip a row.
        int Cost = -1;
        foreach (CPayData Pay in PayData)
        {
            if (Pay.Count == _Count)
            {
                return Pay.Cost;
            }
        }

        return Cost;
    }
    //----------------------------------------------------------------------------
    public int GetMinSize()
    {
        // Smallest pay count among the entries, capped at the reel count; with no pay data the
        // result is the reel count.
        int MinSize = m_SlotMachine.GetReelsCount();
        foreach (CPayData Pay in PayData)
        {
            if (Pay.Count < MinSize)
            {
                MinSize = Pay.Count;
            }
        }

        return MinSize;
    }
    //----------------------------------------------------------------------------
    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }
    //----------------------------------------------------------------------------
    public void SetDarkColor()
    {
        // Halves red, green and blue while keeping alpha, on the main sprite and on LastCadr.
        Color DarkColor = m_BaseColor;
        DarkColor.r /= 2;
        DarkColor.g /= 2;
        DarkColor.b /= 2;

        GetComponent<SpriteRenderer>().color = DarkColor;
        m_LastCadrSpriteRenderer.color = DarkColor;
    }
    //----------------------------------------------------------------------------
    public void SetGrayScaleMode()
    {
    }
    //----------------------------------------------------------------------------
    public void SetDefaultMode()
    {
        GetComponent<SpriteRenderer>().material = DefaultMaterial;
    }
    //----------------------------------------------------------------------------
    private void Update()
    {
        if (m_IsScrollingActive == false)
            return;

        switch (m_ScrollType)
        {
            case ScrollType.SCROLL_DOWN:
                {
                    // The start delay counts down first; movement starts only once it has run out.
                    m_ScrollDelay -= Time.deltaTime;
                    if (m_ScrollDelay > 0f) 
                        break;

                    m_ScrollTime += Time.deltaTime;

                    if (m_ScrollTime < m_MaxScrollTime)
                    {
                        // The sine of the progress makes the speed rise from 0, peak halfway and
                        // fall back to 0 at the end. Multiplying by deltaTime × targetFrameRate
                        // makes _ScrollSpeed the distance per frame at the target frame rate; at
                        // 60 fps a speed of 0.2 moves 0.2 units per frame at the peak.
                        float Move = Mathf.Sin((m_ScrollTime / m_MaxScrollTime) * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;

                        transform.position += new Vector3(0f, -1f, 0f) * Move;

                        float BorderDistance = transform.position.y - m_FinishPositionY;
                        // Below the bottom bound, the overshoot is carried to the top bound so the
                        // column wraps without a gap.
                        if (BorderDistance < 0f)
                        {
                            this.transform.position = new Vector3(this.transform.position.x, m_StartPositionY + BorderDistance, this.transform.position.z);
                        }

                        m_ShiftedDistance += Move;
                        // The random jump happens once the scrolled distance rounds up to exactly
                        // 20 cells.
                        if (m_CanRandomize == true && Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight) == m_ShiftedCellsToRamdomized)
                        {
                            MoveOn(m_RandomIndex);
                            m_CanRandomize = false;
                        }
                    }
                    else
                    {
                        // If the scroll ended before the jump happened, the jump is made now, so
                        // every spin lands on its random result.
                        if (m_CanRandomize == true)
                        {
                            MoveOn(m_RandomIndex);
                            m_CanRandomize = false;
                        }
                        // Rounding up picks the cell boundary above, so the symbol rises a little
                        // to settle instead of dropping further.
                        m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
                        m_ScrollType = ScrollType.SCROLL_UP;

                        int PositionIndex = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;                        
                        // Reported as soon as the downward scroll ends, before the settling rise
                        // starts.
                        m_SlotMachine.OnSymbolFinished(m_ReelIndex, PositionIndex, this);
                    }
                }
                break;

            case ScrollType.SCROLL_UP:
                {
                    if (transform.position.y < m_TargetCellPosY)
                    {
                        // Rises at the fixed reverse speed until it reaches or passes the target
                        // cell.
                        transform.position += new Vector3(0f, 1f, 0f) * m_ReversScrollSpeed * Time.deltaTime;
                    }
                    else
                    {
                        transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                        m_IsScrollingActive = false;

                        int PositionIndex = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                        // Reported once the symbol sits exactly on its cell; this symbol's Update
                        // then does nothing until StartSpin runs again.
                        m_SlotMachine.OnSymbolStopped(m_ReelIndex, PositionIndex, this);                        
                    }
                }
                break;
        }

        CheckVisibleState();
    }
    //----------------------------------------------------------------------------
    private void CheckVisibleState()
    {
        // Visible band is ±(SymbolsCount + 1) × h / 2; with 3 rows and h = 1 that is ±2. Outside
        // it the sprite, LastCadr and the animator are all disabled.
        float Max = (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2;
        float Min = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2;

        m_IsVisible = (transform.position.y <= Max) && (transform.position.y >= Min);

        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }
    //----------------------------------------------------------------------------
    public override bool IsWild()
    {
        return Type == ESymbolTypeDragonsDeep.ST_WILD;
    }
    //----------------------------------------------------------------------------
    public override bool IsScatter()
    {
        return Type == ESymbolTypeDragonsDeep.ST_SCATTER;
    }
    //----------------------------------------------------------------------------
}
