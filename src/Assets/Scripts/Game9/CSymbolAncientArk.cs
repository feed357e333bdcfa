using UnityEngine;
/// <summary>
/// Представляет поведение для символа игрового автомата "Ancient Ark"
/// </summary>
public class CSymbolAncientArk : CSymbolBase
{
    enum ScrollType
    {
        SCROLL_DOWN,
        SCROLL_UP
    }

    // ==============================
    // Публичные переменные (свойства)
    // ==============================
    // префикс имени файла спрайта (можно использовать для фильтрации и вывода в консоль предупреждения об отсутствии спрайта)
    public string Prefix;
    // Тип символа
    public ESymbolTypeAncientArk Type;
    // Выигрыши за ряд
    public CPayData[] PayData;
    // Спрайт бонусной картинки на барабане
    public Sprite BonusIconOnReeel;
    // Спрайт бонусной картинки на барабане когда символ в линии выигрыша
    public Sprite BonusWinIconOnReeel;
    // Спрайт бонусной картинки на панели
    public Sprite BonusIconOnHUD;
    // Материал со стандартным шейдером
    public Material DefaultMaterial;
    // Материал чёрно-белым шейдером
    public Material GrayScaleMaterial;
    // Ссылка на объект последнего кадра вращения барабана
    public GameObject LastCadr;

    // ==============================
    // Приватные переменные
    // ==============================
    float m_ScrollSpeed;
    float m_MaxScrollTime;
    float m_ScrollTime;
    float m_ScrollDelay;
    bool m_IsScrollingActive;
    ScrollType m_ScrollType;

    float m_CellHeight;
    float m_TargetCellPosY;
    CSlotMachineAncientArk m_SlotMachine;
    int m_ReelIndex;
    float m_StartPositionY;
    float m_FinishPositionY;
    Animator m_Animator;
    RuntimeAnimatorController m_BaseAnimatorController;
    float m_ShiftedDistance;
    int m_RandomIndex;
    bool m_CanRandomize;
    // порядок отрисовки символа на сцене
    private float BaseOrder = 1000;
    // цвет символа установленный в Unity
    Color m_BaseColor;
    // ссылка на SpriteRenderer последнего кадра вращения барабана
    SpriteRenderer m_LastCadrSpriteRenderer;
    // коэффициент скорости движения символа после вращения барабана
    private float m_ReversScrollSpeed = 2.5f;
    // количество символов на пайлайне барабана, после прокрутки которого нужно поставить соответствующий случайный символ
    private int m_ShiftedCellsToRamdomized = 20;
    // флаг показывающий, видим ли этот символ на барабане
    private bool m_IsVisible;
    // имя состояния анимации
    private string m_StateName = "Base";

    // ======================================================================================================
    /// <summary>
    /// Инициализирует вращение символа
    /// </summary>
    /// <param name="_SlotMachine">Ссылка на объект автомата</param>
    /// <param name="_ReelIndex">Номер текущего вращаемого барабана</param>
    /// <param name="_StartPositionY">Номер стартовой линии на барабане</param>
    /// <param name="_FinishPositionY">Номер финишной линии на барабане</param>
    public void Init(CSlotMachineAncientArk _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
    {
        m_SlotMachine = _SlotMachine;
        m_ReelIndex = _ReelIndex;
        m_Animator = GetComponent<Animator>();
        m_BaseAnimatorController = m_Animator.runtimeAnimatorController;
        // опередляем высоту станадртного символа
        m_CellHeight = m_SlotMachine.GetCellSize().y;
        // определяем начальную точку смещения символа на один барабана
        m_StartPositionY = _StartPositionY;
        // определяем конечную точку смещения символа на один барабана
        m_FinishPositionY = _FinishPositionY;
        // сохраняем цвет символа установленный в Unity
        m_BaseColor = GetComponent<SpriteRenderer>().color;
        // сохраняем ссылку на SpriteRenderer последнего кадра вращения барабана
        m_LastCadrSpriteRenderer = LastCadr.GetComponent<SpriteRenderer>();
        // делаем элемент видимым на сцене
        gameObject.SetActive(true);
    }

    // ==============================
    /// <summary>
    /// Инициализирует процесс остановки символа
    /// </summary>
    /// <param name="_MaxScrollTime">Продолжительность процесса остановки</param>
    /// <param name="_ScrollSpeed">Максимальное скорость движения</param>
    /// <param name="_ScrollDelay">Время от начала процесса до непосредственной остановки символа</param>
    /// <param name="_RandomIndex">Номер позиции, на которую нужно установить случайный символ</param>
    public void StartSpin(float _MaxScrollTime, float _ScrollSpeed, float _ScrollDelay, int _RandomIndex)
    {
        // убираем подсвечивание для предыдущего плосчета
        HideWonEffect();
        // определяем, что автомат находится в состоянии остановки
        m_IsScrollingActive = true;
        // определяем продолжительность остановки автомата
        m_MaxScrollTime = _MaxScrollTime;
        // определяем время от начала процесска остановки автомата до собственно остановки
        m_ScrollDelay = _ScrollDelay;
        // определяем скорость остановки автомата
        m_ScrollSpeed = _ScrollSpeed;
        // определяем текущее время остановки автомата
        m_ScrollTime = 0;
        // определяем скороль остановки автомата вниз
        m_ScrollType = ScrollType.SCROLL_DOWN;
        // определяем номер позиции, на которую нужно установить случайный символ
        m_RandomIndex = _RandomIndex;
        // обнуляем смещение автомата
        m_ShiftedDistance = 0;
        // определяем, что автомат находится в момент вращения (не в состоянии очередной прокрутки)
        m_CanRandomize = true;
    }

    // ==============================
    /// <summary>
    /// Поддерживает процесс вращения символа
    /// </summary>
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        // вращаем символ, только если он в фазе первоначального движения - также дополнительные улучшения не будут влиять на движение символа находящегося в состоянии остановки
        if (m_ScrollType == ScrollType.SCROLL_DOWN)
        {
            m_MaxScrollTime += _ScrollTime;
            m_ScrollSpeed = _ScrollSpeed;
        }
    }

    // ==============================
    /// <summary>
    /// Вызывает процесс остановки символа
    /// </summary>
    public void StopSpin()
    {
        // если автомат находиться в непосредственном состоянии первоначального вращения
        if (m_ScrollType == ScrollType.SCROLL_DOWN)
            m_ScrollTime = m_MaxScrollTime * 0.9f;
        // во избежание задержек при перестановке символов с одного мета на другой, сразу же устанавливаем цвете символа - белый - обычный, нормальный, стандартный
        SetDefaultMode();
        SetBaseAnimatorController();
        m_StateName = "Base";
        // убираем подсвечивание для предыдущего плосчета
        HideWonEffect();
    }
    // ==============================
    /// <summary>
    /// Перемещает символ по вертикали, согласно расчитанной раннее комбинации
    /// </summary>
    /// <param name="_Index">Номер символа, на который нужно перейти</param>
    public void MoveOn(int _Index)
    {
        // больше не осуществляем рандоминизацию
        m_CanRandomize = false;
        // определяем, на какое расстояние п вертикали нам нужно перескочить
        float WantShift = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);
        // точка, на которую должен попасть символ
        float YPos = transform.position.y + WantShift;
        // отнимаем лишнее
        if (YPos <= m_FinishPositionY)
            YPos = m_StartPositionY + YPos - m_FinishPositionY;
        else if (YPos >= m_StartPositionY)
            YPos = m_FinishPositionY + YPos - m_StartPositionY;
        // перепрыгиваем на нужное расстояние
        transform.position = new Vector3(transform.position.x, YPos, transform.position.z);
        // проверяем, виден ли сейчас элемент
        CheckVisibleState();
        // проверяем режим отображения символа
        SetDefaultMode();
        SetBaseAnimatorController();
        m_StateName = "Base";
        // если бонуская игра активна, устанавливаем цвет бонусного символа - жёлтый
        if ((m_SlotMachine.IsBonusGameActive() && m_SlotMachine.GetBonusIconType() == Type) || m_Animator.runtimeAnimatorController != m_BaseAnimatorController)
            m_StateName = "Bonus";
        // убираем подсвечивание для предыдущего плосчета
        HideWonEffect();
    }

    public void SetPosition(Vector2 _Position)
    {
        transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);
        // проверяем, виден ли сейчас элемент
        CheckVisibleState();
    }

    // ==============================
    /// <summary>
    /// Подсвечивает символ, участвующий в выигрышной комбинации
    /// </summary>
    public void ShowWonEffect(EWonType _WonType)
    {
        // устанавливаем обычный режим отображения
        SetDefaultMode();
        // расчитываем, какую анимацию нужно установить
        string StateName = "BaseWon";
        if (m_Animator.runtimeAnimatorController != m_BaseAnimatorController)
            StateName = "BonusWon";
        else if (m_SlotMachine.IsBonusGameActive() && m_SlotMachine.GetBonusIconType() == Type && _WonType == EWonType.WT_BONUS)
            StateName = "BonusWon";
        else if (_WonType == EWonType.WT_EXTRA)
            StateName = "ExtraWon";
        else if (_WonType == EWonType.WT_SCATTER && Type == ESymbolTypeAncientArk.ST_WILD)
            StateName = "BonusWon";
        // проигрываем анимацию
        m_Animator.PlayInFixedTime(StateName);
    }

    // ==============================
    /// <summary>
    /// Убирает подсветку символа
    /// </summary>
    public void HideWonEffect()
    {
        // устанавливаем обычную анимацию
        m_Animator.PlayInFixedTime(m_StateName);
    }
    /// <summary>
    /// Возвращает тип символа
    /// </summary>
    /// <returns>Тип символа</returns>
    public ESymbolTypeAncientArk GetSymbolType()
    {
        return Type;
    }
    /// <summary>
    /// Возвращается номер ячейки, в которой находится символ
    /// </summary>
    /// <returns>Номер ячейки</returns>
    public int GetIndexOnReel()
    {
        return Mathf.CeilToInt(transform.position.y / m_CellHeight) + 1;
    }

    // ==============================
    /// <summary>
    /// Возвращает контроллер базовой анимации
    /// </summary>
    /// <returns>Контроллер базовой анимации</returns>
    public RuntimeAnimatorController GetAnimatorController()
    {
        return m_BaseAnimatorController;
    }
    // ==============================
    /// <summary>
    /// Устанавливает контроллер анимации для бонусной игры
    /// </summary>
    /// <param name="_BonusAnimatorController">Контроллер анимации для бонусной игры</param>
    public void SetBonusAnimatorController(RuntimeAnimatorController _BonusAnimatorController)
    {
        m_Animator.runtimeAnimatorController = _BonusAnimatorController;
        m_StateName = "Bonus";
        HideWonEffect();
    }
    // ==============================
    /// <summary>
    /// Устанавливает контроллер игры не основе анимации
    /// </summary>
    public void SetBaseAnimatorController()
    {
        m_Animator.runtimeAnimatorController = m_BaseAnimatorController;
        HideWonEffect();
    }

    // ==============================
    /// <summary>
    /// Возвращает иконку символа для бонусной игры
    /// </summary>
    /// <returns>Иконка символа для бонусной игры</returns>
    public Sprite GetBonusIconOnReeel()
    {
        return BonusIconOnReeel;
    }
    // ==============================
    /// <summary>
    /// Возвращает иконку символа для бонусной игры, когда символ в линии выигрыша
    /// </summary>
    /// <returns>Иконка символа для бонусной игры, когда символ в линии выигрыша</returns>
    public Sprite GetBonusWinIconOnReeel()
    {
        return BonusWinIconOnReeel;
    }

    // ==============================
    /// <summary>
    /// Возвращает иконку символа для индикации на панели
    /// </summary>
    /// <returns>Иконка символа для индикации на панели</returns>
    public Sprite GetBonusIconOnHUD()
    {
        return BonusIconOnHUD;
    }

    // ==============================
    /// <summary>
    /// Возвращает информацию о выигрышых для каждой линии
    /// </summary>
    /// <returns>Информация о выигрышых для каждой линии</returns>
    public override CPayData[] GetPayData()
    {
        return PayData;
    }

    // ==============================
    /// <summary>
    /// Возвращает размер выигрыша для данного размера линии
    /// </summary>
    /// <param name="_Count">Размер линии</param>
    /// <returns>Размер выигрыша для данного размера линии</returns>
    public int GetCost(int _Count)
    {
        int Result = -1;
        foreach (CPayData PayData in PayData)
        {
            if (PayData.Count == _Count)
                return PayData.Cost;
        }
        return Result;
    }

    // ==============================
    /// <summary>
    /// Возвращает минимальный размер выигрыша для данного символа
    /// </summary>
    /// <returns>Минимальный размер выигрыша</returns>
    public int GetMinSize()
    {
        int MinSize = m_SlotMachine.GetReelsCount();
        foreach (CPayData PayData in PayData)
        {
            if (PayData.Count < MinSize)
                MinSize = PayData.Count;
        }
        return MinSize;
    }

    // ==============================
    /// <summary>
    /// Устанавливает обычный цвет
    /// </summary>
    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    // ==============================
    /// <summary>
    /// Устанавливает тёмный цвет
    /// </summary>
    public void SetDarkColor()
    {
        Color NewColor = m_BaseColor;
        NewColor.r /= 2;
        NewColor.g /= 2;
        NewColor.b /= 2;
        GetComponent<SpriteRenderer>().color = NewColor;
        m_LastCadrSpriteRenderer.color = NewColor;
    }

    // ==============================
    /// <summary>
    /// Устанавливает материал, заданный в шейдере
    /// </summary>
    public void SetGrayScaleMode()
    {
        GetComponent<SpriteRenderer>().material = GrayScaleMaterial;
    }

    // ==============================
    /// <summary>
    /// Устанавливает стандартный материал
    /// </summary>
    public void SetDefaultMode()
    {
        GetComponent<SpriteRenderer>().material = DefaultMaterial;
    }

    // ==============================
    /// <summary>
    /// Обновляет состояние элемента
    /// </summary>
    void Update()
    {
		if (!m_IsScrollingActive)
			return;
        switch (m_ScrollType)
        {
            case ScrollType.SCROLL_DOWN:
                // увеличиваем задержку задержку остановки символа
                m_ScrollDelay -= Time.deltaTime;
                if (m_ScrollDelay <= 0)
                {
                    // увеличиваем время остановки автомата
                    m_ScrollTime += Time.deltaTime;
                    // если процесс остновки ещё не окончен, то продолжаем изменять положение автомата
                    if (m_ScrollTime < m_MaxScrollTime)
                    {
                        // расчитываем величину смещения
                        float Shift = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                        // перемещаем символ на расчитанное расстояние
                        transform.position += Vector3.down * Shift;
                        // расчитываем смещение, в случае, если символ должен выйти за границу пайплайна
                        float Delta = transform.position.y - m_FinishPositionY;
                        // делаем циклическое смещение символа, в случае, если он выходит за границу пайплайна
                        if (Delta < 0)
                            transform.position = new Vector3(transform.position.x, m_StartPositionY + Delta, transform.position.z);
                        // увеличиваем всё расстояние смещения
                        m_ShiftedDistance += Shift;
                        // если всё ещё активна рандоминизация символов, а сколько уже сдвинулся символ, что он прошёл через весь пайплайн
                        if (m_CanRandomize && Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight) == m_ShiftedCellsToRamdomized)
                            // пошла рандоминизация символов, так производим необходимый сдвиг
                            MoveOn(m_RandomIndex);
                    }
                    // иначе (прекращаем процесс остановки символа)
                    else
                    {
                        if (m_CanRandomize)
                        {
                            MoveOn(m_RandomIndex);
                        }
                        // расчитываем величина смещения символа на верх линии (чтобы символ после прыжка попал ровно в ячейку 0)
                        m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
                        // прекращаем остановку символа 
                        m_ScrollType = ScrollType.SCROLL_UP;
                        // сообщаем проекту о том, что процесс остановки автомата завершён - можно завершить вращение барабана
                        int Index = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                        m_SlotMachine.OnSymbolFinished(m_ReelIndex, Index, this);
                    }
                }
                    break;
            case ScrollType.SCROLL_UP:
                // если ещё не в целевой точке, то продолжаем символы к целевой точке
                if (transform.position.y < m_TargetCellPosY)
                    transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                // иначе (процесс вращения прекратился)
                else
                {
                    // выставяем символ в целевую точку
                    transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                    // довершаем остановку автомата
                    m_IsScrollingActive = false;
                    // сообщаем проекту о том, что процесс остановки автомата завершён - можно завершить вращение барабана
                    int Index = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                    m_SlotMachine.OnSymbolStopped(m_ReelIndex, Index, this);
                }
                break;
        }
        CheckVisibleState();
    }

    // ==============================
    /// <summary>
    /// Проверка видимости символа на сцене
    /// </summary>
    private void CheckVisibleState()
    {
        float UpBorder = (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2f;
        float LowoerBorder = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2f;
        m_IsVisible = transform.position.y <= UpBorder && transform.position.y >= LowoerBorder;
        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }

    // ==============================
    /// <summary>
    /// Возвращает признак, что данный символ является подстановочным
    /// </summary>
    /// <returns>Признак, что данный символ является подстановочным</returns>
    public override bool IsWild()
    {
        return Type == ESymbolTypeAncientArk.ST_WILD;
    }

    // ==============================
    /// <summary>
    /// Возвращает признак, что данный символ является узкоспециализированым подстановочным
    /// </summary>
    /// <returns>Признак, что данный символ является узкоспециализированым подстановочным</returns>
    public override bool IsScatter()
    {
        return Type == ESymbolTypeAncientArk.ST_WILD;
    }
}
