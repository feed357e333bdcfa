/*
 * Animates one reel symbol: it scrolls down along a sine speed curve, wraps between two y limits,
 * jumps once to a random offset, and then eases back up onto a cell boundary. Update drives the
 * scroll and calls the slot machine twice, once when the downward run ends and once when the
 * symbol settles. Animator state names ("Base", "Bonus" and the Won variants) and the swapped
 * animator controller select the visuals, and CheckVisibleState hides the symbol outside the
 * visible band.
 */
using UnityEngine;

public class CSymbolScrollOfAdventure : CSymbolBase
{
	public string Prefix;
    public ESymbolTypeScrollOfAdventure Type;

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

    /// <summary>
    /// Fixed z depth applied by SetPosition.
    /// </summary>
    private float BaseOrder = 1000f;
    private float m_ReversScrollSpeed = 2.5f;
    /// <summary>
    /// The random jump happens once the scrolled distance reaches this many cells.
    /// </summary>
    private int m_ShiftedCellsToRamdomized = 20;

    private string m_StateName = "Base";

	private float m_ScrollSpeed;
	private float m_MaxScrollTime;
	private float m_ScrollTime;
	private float m_ScrollDelay;
	private bool m_IsScrollingActive = false;

    private ScrollType m_ScrollType = ScrollType.SCROLL_DOWN;
	private float m_CellHeight = 0f;
	private float m_TargetCellPosY = 0f;

	private CSlotMachineScrollOfAdventure m_SlotMachine;
	private int m_ReelIndex;
	private float m_StartPositionY;
	private float m_FinishPositionY;
	private Animator m_Animator;
    private RuntimeAnimatorController m_BaseAnimatorController;

	private float m_ShiftedDistance;
    private int m_RandomIndex;
    private bool m_CanRandomize;

    private Color m_BaseColor;
    private SpriteRenderer m_LastCadrSpriteRenderer;

    private bool m_IsVisible;

    /// <summary>
    /// _StartPositionY must be above _FinishPositionY, because the wrap and modulo arithmetic rely
    /// on that span being positive.
    /// </summary>
    public void Init(CSlotMachineScrollOfAdventure _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY) {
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
        m_ScrollTime = 0f;
        m_ScrollType = ScrollType.SCROLL_DOWN;
        m_RandomIndex = _RandomIndex;
        m_ShiftedDistance = 0f;
        m_CanRandomize = true;
    }

    /// <summary>
    /// Adds time to the current run and changes its speed. Once the symbol is settling upward, the
    /// call is ignored.
    /// </summary>
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        if(m_ScrollType == ScrollType.SCROLL_UP)
        {
            return;
        }
        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }

    /// <summary>
    /// Skips ahead to 90% of the run, where the sine curve is near zero, so the symbol finishes
    /// within a few frames. Scrolling itself is not stopped here, and Update still completes the
    /// settle.
    /// </summary>
    public void StopSpin()
    {
		if (m_ScrollType == ScrollType.SCROLL_DOWN)
        {
            m_ScrollTime = m_MaxScrollTime * 0.9f;
        }
        SetDefaultMode();

        SetBaseAnimatorController();
		m_StateName = "Base";

        HideWonEffect();
    }

    /// <summary>
    /// Shifts by −_Index cells, wrapped into the reel span. C# % keeps the sign, so with a cell of
    /// 1 and limits 5/−5, index 13 gives −3; a symbol at −4 goes to −7 and wraps to 5 + (−2) = 3.
    /// It also disables any further random jump this spin.
    /// </summary>
    public void MoveOn(int _Index)
    {
        m_CanRandomize = false;

		float PositionOffsetToMove = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);
		float SymbolPositionY = transform.position.y + PositionOffsetToMove;

        if(SymbolPositionY <= m_FinishPositionY)
        {
            SymbolPositionY = m_StartPositionY + (SymbolPositionY - m_FinishPositionY);
        }
        else if(SymbolPositionY >= m_StartPositionY)
        {
            SymbolPositionY = m_FinishPositionY + (SymbolPositionY - m_StartPositionY);
        }
        transform.position = new Vector3(transform.position.x, SymbolPositionY, transform.position.z);
        CheckVisibleState();
        SetDefaultMode();

        SetBaseAnimatorController();
		m_StateName = "Base";
		// && binds tighter than ||, so the Bonus state applies either to the bonus icon type
		// during the bonus game or whenever a non-base controller is installed.
		if (m_SlotMachine.IsBonusGameActive() && m_SlotMachine.GetBonusIconType() == Type || m_Animator.runtimeAnimatorController != m_BaseAnimatorController) 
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
    /// Checks run in order and the first match wins: a bonus controller, then the bonus icon in a
    /// bonus win, then an extra win, then a wild in a scatter win. Anything else plays BaseWon.
    /// </summary>
    public void ShowWonEffect(EWonType _WonType)
    {
        SetDefaultMode();

		string stateName = "BaseWon";
		if (m_Animator.runtimeAnimatorController != m_BaseAnimatorController) 
		{
			stateName = "BonusWon";
		}
		else if (m_SlotMachine.IsBonusGameActive() && m_SlotMachine.GetBonusIconType() == Type && _WonType == EWonType.WT_BONUS) 
		{
			stateName = "BonusWon";
		}
		else if (_WonType == EWonType.WT_EXTRA) 
		{
			stateName = "ExtraWon";
		}
        else if (_WonType == EWonType.WT_SCATTER && Type == ESymbolTypeScrollOfAdventure.ST_WILD)
        {
            stateName = "BonusWon";
        }

		m_Animator.PlayInFixedTime(stateName);
    }

	public void HideWonEffect()
	{
        m_Animator.PlayInFixedTime(m_StateName);
    }
		
    public ESymbolTypeScrollOfAdventure GetSymbolType()
	{
		return Type;
	}

	/// <summary>
	/// Converts height to a row number using the same formula as the stop callbacks, e.g. y = −1.3
	/// with a cell of 1 gives ceil(−1.3) + 1 = 0.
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
    /// Returns the payout for an exact symbol count, or −1 when PayData has no entry for it.
    /// </summary>
    public int GetCost(int _Count)
    {
        int Cost = -1;
        foreach (CPayData Pair in PayData)
        {
            if(Pair.Count == _Count)
            {
                return Pair.Cost;
            }
        }
        return Cost;
    }    

    /// <summary>
    /// Starts from the reel count, so a symbol with no pay entries reports the full reel count.
    /// </summary>
    public int GetMinSize()
    {
        int MinSize = m_SlotMachine.GetReelsCount();
        foreach (CPayData Pair in PayData)
        {
            if (Pair.Count < MinSize)
            {
                MinSize = Pair.Count;
            }
                
        }
        return MinSize;
    }

    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    /// <summary>
    /// Halves RGB but keeps alpha, so the symbol dims without becoming transparent.
    /// </summary>
    public void SetDarkColor()
    {
        Color DarkColor = m_BaseColor;

        DarkColor.r /= 2f;
        DarkColor.g /= 2f;
        DarkColor.b /= 2f;

        GetComponent<SpriteRenderer>().color = DarkColor;
        m_LastCadrSpriteRenderer.color = DarkColor;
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
		{
			return;
		}

		switch(m_ScrollType)
		{
		    case ScrollType.SCROLL_DOWN:
			    m_ScrollDelay -= Time.deltaTime;
			    if (m_ScrollDelay > 0f)
			    {
				    break;
			    }

			    m_ScrollTime += Time.deltaTime;
			    if (m_ScrollTime < m_MaxScrollTime)
			    {
				    // Speed follows a sine over the run, starting and ending near zero and peaking
				    // halfway. Multiplying by targetFrameRate makes m_ScrollSpeed a per-frame
				    // distance at the target rate, scaled by the actual frame time.
				    float Distance = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
				    transform.position += Vector3.down * Distance;

                    float DifPosY = transform.position.y - m_FinishPositionY;

				    // Wrapping carries the overshoot over, so spacing between symbols is kept.
				    if (DifPosY < 0f)
				    {
					    transform.position = new Vector3(transform.position.x , m_StartPositionY + DifPosY, transform.position.z);
				    }

                    m_ShiftedDistance += Distance;
                    // The check is for equality, so if one frame jumps past the 20th cell, the
                    // jump happens at the end of the run instead (next branch).
                    if (m_CanRandomize && Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight) == m_ShiftedCellsToRamdomized)
				    {
					    MoveOn(m_RandomIndex);
				    }
			    }
			    else
			    {
				    if (m_CanRandomize)
				    {
					    MoveOn(m_RandomIndex);
				    }
				    // Snaps to the cell boundary at or above the current height, so the settle
				    // always moves upward.
				    m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;

				    m_ScrollType = ScrollType.SCROLL_UP;

                    int CurrentIndex = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                    // The row is reported as soon as the downward run ends, before the settle
                    // animation.
                    m_SlotMachine.OnSymbolFinished(m_ReelIndex, CurrentIndex, this);
			    }
			    break;

		    case ScrollType.SCROLL_UP:
			    if (transform.position.y < m_TargetCellPosY)
			    {
				    transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
			    }
			    else
			    {
                    transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);

				    m_IsScrollingActive = false;

                    int CurrentIndex = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
				    m_SlotMachine.OnSymbolStopped(m_ReelIndex, CurrentIndex, this);
                }
			    break;
		}
        CheckVisibleState();
    }

    private void CheckVisibleState()
    {
        // Visible band is ±(SymbolsCount+1)/2 cells around 0, e.g. ±2 cells for 3 rows. Outside it
        // the renderers and animator are disabled.
        float YMax = (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2f;
        float YMin = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2f;
        m_IsVisible = transform.position.y <= YMax && transform.position.y >= YMin;

        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }

    public override bool IsWild() 
	{
		return Type == ESymbolTypeScrollOfAdventure.ST_WILD;
	}

	public override bool IsScatter()
	{
		return Type == ESymbolTypeScrollOfAdventure.ST_WILD;
	}
}
