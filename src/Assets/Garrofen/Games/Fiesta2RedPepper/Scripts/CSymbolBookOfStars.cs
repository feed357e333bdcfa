/*
 * Moves one reel symbol for CSlotMachineBookOfStars. During a spin Update scrolls it down with a
 * sine-shaped speed, wraps it from the bottom bound to the top, and applies a single MoveOn shift
 * once it has travelled m_ShiftedCellsToRamdomized cells, or when scrolling ends. It then reports
 * OnSymbolFinished, eases up onto the cell boundary and reports OnSymbolStopped. The animator
 * state follows the bonus state and the current controller, and colour, material and ring state
 * set the look, with the ring state also setting Type. CheckVisibleState turns the sprite and
 * animator off outside the visible window.
 */
using UnityEngine;

public class CSymbolBookOfStars : CSymbolBase
{
	public string Prefix;
	public ESymbolTypeBookOfStars Type;
	/// <summary>
	/// Ring symbols keep their material in SetDefaultMode unless forced or extra bet is active;
	/// SetIsActiveRing flips their Type between ST_WILD and ST_RINGOFF.
	/// </summary>
	public bool IsRingType = false;
	[HideInInspector]
	public bool IsActiveRing = false;
	public CPayData[] PayData;
	public Sprite BonusIconOnReeel;
	public Sprite BonusIconOnHUD;
	public Material DefaultMaterial;
	public Material GrayScaleMaterial;
	public GameObject LastCadr;


    /// <summary>
    /// SetPosition writes this into Z; MoveOn and scrolling keep whatever Z is present.
    /// </summary>
    private float BaseOrder = 1000f; // Иногда они выезжали за границы, видимо переварачивалось время смены стейта при зависании фризом

    private enum ScrollType
	{
		SCROLL_DOWN,
		SCROLL_UP,
	};

	// Параметры вращения
	private float m_ScrollSpeed;
	private float m_MaxScrollTime;
	/// <summary>
	/// Upward settle speed in units per second, not scaled by the target frame rate.
	/// </summary>
	private float m_ReversScrollSpeed = 2.5f;
	private float m_ScrollTime;
	private float m_ScrollDelay;
	private bool m_IsScrollingActive;
	private ScrollType m_ScrollType;

	// Данные для позиции
	private float m_CellHeight;
	private float m_TargetCellPosY;

	// Ссылки
	private CSlotMachineBookOfStars m_SlotMachine;
	private int m_ReelIndex; // Вспомогательные данные

	// Анимация
	private Animator m_Animator;
	private RuntimeAnimatorController m_BaseAnimatorController;
	private string m_StateName = "Base";

	// Границы перемещения
	private float m_StartPositionY;
	private float m_FinishPositionY;

	// Параметры рандомизации на сдвиге ленты
	private float m_ShiftedDistance;
	/// <summary>
	/// The shift fires on the frame where the rounded-up count of travelled cells equals this
	/// exactly.
	/// </summary>
	private int m_ShiftedCellsToRamdomized = 20;
	private int m_RandomIndex;
	private bool m_CanRandomize;

	private Color m_BaseColor;
	private SpriteRenderer m_LastCadrSpriteRenderer;

	private bool m_IsVisible = false;

	/// <summary>
	/// Caches the base controller, colour and cell height, so later calls need Init to have run
	/// first.
	/// </summary>
	public void Init(CSlotMachineBookOfStars _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
	{
		m_SlotMachine = _SlotMachine;
		m_ReelIndex = _ReelIndex;

		// Анимация
		m_Animator = gameObject.GetComponent<Animator>();
		m_BaseAnimatorController = m_Animator.runtimeAnimatorController;

		m_CellHeight = m_SlotMachine.GetCellSize().y;

		// Границы перемещения
		m_StartPositionY = _StartPositionY;
		m_FinishPositionY = _FinishPositionY;

		m_BaseColor = GetComponent<SpriteRenderer>().color;
		m_LastCadrSpriteRenderer = LastCadr.GetComponent<SpriteRenderer>();

		gameObject.SetActive(true);
	}

    /// <summary>
    /// Resets per-spin state; m_CanRandomize makes sure MoveOn runs only once per spin.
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
	/// Only extends a spin still scrolling down. After the settle phase m_ScrollType stays
	/// SCROLL_UP until the next StartSpin, so later calls are ignored.
	/// </summary>
	public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
	{
		if (m_ScrollType != ScrollType.SCROLL_DOWN)
		{
			return;
		}

		// Продолжаем вращение
		m_MaxScrollTime += _ScrollTime;
		m_ScrollSpeed = _ScrollSpeed;
	}

	/// <summary>
	/// Jumps to 90% of the run, leaving only the sine tail; sin(0.9π) is about 0.31 of full speed.
	/// </summary>
	public void StopSpin()
	{
		if (m_ScrollType == ScrollType.SCROLL_DOWN)
		{
			m_ScrollTime = m_MaxScrollTime * 0.9f;
		}
	}

	public void MoveOn(int _Index)
	{
		// With cell 1, bounds 4 and -4 (span 8) and index 3: TargetY = -3, so a symbol at -2 goes
		// to -5, which is at or below -4 and wraps to 4 - 5 + 4 = 3.
		float TargetY = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);

		float PosY = transform.position.y + TargetY;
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
		SetDefaultMode();

		// Перекидываем аниматор на базовый
		SetBaseAnimatorController();
		m_StateName = "Base";

		// Если бонус, перекидываем аниматор на бонусный
		if (
			(m_SlotMachine.IsBonusGameActive() && m_SlotMachine.GetBonusIconType() == Type) ||
			m_Animator.runtimeAnimatorController != m_BaseAnimatorController
		)
		{
			// The idle state becomes "Bonus" when the bonus game is active and this symbol's type
			// equals the bonus icon type.
			m_StateName = "Bonus";
		}

		HideWonEffect();
	}

	public void SetPosition(Vector2 _Position)
	{		
		transform.position = new Vector3(_Position.x, _Position.y, BaseOrder); // Если меняем позицию, то и на всякий случай меняем и ось Z
		CheckVisibleState();
	}

	/// <summary>
	/// Priority: bonus controller gives BonusWon; then a bonus win on the active bonus type gives
	/// BonusWon; then an extra win gives ExtraWon; then a scatter win on a wild gives BonusWon;
	/// otherwise BaseWon.
	/// </summary>
	public void ShowWonEffect(EWonType _WonType)
	{
		SetDefaultMode();

		string StateName = "BaseWon";

		if(m_Animator.runtimeAnimatorController != m_BaseAnimatorController)
		{
			StateName = "BonusWon";
		}
		else if (m_SlotMachine.IsBonusGameActive() && m_SlotMachine.GetBonusIconType() == Type && (_WonType == EWonType.WT_BONUS))
		{
			StateName = "BonusWon";
		}
		else if (_WonType == EWonType.WT_EXTRA)
		{
			StateName = "ExtraWon";
		}
		else if (_WonType == EWonType.WT_SCATTER && Type == ESymbolTypeBookOfStars.ST_WILD)
		{
			StateName = "BonusWon";
		}

        m_Animator.PlayInFixedTime(StateName);
	}

	/// <summary>
	/// Returns to the idle state of the current mode, "Base" or "Bonus".
	/// </summary>
	public void HideWonEffect()
	{
        m_Animator.PlayInFixedTime(m_StateName);
    }

	public ESymbolTypeBookOfStars GetSymbolType()
	{
		return Type;
	}

	public int GetIndexOnReel()
	{
		// Example with cell height 2: y = -3.9 gives ceil(-1.95) = -1, so index 0; y = 0 gives
		// index 1.
		return (int)Mathf.CeilToInt(transform.position.y / m_CellHeight) + 1;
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

	public override CPayData[] GetPayData() { return PayData; }

	/// <summary>
	/// Returns the cost of the first entry with this count, or -1 when there is none.
	/// </summary>
	public int GetCost(int _Count)
	{
		int cost = -1;
		foreach (CPayData payData in PayData)
		{
			if (payData.Count == _Count)
			{
				return payData.Cost;
			}
		}
		return cost;
	}

	/// <summary>
	/// Smallest count in PayData, capped at the reel count; an empty PayData returns the reel
	/// count.
	/// </summary>
	public int GetMinSize()
	{
		int minSize = m_SlotMachine.GetReelsCount();
		foreach (CPayData payData in PayData)
		{
			if (payData.Count < minSize)
			{
				minSize = payData.Count;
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
	/// Halves red, green and blue on both renderers and keeps alpha.
	/// </summary>
	public void SetDarkColor()
	{
		Color color = m_BaseColor;
		color.r = color.r / 2;
		color.g = color.g / 2;
		color.b = color.b / 2;

		GetComponent<SpriteRenderer>().color = color;
		m_LastCadrSpriteRenderer.color = color;
	}

	public void SetGrayScaleMode()
    {
		GetComponent<SpriteRenderer>().material = GrayScaleMaterial;
	}

	public void SetDefaultMode(bool SetPrimateToRing = false)
	{
		// A ring symbol keeps its current material, such as grayscale, unless forced or extra bet
		// is active.
		if (IsRingType && !SetPrimateToRing && !m_SlotMachine.IsExtraBetActive) return;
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
					if (m_ScrollDelay > 0)
					{
						break;
					}

					m_ScrollTime += Time.deltaTime;

					if (m_ScrollTime < m_MaxScrollTime)
					{
						// The speed follows the sine of elapsed time: zero at the start, peak at
						// half the run. Scaling by deltaTime times targetFrameRate makes
						// m_ScrollSpeed a per-frame distance at the target rate, so 0.2 at 60
						// moves 12 units per second at the peak.
						float ScrollSpeed = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
						transform.position += Vector3.down * ScrollSpeed;

						float Delta = transform.position.y - m_FinishPositionY;
						// The overshoot below the finish bound is carried to the top, so spacing
						// between symbols is kept.
						if (Delta < 0)
						{
							transform.position = new Vector3(transform.position.x, m_StartPositionY + Delta, transform.position.z);
						}

						// Рандомизируем
						m_ShiftedDistance += ScrollSpeed;
						// If the exact cell count is never hit, the branch taken when time runs
						// out applies the shift instead.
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
						// Target is the cell boundary at or above the symbol, so settling moves
						// up; with cell 1, y = -2.3 targets -2.
						m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
						m_ScrollType = ScrollType.SCROLL_UP;

						int IndexOnReel = (int)Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
						// Reported when the down phase ends, before the settle; OnSymbolStopped
						// follows once the symbol is on the boundary.
						m_SlotMachine.OnSymbolFinished(m_ReelIndex, IndexOnReel, this);
					}

					break;
				}
			case ScrollType.SCROLL_UP:
				{
					if (transform.position.y < m_TargetCellPosY)
					{
						// May overshoot by one frame's step; the next frame snaps onto the
						// boundary.
						transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
					}
					else
					{
						transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
						m_IsScrollingActive = false;

						int IndexOnReel = (int)Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
						m_SlotMachine.OnSymbolStopped(m_ReelIndex, IndexOnReel, this);
					}

					break;
				}
		}

		CheckVisibleState();
	}

	private void CheckVisibleState()
	{
		// Выключение лишней графики и анимации там, где они не нужны
		float ViewportNextMaxPosY = (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2;
		float ViewportNextMinPosY = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2;

		// The window spans ±(SymbolsCount + 1) / 2 cells, so ±2 for 3 symbols and cell 1; outside
		// it the sprites and animator are disabled.
		m_IsVisible = transform.position.y <= ViewportNextMaxPosY && transform.position.y >= ViewportNextMinPosY;

		GetComponent<SpriteRenderer>().enabled = m_IsVisible;
		m_LastCadrSpriteRenderer.enabled = m_IsVisible;
		GetComponent<Animator>().enabled = m_IsVisible;
	}

	public override bool IsWild() { return Type == ESymbolTypeBookOfStars.ST_WILD; }
	public override bool IsScatter() { return Type == ESymbolTypeBookOfStars.ST_WILD; }

	/// <summary>
	/// Active forces the default material and makes the symbol wild; inactive switches to grayscale
	/// and ST_RINGOFF, which changes what GetSymbolType and IsWild return.
	/// </summary>
	public void SetIsActiveRing(bool IsExtraBetActive)
    {
		IsActiveRing = IsExtraBetActive;

		if (IsActiveRing)
		{
			SetDefaultMode(true);
			Type = ESymbolTypeBookOfStars.ST_WILD;
		}
		else
		{
			SetGrayScaleMode();
			Type = ESymbolTypeBookOfStars.ST_RINGOFF;
		}
	}
}
