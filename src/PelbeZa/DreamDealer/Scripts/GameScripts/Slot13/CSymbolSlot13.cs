/*
 * Drives one reel symbol through a spin. StartSpin arms the state. Update then moves the symbol
 * down along a sine-shaped speed curve, wrapping from the bottom bound back to the top, and
 * afterwards eases it upward onto the nearest cell boundary. Once during the downward phase,
 * MoveOn jumps the symbol by a random number of cells, so the final layout comes from the random
 * index rather than from the distance scrolled. The slot machine hears OnSymbolFinished when the
 * downward phase ends and OnSymbolStopped when the symbol rests. Init must run first, because it
 * caches the animator, the cell height and the wrap bounds.
 */
using UnityEngine;
using UnityEngine.UI;

public class CSymbolSlot13 : CSymbolBase
{
	public string				Prefix;
	public ESymbolTypeSlot13	Type;
	/// <summary>
	/// Holds the type to return to after SetTypeWild. Init copies Type here, so RestoreFromTypeWild
	/// is harmless even if SetTypeWild was never called.
	/// </summary>
	private ESymbolTypeSlot13	StoreType;
	public CPayData[]			PayData;
	public Sprite				BonusIconOnReeel;
	public Sprite				BonusIconOnHUD;

	public Material				DefaultMaterial;
	public Material				GrayScaleMaterial;
	public GameObject			LastCadr;
	public GameObject			PlusOneObject;

	#region Private variables
	private float					m_ScrollSpeed;
	private float 					m_MaxScrollTime;
	private float 					m_ScrollTime;
	private float 					m_ScrollDelay;
	private bool 					m_IsScrollingActive		= false;
	private ScrollType				m_ScrollType;
	private float					m_CellHeight;
	private float					m_TargetCellPosY;

	private CSlotMachineSlot13		m_SlotMachine;
	private int						m_ReelIndex;
	private float					m_StartPositionY;
	private float					m_FinishPositionY;
	private Animator				m_Animator;
	private Animator				m_AnimatorPlusOne;
	private RuntimeAnimatorController  m_BaseAnimatorController;

	/// <summary>
	/// Fixed upward speed in units per second for the settle phase. Unlike the downward speed, it
	/// is not scaled by the target frame rate.
	/// </summary>
	private float					m_ReversScrollSpeed		= 2.5f;

	private float					m_ShiftedDistance;
	/// <summary>
	/// When the accumulated scrolled distance, rounded up to whole cells, equals this count,
	/// MoveOn(m_RandomIndex) is applied mid-spin.
	/// </summary>
	private int						m_ShiftedCellsToRamdomized = 20;
	private int						m_RandomIndex;
	private bool					m_CanRandomize			= false;
	
	/// <summary>
	/// The animator state HideWonEffect returns to: "Bonus" after SetBonusAnimatorController, and
	/// "Base" after MoveOn.
	/// </summary>
	private	string					m_StateName				= "Base";
	private Color					m_BaseColor;
	private SpriteRenderer			m_LastCadrSpriteRenderer;
	
	private bool					m_IsVisible				= false;
	private float					BaseOrder				= 1000.0f;
	#endregion
	
	private enum ScrollType
	{
		SCROLL_DOWN,
		SCROLL_UP
	};

	/// <summary>
	/// _StartPositionY is the top wrap bound and _FinishPositionY the bottom one. The cell height
	/// comes from the slot machine, so all symbols share one grid.
	/// </summary>
	public void Init(CSlotMachineSlot13 _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
	{
		StoreType = Type;
		m_SlotMachine = _SlotMachine;
		m_ReelIndex	= _ReelIndex;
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
		
		m_IsScrollingActive		= true;
		m_MaxScrollTime 		= _MaxScrollTime;
		m_ScrollDelay 			= _ScrollDelay;
		m_ScrollSpeed			= _ScrollSpeed;
		m_ScrollTime			= 0.0f;
		m_ScrollType			= ScrollType.SCROLL_DOWN;
		m_RandomIndex			= _RandomIndex;
		m_ShiftedDistance		= 0.0f;
		m_CanRandomize			= true;
	}

	/// <summary>
	/// Has an effect only while scrolling down. Raising the maximum time stretches the sine curve,
	/// so the current speed drops back toward the middle of the profile.
	/// </summary>
	public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
	{
		if (m_ScrollType != ScrollType.SCROLL_DOWN)
			return;
		
		m_MaxScrollTime		+= _ScrollTime;
		m_ScrollSpeed		=  _ScrollSpeed;
	}

	/// <summary>
	/// Moving the scroll time to 90% of the maximum lands on the tail of the sine curve, so the
	/// downward phase ends soon. With a maximum of 3 s the time becomes 2.7 s, and the speed is
	/// sin(0.9π), about 0.31 of the peak.
	/// </summary>
	public void StopSpin()
	{
		if (m_ScrollType == ScrollType.SCROLL_DOWN)
			m_ScrollTime = m_MaxScrollTime * 0.90f;
	}

	public void MoveOn(int _Index)
	{
		// The shift is the index in cells, reduced by the reel span. C# % keeps the dividend's
		// sign, so the shift is never upward. With cell 1, span 10 and index 13, the shift is -13
		// % 10 = -3.
		float shift = -_Index * m_CellHeight %(m_StartPositionY - m_FinishPositionY);
		float moveTo = transform.position.y + shift;
		
		// Wraps any overshoot past a bound to the opposite bound. With finish -5, start 5 and
		// moveTo -6, the result is 5 + (-1) = 4.
		if(moveTo <= m_FinishPositionY)
			moveTo = m_StartPositionY + (moveTo - m_FinishPositionY);
		else if (moveTo >= m_StartPositionY)
			moveTo = m_FinishPositionY + (moveTo - m_StartPositionY);

		transform.position = new Vector3(transform.position.x,	moveTo,	transform.position.z);
		
		// After the jump, the visibility, material, animator controller and idle state are all
		// reset to base.
		CheckVisibleState();
		SetDefaultMode();
		SetBaseAnimatorController();
		m_StateName = "Base";
		HideWonEffect();
	}
	
	public void SetPosition(Vector2 _Position)
	{
		// The z coordinate is always replaced by BaseOrder rather than kept.
		transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);
		CheckVisibleState();
	}

	public void ShowWonEffect(EWonType _WonType)
	{
		SetDefaultMode();
		
		string animState = "BaseWon";
		
		if (m_Animator == null)
			m_Animator = GetComponent<Animator>();

		m_Animator.PlayInFixedTime(animState);
	}
	
	public void HideWonEffect()
	{
		if (m_Animator == null)
			m_Animator = GetComponent<Animator>();

		m_Animator.PlayInFixedTime(m_StateName);
	}
	
	public ESymbolTypeSlot13 GetSymbolType()
	{
		return Type;
	}
	
	public int GetIndexOnReel()
	{
		// Turns the height into an index as ceil(y / cell) + 1. With cell 1.5, y = 0 gives 1 and y
		// = -3 gives -1. Update reports the index with the same formula.
		return Mathf.CeilToInt(transform.position.y/m_CellHeight) + 1;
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
	/// Returns the cost of the entry whose count matches exactly, or -1 when no entry matches.
	/// </summary>
	public int GetCost(int _Count)
	{
		int cost = -1;
		
		foreach (CPayData data in PayData)
		{
			if (data.Count == _Count)
				return data.Cost;
		}
		
		return cost;
	}

	/// <summary>
	/// Returns the smallest count in PayData, capped at the reel count. With an empty PayData it
	/// returns the reel count.
	/// </summary>
	public int GetMinSize()
	{
		int minSize = m_SlotMachine.GetReelsCount();
		
		foreach (CPayData data in PayData)
		{
			if (data.Count < minSize)
				minSize = data.Count;
		}
		
		return minSize;
	}

	public void SetBaseColor()
	{
		GetComponent<SpriteRenderer>().color = m_BaseColor;
		m_LastCadrSpriteRenderer.color = m_BaseColor;
	}
	
	/// <summary>
	/// Halves red, green and blue but leaves alpha unchanged, and applies the result to both
	/// renderers.
	/// </summary>
	public void SetDarkColor()
	{
		Color color = m_BaseColor;
		color.r /= 2.0f;
		color.g /= 2.0f;
		color.b /= 2.0f;
		GetComponent<SpriteRenderer>().color = color;
		m_LastCadrSpriteRenderer.color = color;
	}

	public void SetGrayScaleMode()
	{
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
				// The delay counts down before the scroll time advances, so each symbol can start
				// later than the others.
				m_ScrollDelay -= Time.deltaTime;

				if (m_ScrollDelay > 0.0f)
					break;
				
				m_ScrollTime += Time.deltaTime;

				if (m_ScrollTime < m_MaxScrollTime)
				{
					// The speed rises from 0 to its peak at half the maximum time and falls back.
					// Multiplying deltaTime by targetFrameRate makes one frame at the target rate
					// move exactly m_ScrollSpeed: at 60 fps, (1/60) × 60 = 1.
					float realScrollSpeed = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
					transform.position += Vector3.down * realScrollSpeed;

					float distanceToFinish = transform.position.y - m_FinishPositionY;

					// When the symbol drops below the bottom bound, it re-enters from the top with
					// the same overshoot.
					if (distanceToFinish < 0.0f)
						transform.position = new Vector3(transform.position.x, m_StartPositionY + distanceToFinish, transform.position.z);
					
					m_ShiftedDistance += realScrollSpeed;
					int shiftedCells = Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight);

					// m_CanRandomize limits MoveOn to once per spin.
					if (m_CanRandomize && shiftedCells == m_ShiftedCellsToRamdomized)
					{
						MoveOn(m_RandomIndex);
						m_CanRandomize = false;
					}
				}
				else
				{
					// If the spin ended before the cell threshold was met, the random jump is
					// applied here instead, so every spin applies it.
					if (m_CanRandomize)
					{
						MoveOn(m_RandomIndex);
						m_CanRandomize = false;
					}
					// Rounds up to the cell boundary at or above the symbol, so the settle phase
					// only moves upward. With cell 1.5 and y = -2.0, ceil(-1.33) = -1, so the
					// target is -1.5.
					m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
					m_ScrollType = ScrollType.SCROLL_UP;
					
					int index = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
					m_SlotMachine.OnSymbolFinished(m_ReelIndex, index, this);
				}

				break;

			case ScrollType.SCROLL_UP:
				// Climbs at the fixed speed until the target is reached, then snaps exactly onto
				// it and stops scrolling.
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

	private void CheckVisibleState()
	{
		// Visible means within ±(SymbolsCount + 1) / 2 cells of y = 0. For example, SymbolsCount 3
		// and cell 1.5 give ±3.0.
		float topMax = (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2.0f;
		float bottomMax = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2.0f;
		
		m_IsVisible = transform.position.y <= topMax && transform.position.y >= bottomMax;
		
		GetComponent<SpriteRenderer>().enabled 	= m_IsVisible;
		m_LastCadrSpriteRenderer.enabled		= m_IsVisible;
		GetComponent<Animator>().enabled 		= m_IsVisible;
	}
	
	public override bool IsWild()
	{
		return Type == ESymbolTypeSlot13.ST_WILD;
	}
	
	public override bool IsScatter()
	{
		return Type == ESymbolTypeSlot13.ST_SCATTER;
	}
	
	/// <summary>
	/// Saves the current type so that RestoreFromTypeWild can put it back. Meanwhile IsWild reports
	/// true.
	/// </summary>
	public void SetTypeWild()
	{
		StoreType = Type;
		Type = ESymbolTypeSlot13.ST_WILD;
	}
	public void RestoreFromTypeWild()
	{
		Type = StoreType;
	}
	
	/// <summary>
	/// Does nothing when PlusOneObject is not set. Its animator is fetched on first use.
	/// </summary>
	public void RunAnimScatterPlusOne() {
		if (PlusOneObject == null)
			return;

		if (m_AnimatorPlusOne == null)
			m_AnimatorPlusOne = PlusOneObject.GetComponent<Animator>();
		
		m_AnimatorPlusOne.PlayInFixedTime("ScatterPlusOne");
	}
}
