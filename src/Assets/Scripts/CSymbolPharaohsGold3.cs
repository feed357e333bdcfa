using UnityEngine;

public class CSymbolPharaohsGold3 : CSymbolBase 
{

    public string Prefix;                                       // Префикс символа
    public ESymbolTypePharaohsGold3 Type;                          // Тип символа

    // Выплаты
    public CPayData[] PayData;                                  // Информация о выплатах за комбинацию символов определённого типа

    public Sprite BonusIconOnReeel;                             // Иконка на ролике
    public Sprite BonusIconOnHUD;                               // Иконка над ручкой аппарата

    // Материалы
    public Material DefaultMaterial;                            // Обычный материал
    public Material GrayScaleMaterial;                          // Материал для перехода символа в ч/б

    // Последний кадр
    public GameObject LastCadr;

    private enum ScrollType
    {
        SCROLL_DOWN = 0,
        SCROLL_UP
    }

    private float BaseOrder = 1000.0f;
    private float m_ScrollSpeed;                                // Скорость скроллинга
    private float m_ReversScrollSpeed = 2.5f;                   // Скорость обратного скроллинга

    private float m_MaxScrollTime;                              // Максимальное время скролинга
    private float m_ScrollTime;                                 // Переменная для расчёта текущего положения символа

    private float m_ScrollDelay;                                // Задержка перед началом работы скроллинга
    private bool m_IsScrollingActive;                           // Флаг активности скроллинга

    private ScrollType m_ScrollType;                            // Текущий тип скроллинга

    private int m_ShiftedCellsToRamdomized = 20;
    private float m_CellHeight;
    private float m_TargetCellPosY;                             // Целевая позиция верхней ячейки символа по оси Y

    private CSlotMachinePharaohsGold3 m_SlotMachine;                 // Указатель на слот-машину
    private int m_ReelIndex;                                    // Индекс ролика, к которому привязан этот символ

    private float m_StartPositionY;                             // Начальная позиция Y (выше края семки)
    private float m_FinishPositionY;                            // Конечная позиция Y (ниже края семки)

    private Animator m_Animator;
    private RuntimeAnimatorController m_BaseAnimatorController; // Базовый контроллер аниматора
    private string m_StateName = "Base";                        // Стартовое состояние аниматора

    private float m_ShiftedDistance;
    private int m_RandomIndex;
    private bool m_CanRandomize;

    private Color m_BaseColor;
    private SpriteRenderer m_LastCadrSpriteRenderer;
    private bool m_IsVisible;


    // Инициализация
    public void Init(CSlotMachinePharaohsGold3 _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY) 
    {
        m_SlotMachine    = _SlotMachine;
        m_ReelIndex      = _ReelIndex;

        m_Animator = GetComponent<Animator>();
        m_BaseAnimatorController = m_Animator.runtimeAnimatorController;

        m_CellHeight = m_SlotMachine.GetCellSize().y;

        m_StartPositionY = _StartPositionY;
        m_FinishPositionY = _FinishPositionY;

        m_BaseColor = GetComponent<SpriteRenderer>().color;
        m_LastCadrSpriteRenderer = LastCadr.GetComponent<SpriteRenderer>();


        gameObject.SetActive(true);
    }

    // Запуск анимации кручения барабана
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

    // Продолжение кручения
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed) 
    {
        if (m_ScrollType != ScrollType.SCROLL_DOWN) 
        {
            return;
        }

        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }

    // Остановка кручения
    public void StopSpin() 
    {
        if (m_ScrollType == ScrollType.SCROLL_DOWN) 
        {
            m_ScrollTime = m_MaxScrollTime * 0.9f;
        }
    }

    // Сразу попадаем в индекс
    public void MoveOn(int _Index) 
    {
        float Offset = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);
        float Y = transform.position.y + Offset;

        if (Y <= m_FinishPositionY) 
        {
            Y = m_StartPositionY + Y - m_FinishPositionY;
        }
        else if (Y >= m_StartPositionY) 
        {
            Y = m_FinishPositionY + Y - m_StartPositionY;
        }

        transform.position = new Vector3(transform.position.x, Y, transform.position.z);

        CheckVisibleState();
        SetDefaultMode();
        SetBaseAnimatorController();
        m_StateName = "Base";
        HideWonEffect();
    }

    // Установка позиции
    public void SetPosition(Vector2 _Position) 
    {
        transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);
        CheckVisibleState();
    }

    // Показ эффекта выигрыша
    public void ShowWonEffect(EWonType _WonType) 
    {
        SetDefaultMode();
        string StateName = "BaseWon";
        m_Animator.PlayInFixedTime(StateName);
    }

    // Скрыть эффект выигрыша
    public void HideWonEffect() 
    {
        m_Animator.PlayInFixedTime(m_StateName);
    }

    // Получение типа символа
    public ESymbolTypePharaohsGold3 GetSymbolType() 
    {
        return Type;
    }

    // Индекс на ролике (положение относительно вращения ролика)
    public int GetIndexOnReel() 
    {
        return Mathf.CeilToInt(transform.position.y / m_CellHeight) + 1; /* Добавляем ряд, от которого отсчитываем регуляры */;
    }

    // Получение контроллера анимаций
    public RuntimeAnimatorController GetAnimatorController() 
    {
        return m_BaseAnimatorController;
    }

    // Подмена контроллера анимаций для бонусных игр (Бонусное вращение)
    public void SetBonusAnimatorController(RuntimeAnimatorController _BonusAnimatorController)
    {
        m_Animator.runtimeAnimatorController = _BonusAnimatorController;
        m_StateName = "Bonus";
        HideWonEffect();
    }

    // Возврат базового контроллера анимаций
    public void SetBaseAnimatorController() 
    {
        m_Animator.runtimeAnimatorController = m_BaseAnimatorController;
        HideWonEffect();
    }

    // Иконка на ролике
    public Sprite GetBonusIconOnReeel()
    {
        return BonusIconOnReeel;
    }

    // Иконка для вывода HUD
    public Sprite GetBonusIconOnHUD() 
    {
        return BonusIconOnHUD;
    }

    // Получение информации о выплатах символа
    public override CPayData[] GetPayData() 
    {
        return PayData;
    }

    // Получение выплаты за указанное количество символов
    public int GetCost(int _Count) 
    {
        int Cost = -1;
        foreach (CPayData PayData in PayData)
        {
            if (PayData.Count == _Count) 
            {
                return PayData.Cost;
            }
        }
        return Cost;
    }

    // Получение минимального количества символов для создания комбинации
    public int GetMinSize() 
    {
        int minCount = m_SlotMachine.GetReelsCount();
        foreach (CPayData PayData in PayData) 
        {
            if (PayData.Count < minCount) 
            {
                minCount = PayData.Count;
            }
        }

        return minCount;
    }

    // Установка белого цвета
    public void SetBaseColor() 
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    // Установка тёмного цвета
    public void SetDarkColor() 
    {
        Color DarkColor = m_BaseColor;
        DarkColor.r /= 2.0f;
        DarkColor.g /= 2.0f;
        DarkColor.b /= 2.0f;

        GetComponent<SpriteRenderer>().color = DarkColor;
        m_LastCadrSpriteRenderer.color = DarkColor;
    }

    // Установка ч/б режима
    public void SetGrayScaleMode() 
    {
    }

    // Установка материала по умолчанию
    public void SetDefaultMode() 
    {
        GetComponent<SpriteRenderer>().material = DefaultMaterial;
    }

    // Update вызывает unity
    private void Update() 
    {
        // Перемещение символа
        if (m_IsScrollingActive) 
        {
            switch (m_ScrollType)
            {
                case ScrollType.SCROLL_DOWN:
                    {
                        m_ScrollDelay -= Time.deltaTime;
                        if (m_ScrollDelay <= 0.0f)
                        {
                            m_ScrollTime += Time.deltaTime;
                            if (m_ScrollTime < m_MaxScrollTime)
                            {
                                // Перемещение вниз
                                float VariableSpeed = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                                transform.position += Vector3.down * VariableSpeed;
                                float AdditionalOffset = transform.position.y - m_FinishPositionY;
                                if (AdditionalOffset < 0)
                                {
                                    transform.position = new Vector3(transform.position.x, m_StartPositionY + AdditionalOffset, transform.position.z);
                                }

                                m_ShiftedDistance += VariableSpeed;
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
                                // Смена режима скроллинга (+ округление)
                                m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
                                m_ScrollType = ScrollType.SCROLL_UP;

                                // Вычисление текущего ряда (ряд находится относительно вращения)
                                int Index = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1 /* Добавляем ряд, от которого отсчитываем регуляры */;

                                m_SlotMachine.OnSymbolFinished(m_ReelIndex, Index, this);
                            }
                        }
                        break;
                    }// END CASE 

                case ScrollType.SCROLL_UP:
                    {
                        if (transform.position.y < m_TargetCellPosY)
                        {
                            // Перемещение вверх
                            transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                        }
                        else
                        {
                            // Завершение вращения
                            transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                            m_IsScrollingActive = false;


                            // Вычисление текущего ряда (ряд находится относительно вращения)
                            int Index = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1 /* Добавляем ряд, от которого отсчитываем регуляры */;

                            m_SlotMachine.OnSymbolStopped(m_ReelIndex, Index, this);
                        }
                        break;
                    } // END CASE SCROLL_UP
            }

            CheckVisibleState();
        }
    }

    // Проверка видимости
    private void CheckVisibleState() 
    {
        float MaxPositionY = (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2.0f;
        float MinPositionY = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2.0f;

        m_IsVisible = transform.position.y <= MaxPositionY && transform.position.y >= MinPositionY;
        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }

    // Символ является Wild
    public override bool IsWild() 
    {
        return Type == ESymbolTypePharaohsGold3.ST_WILD;
    }

    // Символ является Scatter
    public override bool IsScatter()
    {
        return Type == ESymbolTypePharaohsGold3.ST_SCATTER;
    }
}
