/*
 * Drives one reel symbol of the Magic Kingdom machine through a spin. After a start delay the
 * symbol slides down on a sine-shaped speed curve and wraps from the bottom bound back to the top.
 * Once per spin it jumps by a random number of cells, then eases back up to the nearest cell
 * boundary and reports to the slot machine. Init must run first, since it caches the animator,
 * cell height, wrap bounds and colours that the other methods use. StartSpin arms the scroll that
 * Update advances each frame, and СontinueSpin and StopSpin only change its timing during the
 * downward phase.
 */
using UnityEngine;

public class CSymbolMagicKingdom : CSymbolBase
{
    private enum ScrollType
    {
        SCROLL_DOWN,
        SCROLL_UP
    }

    public string Prefix;
    public ESymbolTypeMagicKingdom Type;
    public CPayData[] PayData;
    
    public Sprite BonusIconOnReeel;
    public Sprite BonusIconOnHUD;

    public Material DefaultMaterial;
    public Material GrayScaleMaterial;

    public GameObject LastCadr;

    private float m_ScrollSpeed; // Скорость скролла символа
    private float m_MaxScrollTime; // Максимальное время скролла
    private float m_ScrollTime; // Время скролла символа
    private float m_ScrollDelay; // Задержка скролла символа
    private bool m_IsScrollingActive; // Флажок активности скролла
    private ScrollType m_ScrollType; // Тип скролла символа
    private float m_CellHeight; // Высота ячейки
    private float m_TargetCellPosY; // Координата Y, в которой символ должен остановиться
    private CSlotMachineMagicKingdom m_SlotMachine; // Ссылка на слот-машину
    private int m_ReelIndex; // Индекс барабана, на котором находится символ
    private float m_StartPositionY; // Стартовая позиция символа
    private float m_FinishPositionY; // Финишная позиция символа
    private Animator m_Animator; // Аниматор символа
    /// <summary>
    /// Z coordinate that SetPosition gives every symbol.
    /// </summary>
    private float BaseOrder = 1000;
    private RuntimeAnimatorController m_BaseAnimatorController;
    /// <summary>
    /// Measured in units per second during SCROLL_UP; unlike the downward step, it is not
    /// multiplied by targetFrameRate.
    /// </summary>
    private float m_ReversScrollSpeed = 2.5f; /// Скорость обратного скролла
    /// <summary>
    /// Total distance moved down in the current spin, counted in cells against
    /// m_ShiftedCellsToRamdomized.
    /// </summary>
    private float m_ShiftedDistance;
    private int m_RandomIndex;
    /// <summary>
    /// Number of cells after which Update applies MoveOn(m_RandomIndex) during the downward scroll.
    /// </summary>
    private int m_ShiftedCellsToRamdomized = 20;
    /// <summary>
    /// Keeps the random jump to once per spin: StartSpin sets it, and the first MoveOn from Update
    /// clears it.
    /// </summary>
    private bool m_CanRandomize;
    private Color m_BaseColor;
    private SpriteRenderer m_LastCadrSpriteRenderer;
    /// <summary>
    /// Animator state that HideWonEffect replays: "Base" normally, "Bonus" after
    /// SetBonusAnimatorController, and back to "Base" on MoveOn.
    /// </summary>
    private string m_StateName = "Base";
    private bool m_IsVisible;

    /// <summary>
    /// The two Y bounds set the wrap range: a symbol that falls some distance below
    /// _FinishPositionY reappears the same distance below _StartPositionY. LastCadr must be
    /// assigned, because its renderer is cached here.
    /// </summary>
    public void Init(CSlotMachineMagicKingdom _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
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

    // Запустить скролл символа
	public void StartSpin(float _MaxScrollTime, float _ScrollSpeed, float _ScrollDelay, int _RandomIndex)
    {   
        // Returning the animator to its rest state first clears any win animation left from the
        // previous spin.
        HideWonEffect();
        m_IsScrollingActive = true;
        m_MaxScrollTime = _MaxScrollTime;
        m_ScrollDelay = _ScrollDelay;
        m_ScrollSpeed = _ScrollSpeed;
        // Scroll time and shifted distance restart at zero, so the sine curve and the random-jump
        // counter both begin afresh.
        m_ScrollTime = 0;
        m_ScrollType = ScrollType.SCROLL_DOWN;
        m_RandomIndex = _RandomIndex;
        m_ShiftedDistance = 0;
        m_CanRandomize = true;
    }
	
    // Продолжить скролл символа
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        // After a symbol switches to SCROLL_UP, extending the spin has no effect until the next
        // StartSpin, because only StartSpin resets the type.
        if (m_ScrollType != ScrollType.SCROLL_DOWN)
            return;
        
        // Adding to the maximum time also stretches the sine curve, so the symbol slows down over
        // a longer span.
        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }

    // Остановить скролл символа
    public void StopSpin()
    {
        if (m_ScrollType != ScrollType.SCROLL_DOWN)
            return;

        // Jumping to 90% of the time puts the sine speed curve on its falling tail, so the symbol
        // decelerates and finishes within the remaining tenth.
        m_ScrollTime = m_MaxScrollTime * 0.9f;
    }

    // Сдвинуть символ на _Index ячеек
    public void MoveOn(int _Index)
    {
        // The shift is reduced modulo the wrap range, and C# % keeps the dividend's sign, so a
        // positive _Index gives a downward shift of less than one full range. Example: cell 1,
        // bounds 5 and -5, _Index 3, y -4: the shift is -3, giving y -7, which is at or below -5,
        // so it wraps to 5 + (-7) - (-5) = 3.
        float yShift = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);
        float yCorrect = transform.position.y + yShift;
        if (yCorrect <= m_FinishPositionY)
            yCorrect = m_StartPositionY + yCorrect - m_FinishPositionY;
        else if (yCorrect >= m_StartPositionY)
            yCorrect = m_FinishPositionY + yCorrect - m_StartPositionY;

        transform.position = new Vector3(transform.position.x, yCorrect, transform.position.z);

        // Visibility is rechecked at once, because the jump can move the symbol into or out of the
        // visible band.
        CheckVisibleState();

        // After the jump the symbol goes back to its default material, base controller and Base
        // state.
        SetDefaultMode();
        SetBaseAnimatorController();
        m_StateName = "Base";
        HideWonEffect();
    }

    // Установить позицию символа
    public void SetPosition(Vector2 _Position)
    {
        // Z is always forced to BaseOrder, whatever Z the symbol had before.
        transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);
        CheckVisibleState();
    }

    // Показать эффект выигрыша
    public void ShowWonEffect(EWonType _WonType)
    {
        SetDefaultMode();
        // Plays the BaseWon state of whichever controller is currently assigned, after restoring
        // the default material.
        string anim = "Base" + "Won";
        m_Animator.PlayInFixedTime(anim);
    }

    // Скрыть эффект выигрыша
    public void HideWonEffect()
    {
        m_Animator.PlayInFixedTime(m_StateName);
    }

    // Получить тип символа
    public ESymbolTypeMagicKingdom GetSymbolType()
    {
        return Type;
    }

    // Получить индекс символа на барабане
    public int GetIndexOnReel()
    {
        // Maps the Y position to a cell number. With cell height 1, y 0 gives 1, y -1 gives 0, and
        // y 0.3 rounds up to 2.
        int indexOnReel = Mathf.CeilToInt(transform.position.y / m_CellHeight) + 1;
        return indexOnReel;
    }

    // Получить аниматор контроллер
    public RuntimeAnimatorController GetAnimatorController()
    {
        return m_BaseAnimatorController;
    }

    // Установить аниматор контроллер
    public void SetBonusAnimatorController(RuntimeAnimatorController _BonusAnimatorController)
    {
        m_Animator.runtimeAnimatorController = _BonusAnimatorController;
        m_StateName = "Bonus";
        HideWonEffect();
    }

    // Установить базовый аниматор контроллер
    public void SetBaseAnimatorController()
    {
        m_Animator.runtimeAnimatorController = m_BaseAnimatorController;
        HideWonEffect();
    }

    // Получить спрайт для бонусного барабана
    public Sprite GetBonusIconOnReeel()
    {
        return BonusIconOnReeel;
    }

    // Получить спрайт для HUD
    public Sprite GetBonusIconOnHUD()
    {
        return BonusIconOnHUD;
    }

    // Получить информацию о выплатах
    public override CPayData[] GetPayData()
    {
        return PayData;
    }

    // Получить оплату по количеству символов
    public int GetCost(int _Count)
    {
        // Returns -1 when no pay entry has exactly _Count symbols; otherwise the first matching
        // entry wins.
        int res = -1;
        foreach (CPayData item in PayData)
        {
            if (item.Count == _Count)
                return item.Cost;
        }

        return res;
    }

    // Получить минимальный выигрыш
    public int GetMinSize()
    {
        // Starts from the reel count and lowers it to the smallest Count listed, so an empty
        // PayData yields the reel count.
        int minSize = m_SlotMachine.GetReelsCount();
        foreach (CPayData item in PayData)
        {
            if (item.Count < minSize)
                minSize = item.Count;
        }

        return minSize;
    }

    // Установить базовый цвет символа
    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    // Установить темный цвет символа
    public void SetDarkColor()
    {
        // Halving always starts from the cached base colour, so repeated calls do not darken
        // further; alpha stays unchanged.
        Color color = m_BaseColor;
        color.r /= 2;
        color.g /= 2;
        color.b /= 2;
        GetComponent<SpriteRenderer>().color = color;
        m_LastCadrSpriteRenderer.color = color;
    }

    public void SetGrayScaleMode()
    {
    }

    // Установить обычный вид символа
    public void SetDefaultMode()
    {
        GetComponent<SpriteRenderer>().material = DefaultMaterial;
    }

    /// <summary>
    /// Runs only while scrolling is active: StartSpin enables it, and the end of the SCROLL_UP
    /// phase disables it.
    /// </summary>
    private void Update()
    {
        if (!m_IsScrollingActive)
            return;

        switch (m_ScrollType)
        {
            case ScrollType.SCROLL_DOWN:
                // The start delay is used up before any movement begins, so callers can stagger
                // symbols or reels.
                m_ScrollDelay -= Time.deltaTime;
                if (m_ScrollDelay > 0)
                    break;

                m_ScrollTime += Time.deltaTime;
                if (m_ScrollTime < m_MaxScrollTime)
                {
                    // Speed follows half a sine wave over the scroll time: zero at the start, peak
                    // at the midpoint, zero again at the end. Example: speed 0.2, targetFrameRate
                    // 60 and deltaTime 1/60 give a move of 0.2 units in a frame at the midpoint.
                    float shiftStep = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                    transform.position += Vector3.down * shiftStep;

                    // A symbol that passes the bottom bound is moved to the top, keeping its
                    // overshoot.
                    float yCorrect = transform.position.y - m_FinishPositionY;
                    if (yCorrect < 0)
                        transform.position = new Vector3(transform.position.x, m_StartPositionY + yCorrect, transform.position.z);

                    m_ShiftedDistance += shiftStep;
                    // CeilToInt counts started cells, so the jump fires in the frame in which the
                    // shifted distance passes 19 cells, and at most once per spin.
                    if(m_CanRandomize && Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight) == m_ShiftedCellsToRamdomized)
                    {
                        MoveOn(m_RandomIndex);
                        m_CanRandomize = false;
                    }
                }
                else
                {
                    // A spin too short to reach the cell threshold still gets its random jump
                    // here, before the stop position is chosen.
                    if(m_CanRandomize)
                    {
                        MoveOn(m_RandomIndex);
                        m_CanRandomize = false;
                    }
                    // Rounds up to the cell boundary at or above the symbol, so the symbol then
                    // moves back upward. Example: cell 1 and y -1.3 give a target of -1.
                    m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
                    m_ScrollType = ScrollType.SCROLL_UP;

                    // OnSymbolFinished is sent when the downward phase ends, before the move back
                    // up; OnSymbolStopped follows once the target is reached.
                    int indexOnReel = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                    m_SlotMachine.OnSymbolFinished(m_ReelIndex, indexOnReel, this);
                }
                break;

            case ScrollType.SCROLL_UP:
                if (transform.position.y < m_TargetCellPosY)
                {
                    transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                }
                else
                {
                    // Snapping removes the overshoot of the last upward step, so the symbol rests
                    // exactly on the cell.
                    transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                    m_IsScrollingActive = false;

                    int indexOnReel = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                    m_SlotMachine.OnSymbolStopped(m_ReelIndex, indexOnReel, this);
                }
                break;
        }

        // Checked on every active frame, so symbols that wrap or scroll past the band are hidden.
        CheckVisibleState();
    }

    private void CheckVisibleState()
    {
        // The visible band is centred on Y 0 and is SymbolsCount + 1 cells tall. Example: 3
        // symbols with cell height 1 give the range -2 to 2, inclusive.
        float upPosY = ((float)CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2;
        float downPosY = -((float)CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2;
        m_IsVisible = transform.position.y <= upPosY && transform.position.y >= downPosY;
        // Outside the band, both sprite renderers and the animator are switched off.
        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }

    public override bool IsWild()
    {
        return Type == ESymbolTypeMagicKingdom.ST_WILD;
    }

    public override bool IsScatter()
    {
        return Type == ESymbolTypeMagicKingdom.ST_SCATTER;
    }
}
