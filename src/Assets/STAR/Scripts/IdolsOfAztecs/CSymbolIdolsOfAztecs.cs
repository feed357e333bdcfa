using System;
using UnityEngine;

public class CSymbolIdolsOfAztecs : CSymbolBase
{
	public string			Prefix;					//  Префикс идентификации
	public ESymbolTypeIdolsOfAztecs	Type;			//  Тип
	public CPayData[]		PayData;				//  Таблица выплат
	public Sprite			BonusIconOnReeel;		//  Иконка бонусной игры в барабане
	public Sprite			BonusIconOnHUD;			//  Иконка бонусной игры в статусе
	public Material			DefaultMaterial;		//  Оригинальый мартериал
	public Material			GrayScaleMaterial;		//  Мартериал серого цвета
	public GameObject		LastCadr;				// Объект последнего кадра
	private float			m_ScrollSpeed	= 0;	// Скорость скроллинга
    private float			m_MaxScrollTime	= 0;	// Максимальное время скроллинга
	private float			m_ScrollTime		= 0;	// Текущее время скроллинга
	private float			m_ScrollDelay		= 0;	// Задержка старта движения
	private	bool			m_IsScrollingActive	= false;//  флаг активности движения
	private	ScrollType 		m_ScrollType		= 0;	// Тип скроллинга
	private	float			m_CellHeight		= 0;	// Высота ячейки
	private	float			m_TargetCellPosY	= 0;	// Позиция установленная после остановки
	private CSlotMachineIdolsOfAztecs	m_SlotMachine;			// Ссылка на автомат
	private int						m_ReelIndex;			//  индекс на котором находится этот символ
	private	float					m_StartPositionY = 0;	//  стартовая отметка в которую перескакивет символ
	private	float					m_FinishPositionY = 0;	//  конечная отметка к которой он скроллится
	private float					m_ReversScrollSpeed = 2.5f; //  скорость скроллинга обратно на последнюю ячейку
	private Animator				m_Animator;  //  хэндл аниматора
	private RuntimeAnimatorController m_BaseAnimatorController; // контроллер анимации базовой игры
	private float				m_ShiftedDistance = 0;	// измеряет на сколько процентов был перемещен символ
	private int					m_ShiftedCellsToRamdomized = 20; // на сколько ячеек должен сместиться символ чтобы начать рандомизацию
	private int 				m_RandomIndex = 0;		// случайный индекс символа
	private bool				m_CanRandomize = false;	// флаг начала рандомизации
	private	Color 				m_BaseColor;			// основной цвет символа
	private	SpriteRenderer		m_LastCadrSpriteRenderer; // рендерер последнего кадра
	private bool				m_IsVisible = false;	// флаг видимости символа
	private float				BaseOrder = 1000;		// базовый порядок рендеринга
	private string				m_StateName = "Base";	// имя текущей анимации

	//  Тип скроллинга
	private enum ScrollType
	{
		SCROLL_DOWN,
		SCROLL_UP,
	}

	//  Инициализация
	public	void	Init( CSlotMachineIdolsOfAztecs _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY )
	{
		m_SlotMachine = _SlotMachine;
		m_ReelIndex = _ReelIndex;
		m_Animator = GetComponent<Animator>();
		m_BaseAnimatorController = m_Animator.runtimeAnimatorController;
		m_CellHeight = m_SlotMachine.GetCellSize().y;
		m_StartPositionY = _StartPositionY;
		m_FinishPositionY = _FinishPositionY;
		m_BaseColor = this.GetComponent<SpriteRenderer>().color;
		m_LastCadrSpriteRenderer = LastCadr.GetComponent<SpriteRenderer>();
		gameObject.SetActive(true);
	}
	
	//  Запуск вращения барабана
	public	void	StartSpin( float _MaxScrollTime, float _ScrollSpeed, float _ScrollDelay, int _RandomIndex )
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
	
	//  Корректировка вращения барабана
	public	void	СontinueSpin( float _ScrollTime, float _ScrollSpeed )
	{
		if( m_ScrollType != ScrollType.SCROLL_DOWN )
			return;

		m_MaxScrollTime += _ScrollTime;
		m_ScrollSpeed = _ScrollSpeed;
	}
	
	//  Остановка вращения барабана
	public	void	StopSpin()
	{
		if( m_ScrollType == ScrollType.SCROLL_DOWN )
			m_ScrollTime = m_MaxScrollTime * 0.9f;
	}
	
	//  перемещение символа на произвольную позицию
	public	void	MoveOn( int _Index )
	{
		float MoveY = (-_Index) * m_CellHeight % (m_StartPositionY - m_FinishPositionY );
		float PosY = transform.position.y + MoveY;
		if( PosY <= m_FinishPositionY )
		{
			PosY = m_StartPositionY + PosY - m_FinishPositionY;
		}
		else if( PosY >= m_StartPositionY )
		{
			PosY = m_FinishPositionY + PosY - m_StartPositionY;
		}
		transform.position = new Vector3( transform.position.x, PosY, transform.position.z );
		CheckVisibleState();
		SetDefaultMode();
		SetBaseAnimatorController();
		m_StateName = "Base";
		HideWonEffect();
	}
	
	//  устанавливает позицию символа
	public	void	SetPosition( Vector2 _Position )
	{
		transform.position = new Vector3( _Position.x, _Position.y, BaseOrder );
		CheckVisibleState();
	}
	
	//  Показывает выигрышную анимацию
	public	void	ShowWonEffect( EWonType _WonType )
	{
		SetDefaultMode();
		String	WonAnimatorName = "BaseWon";
		m_Animator.PlayInFixedTime( WonAnimatorName );
	}

	//  Скрывает выигрышную анимацию
	public	void	HideWonEffect()
	{
		m_Animator.PlayInFixedTime( m_StateName );
	}
	
	//  Возвращает тип символа
	public	ESymbolTypeIdolsOfAztecs	GetSymbolType()
	{
		return Type;
	}
	
	//  возвращает индекс в окне видимости начиная с 1
	public	int		GetIndexOnReel()
	{
		return Mathf.CeilToInt( transform.position.y / m_CellHeight ) + 1;
	}
	
	//  Возвращает контроллер анимации
	public	RuntimeAnimatorController	GetAnimatorController()
	{
		return m_BaseAnimatorController;
	}
	
	//  устанавливает контроллер анимации для бонусной игры
	public	void	SetBonusAnimatorController( RuntimeAnimatorController _BonusAnimatorController )
	{
		m_Animator.runtimeAnimatorController = _BonusAnimatorController;
		m_StateName = "Bonus";
		HideWonEffect();
	}
	
	//  устанавливает контроллер анимации для основной игры
	public	void	SetBaseAnimatorController()
	{
		m_Animator.runtimeAnimatorController = m_BaseAnimatorController;
		HideWonEffect();
	}
	
	//  Возвращает иконку бонусной игры для алгоритмов
	public	Sprite	GetBonusIconOnReeel()
	{
		return BonusIconOnReeel;
	}

	//  Возвращает иконку бонусной игры для стаутса
	public	Sprite	GetBonusIconOnHUD()
	{
		return BonusIconOnHUD;
	}
	
	//  Получает таблицу выплат для символа
	public override CPayData[]	GetPayData()
	{
		return PayData;
	}
	
	//  Возвращает коэфициент для указанного количества совпадений
	public	int		GetCost( int _Count )
	{
		int Cost = -1;
		foreach( CPayData PayData in PayData )
		{
			if( PayData.Count == _Count )
				return PayData.Cost;
		}
		return Cost;
	}
	
	//  возвращает минимальное количество символов для выплаты
	public	int		GetMinSize()
	{
		int Size = m_SlotMachine.GetReelsCount();
		foreach( CPayData PayData in PayData )
		{
			if( PayData.Count < Size )
				Size = PayData.Count;
		}
		return Size;
	}
	
	//  переключает цвет символа на основной
	public	void	SetBaseColor()
	{
		this.GetComponent<SpriteRenderer>().color = m_BaseColor;
		m_LastCadrSpriteRenderer.color = m_BaseColor;
	}
	
	//  переключает цвет символа в темный
	public	void	SetDarkColor()
	{
		Color DarkColor = m_BaseColor;
		DarkColor.r = DarkColor.r / 2;
		DarkColor.g = DarkColor.g / 2;
		DarkColor.b = DarkColor.b / 2;
		this.GetComponent<SpriteRenderer>().color = DarkColor;
		m_LastCadrSpriteRenderer.color = DarkColor;
	}
	
	//  Включает режим серой шкалы
	public	void	SetGrayScaleMode()
	{
		this.GetComponent<SpriteRenderer>().material = GrayScaleMaterial;
	}
	
	//  Включает штатный режим рендеринга
	public	void	SetDefaultMode()
	{
		this.GetComponent<SpriteRenderer>().material = DefaultMaterial;
	}
	// Обновление состояния символа
	void	Update()
	{
		if( !m_IsScrollingActive )
			return;
			
		switch( m_ScrollType )
		{
		case ScrollType.SCROLL_DOWN:
			m_ScrollDelay -= Time.deltaTime;
			if( m_ScrollDelay > 0 )
				break;
				
			m_ScrollTime += Time.deltaTime;
			if( m_ScrollTime < m_MaxScrollTime )
			{
				float ShiftY = Mathf.Sin( (m_ScrollTime / m_MaxScrollTime) * Mathf.PI ) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
				transform.position += Vector3.down * ShiftY;
				
				float OffsetY = transform.position.y - m_FinishPositionY;
				if( OffsetY < 0 )
				{
					transform.position = new Vector3( transform.position.x, m_StartPositionY + OffsetY, transform.position.z );
				}
				
				//  подсчитываем растояние перехода в процентах
				m_ShiftedDistance += ShiftY;
				//  по прохождению определенного расстояния пытаемся рандомизировать барабан
				if( m_CanRandomize && (Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight) == m_ShiftedCellsToRamdomized) )
				{
					MoveOn( m_RandomIndex );
					m_CanRandomize = false;
				}
			}
			else
			{
				if( m_CanRandomize )
				{
					MoveOn( m_RandomIndex );
					m_CanRandomize = false;
				}
				//  рассчитываем позицию последней ячейки
				m_TargetCellPosY = Mathf.CeilToInt( transform.position.y / m_CellHeight ) * m_CellHeight;
				m_ScrollType = ScrollType.SCROLL_UP;
				
				int Index = Mathf.CeilToInt( m_TargetCellPosY / m_CellHeight ) + 1;
				m_SlotMachine.OnSymbolFinished( m_ReelIndex, Index, this );
			}
			break;
			
		case ScrollType.SCROLL_UP:
			if( transform.position.y < m_TargetCellPosY )
			{
				transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
			}
			else
			{
				transform.position = new Vector3( transform.position.x, m_TargetCellPosY, transform.position.z );
				m_IsScrollingActive = false;
					
				int Index = Mathf.CeilToInt( m_TargetCellPosY / m_CellHeight ) + 1;
				m_SlotMachine.OnSymbolStopped( m_ReelIndex, Index, this );
			}
			break;
		}
		CheckVisibleState();
	}
	
	//  проверяем видим ли сейчас этот символ
	void	CheckVisibleState()
	{
		float MaxPositionY = ((CSlotMachineBase.SymbolsCount + 1) * m_CellHeight) / 2;
		float MinPositionY = -((CSlotMachineBase.SymbolsCount + 1) * m_CellHeight) / 2;
		m_IsVisible = (transform.position.y <= MaxPositionY) && (transform.position.y >= MinPositionY);
		GetComponent<SpriteRenderer>().enabled = m_IsVisible;
		m_LastCadrSpriteRenderer.enabled = m_IsVisible;
		GetComponent<Animator>().enabled = m_IsVisible;
	}

	//  возвращает true если это Wild символ
	public override	bool	IsWild()
	{
		return (Type == ESymbolTypeIdolsOfAztecs.ST_WILD);
	}

	//  возвращает true если это Scatter символ
	public override	bool	IsScatter()
	{
		return (Type == ESymbolTypeIdolsOfAztecs.ST_SCATTER);
	}
}
