/*
 * Drives one reel symbol: it scrolls down with a sine speed curve, wraps from the bottom edge to
 * the top, jumps to a random offset once during the spin, and then eases up onto a cell boundary.
 * Update runs this two-phase motion and reports to the slot machine when the downward phase ends
 * and when the symbol settles. The other methods handle look and pay data: animator controller and
 * state, material, tint, visibility outside the window, and cost lookups. Init must run first,
 * because it caches the animator, cell height, wrap bounds and renderers that everything else
 * uses.
 */
using UnityEngine;

public class CSymbolHeraldsOfLuck : CSymbolBase
{
	public string Prefix;
	public ESymbolTypeHeraldsOfLuck Type;
	public CPayData[] PayData;
	public Sprite BonusIconOnReeel;
	public Sprite BonusIconOnHUD;

	public Material DefaultMaterial;
	public Material GrayScaleMaterial;

	public GameObject LastCadr;

	private float BaseOrder = 1000.0f;

	private float m_ReversScrollSpeed = 2.5f;
	private float m_ScrollSpeed = 0.0f;
	private float m_MaxScrollTime = 0.0f;
	private float m_ScrollTime = 0.0f;
	private float m_ScrollDelay = 0.0f;
	private bool m_IsScrollingActive = false;

	/// <summary>
	/// After the scroll has moved this many cells, MoveOn applies the random offset.
	/// </summary>
	private int m_ShiftedCellsToRamdomized = 20;

	enum ScrollType
	{
		SCROLL_DOWN,
		SCROLL_UP
	}
	/// <summary>
	/// SCROLL_DOWN is the timed spin, and SCROLL_UP is the short settle onto a cell.
	/// </summary>
	private ScrollType m_ScrollType = ScrollType.SCROLL_DOWN;

	private float m_CellHeight = 0.0f;
	private float m_TargetCellPosY = 0.0f;

	private CSlotMachineHeraldsOfLuck m_SlotMachine = null;
	private int m_ReelIndex = 0;
	private float m_StartPositionY = 0.0f;
	private float m_FinishPositionY = 0.0f;
	private Animator m_Animator = null;
	private RuntimeAnimatorController m_BaseAnimatorController = null;
	private string m_StateName = "Base";

	private float m_ShiftedDistance = 0.0f;
	private int m_RandomIndex = 0;
	private bool m_CanRandomize = false;

	private Color m_BaseColor;

	SpriteRenderer m_LastCadrSpriteRenderer;

	public void Init(CSlotMachineHeraldsOfLuck _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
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
	/// The spin can only be extended while it is still scrolling down; the new speed replaces the
	/// old one.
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
			// Skips to 90% of the spin time, where the sine curve is near zero, so the symbol
			// slows into its final stretch.
			m_ScrollTime = m_MaxScrollTime * 0.9f;
		}
	}
	
	public void MoveOn(int _Index)
	{
		// C# % keeps the dividend's sign, so the shift is taken modulo the wrap span and then
		// folded back into range. With cell 1, start 4 and finish -4, index 3 at y -2 gives -5,
		// which wraps to 3.
		float _MoveDeltaY = (-_Index * m_CellHeight) % ((m_StartPositionY) - (m_FinishPositionY));
		float PosY = transform.position.y + _MoveDeltaY;
		if (PosY <= m_FinishPositionY)
		{
			PosY = m_StartPositionY + PosY - m_FinishPositionY;
		}
		else if (PosY >= m_StartPositionY)
		{
			PosY = m_FinishPositionY + PosY - m_StartPositionY;
		}
		transform.position = new Vector3(transform.position.x, PosY, transform.position.z);
		CheckVisibleState();
		// A moved symbol is reset to its base material, controller and idle state, so effects from
		// the last spin do not carry over.
		SetDefaultMode();
		SetBaseAnimatorController();
		m_StateName = "Base";
		HideWonEffect();
	}

	public void SetPosition(Vector2 _Position)
	{
		// BaseOrder is used as z for every symbol.
		transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);
		CheckVisibleState();
	}

	public void ShowWonEffect(EWonType _WonType)
	{
		SetDefaultMode();
		string StateName = "BaseWon";
		m_Animator.PlayInFixedTime(StateName);
	}

	public void HideWonEffect()
	{
		// Replays the current idle state, Base or Bonus, which also ends any win animation.
		m_Animator.PlayInFixedTime(m_StateName);
	}

	public ESymbolTypeHeraldsOfLuck GetSymbolType()
	{
		return Type;
	}

	void Update()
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
						// The sine factor is 0 at the start and end of the spin and peaks halfway
						// through. Multiplying by targetFrameRate makes _ScrollSpeed a distance
						// per frame at the target rate.
						float temp = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
						transform.position += Vector3.down * temp;
						float LoopedPosY = transform.position.y - m_FinishPositionY;
						if (LoopedPosY < 0)
						{
							// The overshoot below the finish edge is carried to the top, so the
							// spacing between symbols stays the same.
							transform.position = new Vector3(transform.position.x, m_StartPositionY + LoopedPosY, transform.position.z);
						}
						m_ShiftedDistance += temp;
						// The jump happens once, when the rounded-up number of cells moved equals
						// the threshold. If the spin ends first, the else branch applies it.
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
						// Rounds up to the next cell boundary at or above the symbol: with cell
						// 1.5 and y -2.0 the target is -1.5, and the reported index is ceil(-1)+1
						// = 0.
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
						// Moves up at a fixed 2.5 units per second until it reaches or passes the
						// target, then snaps to it.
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

	private bool m_IsVisible = false;
	private void CheckVisibleState()
	{
		// A symbol counts as visible within ±(SymbolsCount+1)/2 cells of y = 0. With SymbolsCount
		// 3 and cell 1 that is ±2; outside this range the renderers and animator are turned off.
		float EdgeY = ((CSlotMachineHeraldsOfLuck.SymbolsCount + 1) * m_CellHeight) / 2.0f;
		float DeEdgeY = -((CSlotMachineHeraldsOfLuck.SymbolsCount + 1) * m_CellHeight) / 2.0f;
		m_IsVisible = (transform.position.y <= EdgeY) && (transform.position.y >= DeEdgeY);
		GetComponent<SpriteRenderer>().enabled = m_IsVisible;
		m_LastCadrSpriteRenderer.enabled = m_IsVisible;
		GetComponent<Animator>().enabled = m_IsVisible;
	}

	public override bool IsWild()
	{
		return Type == ESymbolTypeHeraldsOfLuck.ST_WILD;
	}

	public override bool IsScatter()
	{
		return Type == ESymbolTypeHeraldsOfLuck.ST_SCATTER;
	}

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
		// The state name is set before replaying, so the idle animation comes from the bonus
		// controller.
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
		// Returns -1 when no pay entry has exactly this count.
		int Cost = -1;
		foreach (CPayData _Data in PayData)
		{
			if (_Data.Count == _Count)
			{
				return _Data.Cost;
			}
		}
		return Cost;
	}

	public int GetMinSize()
	{
		// Starts from the reel count, so the result is never larger than the number of reels.
		int MinSize = m_SlotMachine.GetReelsCount();
		foreach (CPayData _Data in PayData)
		{
			if (_Data.Count < MinSize)
			{
				MinSize = _Data.Count;
			}
		}
		return MinSize;
	}

	public void SetBaseColor()
	{
		GetComponent<SpriteRenderer>().color = m_BaseColor;
		m_LastCadrSpriteRenderer.color = m_BaseColor;
	}

	public void SetDarkColor()
	{
		// Halves the RGB of the stored base colour and keeps alpha, so calling it twice does not
		// darken further.
		Color _Color = m_BaseColor;
		_Color.r = _Color.r / 2.0f;
		_Color.g = _Color.g / 2.0f;
		_Color.b = _Color.b / 2.0f;
		GetComponent<SpriteRenderer>().color = _Color;
		m_LastCadrSpriteRenderer.color = _Color;
	}

	public void SetGrayScaleMode()
	{
	}

	public void SetDefaultMode()
	{
		GetComponent<SpriteRenderer>().material = DefaultMaterial;
	}
}
