/*
 * Runs one reel symbol of this slot machine through a spin. StartSpin arms a scroll that Update
 * plays each frame: the sprite moves down on a sine-shaped speed curve and wraps from the finish Y
 * back to the start Y. Once during the spin, MoveOn jumps it by whole cells to the position picked
 * for that spin. It then rounds up to the next cell boundary, reports OnSymbolFinished, rises to
 * that boundary and reports OnSymbolStopped to the slot machine. Init must run first, because it
 * caches the animator, base controller, cell height, colour and reel bounds that the other members
 * read.
 */
using UnityEngine;

public class CSymbolBookOfRa : CSymbolBase
{
    public string Prefix;
    public ESymbolTypeBookOfRa Type;
    public CPayData[] PayData;
    public Sprite BonusIconOnReeel;
    public Sprite BonusIconOnHUD;
    public Material DefaultMaterial;
    public Material GrayScaleMaterial;
    public GameObject LastCadr;

    private enum ScrollType
    {
        SCROLL_DOWN,
        SCROLL_UP,
    }

    /// <summary>
    /// Used only as the Z coordinate that SetPosition writes.
    /// </summary>
    private float	BaseOrder					= 1000.0f;
    private float	m_ScrollSpeed;
    private float	m_MaxScrollTime;
    private float	m_ScrollTime;
    private float	m_ScrollDelay;
    private bool	m_IsScrollingActive			= false;
    private	ScrollType	m_ScrollType				= ScrollType.SCROLL_UP;
    private float	m_CellHeight;
    /// <summary>
    /// Units per second for the SCROLL_UP rise; it is scaled by deltaTime only, not by the frame
    /// rate.
    /// </summary>
    private float	m_ReversScrollSpeed			= 2.5f;
    private float	m_TargetCellPosY;
    private	CSlotMachineBookOfRa	m_SlotMachine;
    private int		m_ReelIndex;
    private float	m_StartPositionY;
    private float	m_FinishPositionY;
    private	Animator	m_Animator;
    private	RuntimeAnimatorController	m_BaseAnimatorController;
    private	float	m_ShiftedDistance			= 0.0f;
    /// <summary>
    /// Number of cells the symbol must travel before Update makes the MoveOn jump.
    /// </summary>
    private	int		m_ShiftedCellsToRamdomized	= 20;
    private	int		m_RandomIndex;
    private bool	m_CanRandomize				= false;
    /// <summary>
    /// Idle state that HideWonEffect returns to, "Base" or "Bonus".
    /// </summary>
    private string m_StateName = "Base";
    private Color m_BaseColor;
    private SpriteRenderer m_LastCadrSpriteRenderer;
    private	bool	m_IsVisible					= false;

    /// <summary>
    /// Must be called before StartSpin or any colour, visibility or pay query, since those read the
    /// fields cached here.
    /// </summary>
    public void Init(CSlotMachineBookOfRa _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
    {
        m_SlotMachine		= _SlotMachine;
        m_ReelIndex			= _ReelIndex;
        m_Animator			= GetComponent<Animator>();
        // The controller found at Init counts as the base one, so SetBaseAnimatorController can
        // restore it after SetBonusAnimatorController swaps it out.
        m_BaseAnimatorController = m_Animator.runtimeAnimatorController;
        m_CellHeight		= m_SlotMachine.GetCellSize().y;
        m_StartPositionY	= _StartPositionY;
        m_FinishPositionY	= _FinishPositionY;
        m_BaseColor = GetComponent<SpriteRenderer>().color;
        m_LastCadrSpriteRenderer = LastCadr.GetComponent<SpriteRenderer>();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Resets every per-spin field and re-arms the single MoveOn jump. Update starts moving only
    /// after _ScrollDelay seconds have counted down.
    /// </summary>
    public void StartSpin(float _MaxScrollTime, float _ScrollSpeed, float _ScrollDelay, int _RandomIndex)
    {
        HideWonEffect();
        m_IsScrollingActive	= true;
        m_MaxScrollTime		= _MaxScrollTime;
        m_ScrollDelay		= _ScrollDelay;
        m_ScrollSpeed		= _ScrollSpeed;
        m_ScrollTime		= 0.0f;
        m_ScrollType		= ScrollType.SCROLL_DOWN;
        m_RandomIndex		= _RandomIndex;
        m_ShiftedDistance	= 0.0f;
        m_CanRandomize		= true;
    }

    /// <summary>
    /// This only stretches the sine curve while moving down, which pulls the phase back. For
    /// example, at t=1.5 with T=2 the phase is 0.75; with 2 added, T=4 and the phase is 0.375, so
    /// the speed climbs back toward its peak.
    /// </summary>
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        if(m_ScrollType == ScrollType.SCROLL_DOWN)
        {
            m_MaxScrollTime = m_MaxScrollTime + _ScrollTime;
            m_ScrollSpeed = _ScrollSpeed;
        }
    }

    public void StopSpin()
    {
        // Если символ уже спускается вниз, нужно досрочно (90%) выполнить спуск, т.к. за раз нельзя перемещать больше одного символа
        if(m_ScrollType == ScrollType.SCROLL_DOWN)
        {
            // With T=2, ScrollTime becomes 1.8, leaving 0.2 s of a curve whose speed falls from
            // sin(0.9π)≈0.31 of the peak to zero. If the delay has not run out yet, it still
            // counts down first.
            m_ScrollTime = m_MaxScrollTime * 0.9f;
        }
        // The state name is set after SetBaseAnimatorController, so the final HideWonEffect plays
        // Base and not the state that call played.
        SetDefaultMode();
        SetBaseAnimatorController();
        m_StateName = "Base";
        HideWonEffect();
    }

    /// <summary>
    /// Shifts the symbol down by _Index cells, modulo the reel span, and wraps it back inside the
    /// reel.
    /// </summary>
    public void MoveOn(int _Index)
    {
        // This keeps the jump to one per spin; StartSpin turns it back on.
        m_CanRandomize	= false;
        float _YPos = base.transform.position.y;
        // C# % keeps the dividend's sign. With cell 1, start 3 and finish -3 (span 6), _Index 8
        // gives -8 % 6 = -2.
        float offset = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);

        _YPos += offset;
        // From y=-2, an offset of -2 gives -4 ≤ -3, so the symbol wraps to 3 + (-4 + 3) = 2.
        if (_YPos <= m_FinishPositionY)
        {
            _YPos = m_StartPositionY + (_YPos - m_FinishPositionY);
        }
        else if (_YPos >= m_StartPositionY)
        {
            _YPos = m_FinishPositionY + (_YPos - m_StartPositionY);
        }
        base.transform.position = new Vector3(transform.position.x, _YPos, transform.position.z);
        CheckVisibleState();
        SetDefaultMode();
        SetBaseAnimatorController();
        m_StateName = "Base";
        // After the base controller is restored, the idle state is Bonus when a bonus game is
        // active and this symbol's type is the bonus icon type.
        if ((m_SlotMachine.IsBonusGameActive() && m_SlotMachine.GetBonusIconType() == Type) || m_Animator.runtimeAnimatorController != m_BaseAnimatorController)
            m_StateName = "Bonus";
        HideWonEffect();
    }

    public void SetPosition(Vector2 _Position)
    {
        base.transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);
        CheckVisibleState();
    }

    public void ShowWonEffect(EWonType _WonType)
    {
        SetDefaultMode();
        // The tests run in order: a swapped controller gives BonusWon; then the bonus icon in an
        // active bonus game with WT_BONUS gives BonusWon; then WT_EXTRA gives ExtraWon; then a
        // wild with WT_SCATTER gives BonusWon. Any other case plays BaseWon.
        string _State = "BaseWon";
        if (m_Animator.runtimeAnimatorController != m_BaseAnimatorController)
            _State = "BonusWon";
        else if((m_SlotMachine.IsBonusGameActive() && m_SlotMachine.GetBonusIconType() == Type) && _WonType == EWonType.WT_BONUS)
            _State = "BonusWon";
        else if(_WonType == EWonType.WT_EXTRA)
            _State = "ExtraWon";
        else if(_WonType == EWonType.WT_SCATTER && Type == ESymbolTypeBookOfRa.ST_WILD)
            _State = "BonusWon";

        m_Animator.PlayInFixedTime(_State);
    }

    public void HideWonEffect()
    {
        m_Animator.PlayInFixedTime(m_StateName);
    }

    public ESymbolTypeBookOfRa GetSymbolType()
    {
        return Type;
    }

    public int GetIndexOnReel()
    {
        // Uses the same rounding as the snap in Update: with cell 1, y=0.4 gives 1+1=2 and y=-1.3
        // gives -1+1=0.
        return Mathf.CeilToInt(base.transform.position.y / m_CellHeight) + 1;
    }

    public RuntimeAnimatorController GetAnimatorController()
    {
        // Returns the controller captured in Init, not the one assigned now.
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

    override public CPayData[] GetPayData()
    {
        return this.PayData;
    }

    /// <summary>
    /// Returns the Cost of the first entry whose Count matches, or -1 when none does or PayData is
    /// empty.
    /// </summary>
    public int GetCost(int _Count)
    {
        int min = -1;
        foreach (CPayData data in PayData)
        {
            if (data.Count == _Count)
            {
                return data.Cost;
            }
        }
        return min;
    }

    /// <summary>
    /// Smallest Count in PayData, capped at the reel count. With 5 reels and counts {3,4,5} it is
    /// 3; with an empty PayData it is 5.
    /// </summary>
    public int GetMinSize()
    {
        int min = m_SlotMachine.GetReelsCount();
        foreach (CPayData data in PayData)
        {
            if (data.Count < min)
            {
                min = data.Count;
            }
        }
        return min;
    }

    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    public void SetDarkColor()
    {
        // Derived from m_BaseColor, so repeated calls do not darken further. RGB is halved and
        // alpha kept, so (1,0.8,0.6,1) becomes (0.5,0.4,0.3,1).
        Color _NewColor = m_BaseColor;
        _NewColor.r /= 2;
        _NewColor.g /= 2;
        _NewColor.b /= 2;
        GetComponent<SpriteRenderer>().color = _NewColor;
        m_LastCadrSpriteRenderer.color = _NewColor;
    }

    public void SetGrayScaleMode()
    {
        GetComponent<SpriteRenderer>().material = GrayScaleMaterial;
    }

    public void SetDefaultMode()
    {
        GetComponent<SpriteRenderer>().material = DefaultMaterial;
    }

    void Update()
    {
        if (m_IsScrollingActive)
        {
            switch (m_ScrollType)
            {
            case ScrollType.SCROLL_DOWN:
                // Если символу нужно ждать старта движения, ничего не делаем
                m_ScrollDelay	-= Time.deltaTime;
                if(m_ScrollDelay <= 0.0f)
                {
                    m_ScrollTime	+= Time.deltaTime;
                    if(m_ScrollTime	< m_MaxScrollTime)
                    {
                        // Speed follows sin(πt/T): zero at the start, highest at T/2, zero again
                        // at T. Multiplying by deltaTime·targetFrameRate gives about
                        // ScrollSpeed·sin per frame at the target rate.
                        float dy = Mathf.Sin((m_ScrollTime / m_MaxScrollTime) * 3.1415f) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                        this.transform.position += Vector3.down * dy;
                        float _Distance = this.transform.position.y - m_FinishPositionY;
                        if(_Distance < 0.0f)
                        {
                            // _Distance is negative here, so with finish -3 and start 3, y=-3.2
                            // wraps to 2.8.
                            this.transform.position = new Vector3(this.transform.position.x, m_StartPositionY + _Distance, this.transform.position.z);
                        }
                        // The distance keeps adding up across wraps, so with cell 1 the jump comes
                        // after 20 units of travel.
                        m_ShiftedDistance	+= dy;
                        // Условие выполняется, когда отображается последний символ на текущем барабане
                        if(m_CanRandomize && Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight) >= m_ShiftedCellsToRamdomized)
                        {
                            MoveOn(m_RandomIndex);
                        }
                    }
                    else
                    {
                        // If time ran out before 20 cells had passed, the jump is made here so the
                        // chosen position is still applied before the snap.
                        if(m_CanRandomize)
                        {
                            MoveOn(m_RandomIndex);
                        }
                        // Rounds up to a cell boundary, so the last move is always upward: with
                        // cell 1, y=-1.3 targets -1.0.
                        m_TargetCellPosY = Mathf.CeilToInt(this.transform.position.y / m_CellHeight) * m_CellHeight;
                        m_ScrollType	= ScrollType.SCROLL_UP;
                        int _TargetIndex = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                        m_SlotMachine.OnSymbolFinished(m_ReelIndex, _TargetIndex, this);
                    }
                }
                break;
            case ScrollType.SCROLL_UP:
                if(this.transform.position.y < m_TargetCellPosY)
                {
                    this.transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                }
                else
                {
                    // Clamps any overshoot from the last upward step to the exact boundary.
                    this.transform.position = new Vector3(this.transform.position.x, m_TargetCellPosY, this.transform.position.z);
                    m_IsScrollingActive	= false;
                    int _TargetIndex = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                    m_SlotMachine.OnSymbolStopped(m_ReelIndex, _TargetIndex, this);
                }
                break;
            }

            CheckVisibleState();
        }
    }

    void CheckVisibleState()
    {
        // The visible band is ±(SymbolsCount+1)·cell/2; for example, ±2 for 3 symbols of height 1.
        float max_y = (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2;
        float min_y = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2;
        m_IsVisible = base.transform.position.y <= max_y && base.transform.position.y >= min_y;
        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        // Off-band symbols also stop animating, along with both sprites being hidden.
        GetComponent<Animator>().enabled = m_IsVisible;
    }

    override public bool IsWild()
    {
        return Type == ESymbolTypeBookOfRa.ST_WILD;
    }
    override public bool IsScatter()
    {
        return Type == ESymbolTypeBookOfRa.ST_WILD;
    }

}
