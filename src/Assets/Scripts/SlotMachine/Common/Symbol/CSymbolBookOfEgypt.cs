/*
 * A reel symbol that animates its own spin. It scrolls down at a sine-shaped speed, wraps from the
 * bottom bound back to the top, jumps once by a random number of cells, then eases back up onto
 * the nearest cell line and reports to the slot machine. The owning reel calls Init once, then
 * StartSpin and later StopSpin, while Update does the motion. Animator states select idle, bonus
 * and win looks, and the material and colour methods switch between grayscale and dimmed display.
 * CheckVisibleState turns rendering off outside the visible window.
 */
using UnityEngine;

public class CSymbolBookOfEgypt : CSymbolBase 
{
	public string Prefix;
	public ESymbolTypeBookOfEgypt Type;
	public CPayData[] PayData;

	public Sprite BonusIconOnReeel;
	public Sprite BonusIconOnHUD;
	public Material DefaultMaterial;
	public Material GrayScaleMaterial;
	public GameObject LastCadr;

	private float m_ScrollSpeed;
	private float m_MaxScrollTime;
	private float m_ScrollTime;
	private float m_ScrollDelay;
	
	private bool m_IsScrollingActive;

	/// <summary>
	/// Upward speed in world units per second during the final snap.
	/// </summary>
	private float m_ReversScrollSpeed = 2.5f;
	private enum ScrollType
	{
		SCROLL_DOWN,
		SCROLL_UP
	};
	private ScrollType m_ScrollType;

	private float m_CellHeight;
	private float m_TargetCellPosY;

	private CSlotMachineBookOfEgypt m_SlotMachine;
	private int m_ReelIndex;
	private float m_StartPositionY;
	private float m_FinishPositionY;

	private Animator m_Animator;
	RuntimeAnimatorController m_BaseAnimatorController;

	/// <summary>
	/// Number of whole cells scrolled after which the random jump is applied mid-spin.
	/// </summary>
	int m_ShiftedCellsToRamdomized = 20;
	float m_ShiftedDistance;

	private int m_RandomIndex;
	private bool m_CanRandomize;

	private float BaseOrder = 1000.0f;

	private string m_StateName = "Base";


	private Color m_BaseColor = new Color();
	private SpriteRenderer m_LastCadrSpriteRenderer;

	public void Init( CSlotMachineBookOfEgypt _SlotMachine,
	                  int _ReelIndex,
	                  float _StartPositionY,
	                  float _FinishPositionY)
	{
		m_SlotMachine = _SlotMachine;
		m_ReelIndex = _ReelIndex;
		m_Animator = GetComponent<Animator>();

		// Kept so SetBaseAnimatorController can undo SetBonusAnimatorController, and so a swapped
		// controller can be detected by comparison.
		m_BaseAnimatorController = m_Animator.runtimeAnimatorController;

		m_CellHeight = m_SlotMachine.GetCellSize().y;

		m_StartPositionY    = _StartPositionY;
		m_FinishPositionY   = _FinishPositionY;

		m_BaseColor = GetComponent<SpriteRenderer>().color;
		m_LastCadrSpriteRenderer = LastCadr.GetComponent <SpriteRenderer>();

		gameObject.SetActive(true);
	}   

	/// <summary>
	/// Resets the scroll state for a new spin. The random jump is armed and happens at most once,
	/// either after 20 cells or when the scroll time runs out.
	/// </summary>
	public void StartSpin(float _MaxScrollTime,
	                      float _ScrollSpeed,
	                      float _ScrollDelay,
	                      int _RandomIndex)
	{
		HideWonEffect();

		m_IsScrollingActive	= true;
		
		m_MaxScrollTime 	= _MaxScrollTime;
		m_ScrollDelay 		= _ScrollDelay;
		m_ScrollSpeed		= _ScrollSpeed;
		m_ScrollTime 		= 0.0f;
		m_ScrollType 		= ScrollType.SCROLL_DOWN;

		m_RandomIndex		= _RandomIndex;
		m_ShiftedDistance	= 0.0f;
		m_CanRandomize 		= true;
	}

	public void СontinueSpin(float _ScrollTime,
	                         float _ScrollSpeed)
	{
		// Only extends a spin that is still scrolling down; once the snap has begun the call is
		// ignored.
		if(m_ScrollType != ScrollType.SCROLL_DOWN)
			return;

		m_MaxScrollTime += _ScrollTime;
		m_ScrollSpeed = _ScrollSpeed;
	}

	/// <summary>
	/// Jumping to 90% of the time leaves only the slow tail of the sine curve, where speed is about
	/// 31% of the peak.
	/// </summary>
	public void StopSpin()
	{
		if(m_ScrollType == ScrollType.SCROLL_DOWN)
			m_ScrollTime = m_MaxScrollTime * 0.9f;

		SetDefaultMode();
		SetBaseAnimatorController();

		m_StateName = "Base";
		HideWonEffect();
	}

	/// <summary>
	/// Shifts the symbol down by _Index cells modulo the reel span, wrapping once across the
	/// bounds. Example: cell 2, bounds 10 and -10, y = 4, index 13: -26 % 20 = -6, so y becomes -2;
	/// from y = -8 it would reach -14 and wrap to 6. It also disarms the pending random jump and
	/// resets the idle state to Bonus or Base.
	/// </summary>
	public void MoveOn(int _Index)
	{
		m_CanRandomize = false;

		float offset = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);
		float posY   = transform.position.y + offset;
		
		if(posY <= m_FinishPositionY)
		{
			posY =  m_StartPositionY + posY - m_FinishPositionY;
		}
		else if(posY >= m_StartPositionY)
		{
			posY =  m_FinishPositionY + posY - m_StartPositionY;
		}
		transform.position = new Vector3(transform.position.x, posY, transform.position.z);
		CheckVisibleState();

		SetDefaultMode();
		SetBaseAnimatorController();

		m_StateName = "Base";
		if ((m_SlotMachine.IsBonusGameActive() && m_SlotMachine.GetBonusIconType() == Type)
		    || m_Animator.runtimeAnimatorController != m_BaseAnimatorController)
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
	/// Precedence: a swapped controller always plays BonusWon; then the bonus icon in a bonus win;
	/// then extra wins; then a wild in a scatter win; otherwise BaseWon.
	/// </summary>
	public void ShowWonEffect(EWonType _WonType)
	{
		SetDefaultMode();
        string wonState = "BaseWon";

        if(m_Animator.runtimeAnimatorController != m_BaseAnimatorController) // Если в бонусе
        {
            wonState = "BonusWon";
        }
        else if (m_SlotMachine.IsBonusGameActive() && m_SlotMachine.GetBonusIconType() == Type  && _WonType == EWonType.WT_BONUS)
        {
            wonState = "BonusWon";
        }
        else if (_WonType == EWonType.WT_EXTRA)
        {
            wonState = "ExtraWon";
        }
        else if (_WonType == EWonType.WT_SCATTER && Type == ESymbolTypeBookOfEgypt.ST_WILD)
        {
            wonState = "BonusWon";
        }
        m_Animator.PlayInFixedTime(wonState);
	}
	
	public void HideWonEffect()
	{
		m_Animator.PlayInFixedTime(m_StateName);
	}

	public ESymbolTypeBookOfEgypt GetSymbolType()
	{
		return Type;
	}

	/// <summary>
	/// Cell-line index in the same form as the stop reports: ceil(y / height) + 1, so y = 0 gives 1
	/// and y = -2 with height 2 gives 0.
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
	/// Returns the cost of the first PayData entry for exactly _Count symbols, or -1 when there is
	/// none.
	/// </summary>
	public int GetCost(int _Count)
	{
		int cost = -1;

		foreach(CPayData item in PayData)
		{
			if(item.Count == _Count)
			{
				return item.Cost;
			}
		}
		return cost;
	}

	/// <summary>
	/// Smallest Count in PayData, never above the reel count; an empty PayData yields the reel
	/// count.
	/// </summary>
	public int GetMinSize()
	{
		int minSize = m_SlotMachine.GetReelsCount();

		foreach(CPayData item in PayData)
		{
			if(item.Count < minSize)
			{
				minSize = item.Count;
			}
		}
		return minSize;
	}

	public void SetBaseColor()
	{
		GetComponent<SpriteRenderer>().color = m_BaseColor;
		m_LastCadrSpriteRenderer.color = m_BaseColor;

	}

	/// <summary>
	/// Halves the RGB of the captured base colour and keeps its alpha, on both the symbol and its
	/// LastCadr renderer.
	/// </summary>
	public void SetDarkColor()
	{
		Color darkColor = m_BaseColor;
		darkColor.r /= 2f;
		darkColor.g /= 2f;
		darkColor.b /= 2f;
		GetComponent<SpriteRenderer>().color = darkColor;
		m_LastCadrSpriteRenderer.color = darkColor;
	}


	public void SetGrayScaleMode()
	{
		GetComponent<SpriteRenderer>().material = GrayScaleMaterial;
	}

	public void SetDefaultMode()
	{
		GetComponent<SpriteRenderer>().material = DefaultMaterial;
	}
	/// <summary>
	/// While scrolling down, the symbol first waits out the delay, then moves by sin(t / T * pi) *
	/// speed * targetFrameRate per second, so the speed is zero at the start and end of the spin.
	/// Going below the bottom bound puts it at the top plus the overshoot.
	/// </summary>
	private void Update() 
	{
		if(m_IsScrollingActive == false)
			return;

		switch(m_ScrollType)
		{
		case ScrollType.SCROLL_DOWN:
			m_ScrollDelay -= Time.deltaTime;
			if(m_ScrollDelay > 0.0f)
				break;

			m_ScrollTime += Time.deltaTime;
			if(m_ScrollTime < m_MaxScrollTime)
			{
				float offset = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;

				transform.position += Vector3.down * offset;
				float posY = transform.position.y - m_FinishPositionY;
				if(posY < 0)
				{
					transform.position = new Vector3(transform.position.x, m_StartPositionY + posY, transform.position.z);
				}

				m_ShiftedDistance += offset;
				if(m_CanRandomize && Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight) == m_ShiftedCellsToRamdomized)
					MoveOn(m_RandomIndex);
			}
 			else 
			{
				if(m_CanRandomize)
				{
					MoveOn(m_RandomIndex);
				}
				// Target is the next cell line at or above the current y, e.g. height 2 and y =
				// -3.4 give -2, so the snap always moves up.
				m_TargetCellPosY =  Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
				m_ScrollType = ScrollType.SCROLL_UP;
				int positionY = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
				// Reported as soon as the final cell is known, before the snap; OnSymbolStopped
				// follows once the snap ends and scrolling is switched off.
				m_SlotMachine.OnSymbolFinished(m_ReelIndex, positionY, this);
			}
			break;
			
		case ScrollType.SCROLL_UP:
			if(transform.position.y < m_TargetCellPosY)
			{
				transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
			} 
			else 
			{
				transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);

				m_IsScrollingActive = false;
				int positionY = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
				m_SlotMachine.OnSymbolStopped(m_ReelIndex, positionY, this);
			}
			break;
		}
		CheckVisibleState();
	}

	private void CheckVisibleState()
	{
		// The visible window is (SymbolsCount + 1) / 2 cells on either side of zero; outside it
		// the sprites and the animator are disabled.
		float maxPosY = (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2.0f;
		float minPosY = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2.0f;

		m_IsVisible = transform.position.y <= maxPosY && transform.position.y >= minPosY;

		GetComponent<SpriteRenderer>().enabled = m_IsVisible;
		m_LastCadrSpriteRenderer.enabled = m_IsVisible;
		GetComponent<Animator>().enabled = m_IsVisible;
	}

	public override bool IsWild()
	{
		return Type == ESymbolTypeBookOfEgypt.ST_WILD;
	}
	
	/// <summary>
	/// Uses the same wild type test as IsWild.
	/// </summary>
	public override bool IsScatter()
	{
		return Type == ESymbolTypeBookOfEgypt.ST_WILD;
	}

	bool m_IsVisible = false;
}
