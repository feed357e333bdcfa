/*
 * A reel symbol that animates its own spin. Update scrolls it down on a sine speed curve, wraps it
 * from the finish position back to the start and applies one random jump through MoveOn. It then
 * eases back up onto a cell boundary and reports to the slot machine. Animator states switch
 * between "Base", "Bonus" and "BaseWon", and symbols outside the visible band stop rendering and
 * animating.
 */
using UnityEngine;

public class CSymbolPharaohsGold2 : CSymbolBase
{
	public string Prefix;
	public ESymbolTypePharaohsGold2 Type;
	public CPayData[] PayData;
	public Sprite BonusIconOnReeel;
	public Sprite BonusIconOnHUD;
    public Material DefaultMaterial;
    public Material GrayScaleMaterial;
    public GameObject LastCadr;

    private enum ScrollType { SCROLL_DOWN, SCROLL_UP };

    /// <summary>
    /// Used as the z coordinate in SetPosition.
    /// </summary>
    private float BaseOrder = 1000;
    /// <summary>
    /// Upward settling speed, in world units per second.
    /// </summary>
    private float m_ReversScrollSpeed = 2.5f;
    /// <summary>
    /// After this many cells of downward travel, the random jump is applied.
    /// </summary>
    private int m_ShiftedCellsToRamdomized = 20;
    /// <summary>
    /// State that HideWonEffect returns to; SetBonusAnimatorController switches it to "Bonus" and
    /// MoveOn switches it back to "Base".
    /// </summary>
    private string m_StateName = "Base";

    private float m_ScrollSpeed;
	private float m_MaxScrollTime;
	private float m_ScrollTime;
	private float m_ScrollDelay;
	private bool m_IsScrollingActive;
	private ScrollType m_ScrollType;
	private float m_CellHeight;
	private float m_TargetCellPosY;
	private CSlotMachinePharaohsGold2 m_SlotMachine;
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

	public void Init(CSlotMachinePharaohsGold2 _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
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
	/// Scrolling starts once _ScrollDelay has run out in Update, and the random jump is armed.
	/// </summary>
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
    /// Works only in the downward phase. Raising the maximum stretches the sine curve: at 1 s of 2
    /// s, the peak, adding 2 s moves the symbol back to a quarter of the curve.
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

	public void StopSpin()
	{
		if (m_ScrollType == ScrollType.SCROLL_DOWN)
		{
			// Jumps to 90% of the curve, where the sine is about 0.31, so the symbol slows and
			// finishes soon.
			m_ScrollTime = m_MaxScrollTime * 0.9f;
		}
	}

	public void MoveOn(int _Index)
	{
		// Shifts down by _Index cells modulo the wrap span, then wraps into range. With h 1, start
		// 4 and finish -4 (span 8), y -3 and index 3 give -6, which wraps to 4 + (-6) + 4 = 2.
		// Index 10 gives -10 % 8 = -2, because the C# remainder keeps the sign.
		float _ShiftedPosition = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);
		float _Position = transform.position.y + _ShiftedPosition;
		if (_Position <= m_FinishPositionY)
		{
			_Position = m_StartPositionY + _Position - m_FinishPositionY;
		}
		else if (_Position >= m_StartPositionY)
		{
			_Position = m_FinishPositionY + _Position - m_StartPositionY;
		}
		transform.position = new Vector3(transform.position.x, _Position, transform.position.z);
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

	public void SetBaseAnimatorController()
	{
		m_Animator.runtimeAnimatorController = m_BaseAnimatorController;
        HideWonEffect();
    }

    public void ShowWonEffect(EWonType _WonType)
    {
        SetDefaultMode();
        string _State = "BaseWon";
        m_Animator.PlayInFixedTime(_State);
    }

    public void HideWonEffect()
    {
          m_Animator.PlayInFixedTime(m_StateName);
    }

    public ESymbolTypePharaohsGold2 GetSymbolType()
	{
		return Type;
	}

	/// <summary>
	/// Cell index is ceil(y/h)+1: y 0 gives 1, y -1 gives 0 and y 1 gives 2.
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
	/// Returns -1 when PayData has no entry for this count.
	/// </summary>
	public int GetCost(int _Count)
	{
		int _Cost = -1;
		foreach (CPayData _PayData in PayData)
		{
			if (_PayData.Count == _Count)
			{
				return _PayData.Cost;
			}
		}
		return _Cost;
	}

	/// <summary>
	/// Smallest pay count, capped at the reel count; an empty PayData returns the reel count.
	/// </summary>
	public int GetMinSize()
	{
		int _MinSize = m_SlotMachine.GetReelsCount();
		foreach (CPayData _PayData in PayData)
		{
			if (_PayData.Count < _MinSize)
			{
				_MinSize = _PayData.Count;
			}
		}
		return _MinSize;
	}

    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    public void SetDarkColor()
    {
        Color _BaseColor = m_BaseColor;
        // RGB is halved and alpha is kept.
        _BaseColor.r /= 2;
        _BaseColor.g /= 2;
        _BaseColor.b /= 2;
        GetComponent<SpriteRenderer>().color = _BaseColor;
        m_LastCadrSpriteRenderer.color = _BaseColor;
    }

    public void SetGrayScaleMode()
    {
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

		switch (m_ScrollType)
		{
			case ScrollType.SCROLL_DOWN:
			{
				m_ScrollDelay -= Time.deltaTime;
				if (m_ScrollDelay > 0.0f)
				{
					break;
				}

				m_ScrollTime += Time.deltaTime;
				if (m_ScrollTime < m_MaxScrollTime)
				{
					// The speed is per frame at the target rate, so deltaTime times
					// targetFrameRate keeps it frame-independent. The sine starts at 0, peaks
					// halfway and falls to 0 at the end. Speed 0.5 at the midpoint moves 0.5 units
					// per target frame.
					float _Step = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
					transform.position += Vector3.down * _Step;
					float _Position = transform.position.y - m_FinishPositionY;
					// Below the finish, the symbol reappears at the start minus the overshoot.
					if (_Position < 0.0f)
					{
						transform.position = new Vector3(transform.position.x, m_StartPositionY + _Position, transform.position.z);
					}

					m_ShiftedDistance += _Step;
					// The test is equality, so a single step longer than a cell could pass 20
					// cells. In that case the else branch applies the jump at the end, and
					// m_CanRandomize keeps it to once per spin.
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
					// The target is the next multiple of cell height at or above y.
					// OnSymbolFinished fires now, and OnSymbolStopped fires once the symbol
					// settles there.
					m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
					m_ScrollType = ScrollType.SCROLL_UP;
					int _Index = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
					m_SlotMachine.OnSymbolFinished(m_ReelIndex, _Index, this);
				}
			}
			break;

			case ScrollType.SCROLL_UP:
			{
				if (transform.position.y < m_TargetCellPosY)
				{
					transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
				}
                else
                {
                    transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                    m_IsScrollingActive = false;
                    int _Index = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                    m_SlotMachine.OnSymbolStopped(m_ReelIndex, _Index, this);
                }
                
            }
            break;
        }
        CheckVisibleState();
    }

    private void CheckVisibleState()
    {
        // The visible band spans SymbolsCount+1 cells centred on 0: with 3 symbols and h 1 it is y
        // -2 to 2. Outside it both renderers and the animator are off.
        float _MaxPositionY = (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2.0f;
        float _MinPositionY = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2.0f;
        m_IsVisible = transform.position.y <= _MaxPositionY && transform.position.y >= _MinPositionY;

        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }
    
    public override bool IsWild()
    {
        return Type == ESymbolTypePharaohsGold2.ST_WILD;
    }

    public override bool IsScatter()
    {
        return Type == ESymbolTypePharaohsGold2.ST_SCATTER;
    }
}
