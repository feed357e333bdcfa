/*
 * Drives one reel symbol that scrolls itself. StartSpin arms the state, and Update then moves the
 * symbol down on a sine speed curve, wrapping it from the finish height back to the start height.
 * It also jumps the symbol once by MoveOn(random index) so the reel lands on a new result. When
 * the scroll time runs out, it picks the next cell boundary above, reports OnSymbolFinished, eases
 * up to that boundary and reports OnSymbolStopped. The rest handles won animations, tint,
 * pay-table lookups and hiding the symbol outside the visible window; Init must run before any of
 * it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CSymbolPharaohsGold : CSymbolBase
{
    public string Prefix;
    public ESymbolTypePharaohsGold Type;
    public CPayData[] PayData;
    public Sprite BonusIconOnReeel;
    public Sprite BonusIconOnHUD;
    public Material DefaultMaterial;
    public Material GrayScaleMaterial;

    // Анимация для последних кадров
    public GameObject LastCadr;

    // Параметры прокрутки
    private float m_ScrollSpeed;
    private float m_MaxScrollTime;
    private float m_ScrollTime;
    private float m_ScrollDelay;

    private bool m_IsScrollingActive;

    // Возвращения элемента назад на место
    enum ScrollType
    {
        SCROLL_DOWN,
        SCROLL_UP
    }
    ScrollType m_ScrollType;

    // Высота иконки
    private float m_CellHeight;

    // Финишная позиция
    private float m_TargetCellPosY;

    // Слот
    private CSlotMachinePharaohsGold m_SlotMachine;
    // Индекс барабана
    private int m_ReelIndex;
    // Начальная позиция
    private float m_StartPositionY;
    // Конечная позиция
    private float m_FinishPositionY;

    // Аниматор
    private Animator m_Animator;
    // Базовый
    private RuntimeAnimatorController m_BaseAnimatorController;

    // На сколько сдвинулся элемент
    private float m_ShiftedDistance;

    /// <summary>
    /// Used as the z coordinate by SetPosition.
    /// </summary>
    private float BaseOrder = 1000f;
    /// <summary>
    /// Upward speed, in units per second, of the final bounce to the cell boundary.
    /// </summary>
    private float m_ReversScrollSpeed = 2.5f;

    // Значение рандома
    int m_RandomIndex;
    /// <summary>
    /// Cells of travel after which the random jump is applied during scrolling.
    /// </summary>
    private int m_ShiftedCellsToRamdomized = 20;
    private bool m_CanRandomize;

    /// <summary>
    /// Animator state replayed by HideWonEffect: "Base", or "Bonus" after a bonus controller is
    /// set.
    /// </summary>
    private string m_StateName = "Base";

    Color m_BaseColor;
    SpriteRenderer m_LastCadrSpriteRenderer;
    private bool m_IsVisible;

    public void Init(CSlotMachinePharaohsGold _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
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
    /// Resets the scroll state for a new spin: downward phase, zero elapsed time and distance, and
    /// one pending random jump. After this the symbol moves only from Update.
    /// </summary>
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
    /// Acts only while still scrolling down: adds time to the run and changes the speed.
    /// </summary>
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        if (m_ScrollType != ScrollType.SCROLL_DOWN)
            return;
        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }

    /// <summary>
    /// Jumps elapsed time to 90% of the run so only the slow tail of the sine curve remains; for
    /// example, a 2 s run continues from 1.8 s.
    /// </summary>
    public void StopSpin()
    {
        if (m_ScrollType == ScrollType.SCROLL_DOWN)
            m_ScrollTime = m_MaxScrollTime * 0.9f;
    }

    /// <summary>
    /// Shifts the symbol _Index cells down within the loop between the finish and start heights,
    /// and resets it to the base material, controller and animation state.
    /// </summary>
    public void MoveOn(int _Index)
    {
        // The C# remainder keeps the sign of the dividend, so the shift lies in (-loop, 0].
        // Example: with start 4, finish -3, cell 1 and index 10, delta is -3; from y -1 that gives
        // -4, below finish, so it wraps to 4-4+3 = 3.
        float _Delta = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);
        float _NewPos = transform.position.y + _Delta;
        if (_NewPos <= m_FinishPositionY)
            _NewPos = m_StartPositionY + _NewPos - m_FinishPositionY;
        else if (_NewPos >= m_StartPositionY)
            _NewPos = m_FinishPositionY + _NewPos - m_StartPositionY;

        transform.position = new Vector3(transform.position.x, _NewPos, transform.position.z);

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

    /// <summary>
    /// Puts back the default material and plays the BaseWon state.
    /// </summary>
    public void ShowWonEffect(EWonType _WonType)
    {
        SetDefaultMode();

        // Определяем название состояния
        string _StateName = "BaseWon";

        // Включаем анимацию
        m_Animator.PlayInFixedTime(_StateName);
    }

    public void HideWonEffect()
    {
        m_Animator.PlayInFixedTime(m_StateName);
    }

    // Методы получения данных и свойств

    public ESymbolTypePharaohsGold GetSymbolType()
    {
        return Type;
    }

    /// <summary>
    /// Same rounding as Update: the ceiling of the height in cells plus one, e.g. y = 0 gives 1 and
    /// y = 2 cells gives 3.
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
    /// The first pay entry with exactly that count wins; -1 means there is no such entry.
    /// </summary>
    public int GetCost(int _Count)
    {
        int _ResultCost = -1;

        foreach (var _PayData in PayData)
            if (_PayData.Count == _Count)
                return _PayData.Cost;

        return _ResultCost;
    }

    /// <summary>
    /// Smallest Count in PayData, capped at the reel count; an empty PayData gives the reel count.
    /// </summary>
    public int GetMinSize()
    {
        int _ResultSize = m_SlotMachine.GetReelsCount();
        foreach (var _PayData in PayData)
            if (_PayData.Count < _ResultSize)
                _ResultSize = _PayData.Count;

        return _ResultSize;
    }

    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    /// <summary>
    /// Halves the RGB of the stored base colour, not the current one, so repeated calls do not
    /// darken further; alpha is kept.
    /// </summary>
    public void SetDarkColor()
    {
        Color _Color = m_BaseColor;
        _Color.r /= 2f;
        _Color.g /= 2f;
        _Color.b /= 2f;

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

    /// <summary>
    /// One step of the scroll state machine per frame; visibility is rechecked at the end of every
    /// active frame.
    /// </summary>
    private void Update()
    {
        if (!m_IsScrollingActive)
            return;

        switch (m_ScrollType)
        {
            case ScrollType.SCROLL_DOWN:
                {
                    // Each symbol waits out its own start delay before scroll time starts
                    // counting.
                    m_ScrollDelay -= Time.deltaTime;
                    if (m_ScrollDelay > 0f)
                        break;
                    
                    m_ScrollTime += Time.deltaTime;
                    if (m_ScrollTime < m_MaxScrollTime)
                    {
                        // The speed factor sin(pi*t/T) is 0 at the start and end and 1 mid-run,
                        // e.g. at t = 1 of T = 2. Multiplying by deltaTime*targetFrameRate makes a
                        // full-speed frame at the target rate move m_ScrollSpeed units.
                        float _Offset = Mathf.Sin(m_ScrollTime * Mathf.PI / m_MaxScrollTime) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                        transform.position += Vector3.down * _Offset;
                        float _DeltaY = transform.position.y - m_FinishPositionY;
                        // Wraps from below the finish height to the top while keeping the
                        // overshoot: with start 4 and finish -3, y -3.2 becomes 3.8.
                        if (_DeltaY < 0.0f)
                        {
                            transform.position = new Vector3(transform.position.x, m_StartPositionY + _DeltaY, transform.position.z);
                        }
                        m_ShiftedDistance += _Offset;
                        // The ceiling equals 20 only while the shifted distance is in (19, 20]
                        // cells; if one frame skips that window, the jump is applied in the else
                        // branch instead.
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
                        // Next cell boundary at or above the position, e.g. y 1.3 with cell 1
                        // gives 2, so the bounce always goes up.
                        m_TargetCellPosY = (Mathf.CeilToInt(transform.position.y / m_CellHeight)) * m_CellHeight;
                        m_ScrollType = ScrollType.SCROLL_UP;

                        // Вычислим индекс в барабане
                        int _IndexOnReel = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1; // +1 так как нумерация начинается 1, а не с 0
                        // Reported when the bounce begins, already carrying the index of the
                        // target cell.
                        m_SlotMachine.OnSymbolFinished(m_ReelIndex, _IndexOnReel, this);
                    }
                } break;
            case ScrollType.SCROLL_UP:
                {
                    // Moves at a fixed rate and then snaps exactly to the target, which removes
                    // any overshoot from the last frame.
                    if (transform.position.y < m_TargetCellPosY)
                        transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                    else
                    {
                        transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                        m_IsScrollingActive = false;

                        // Вычислим индекс в барабане
                        int _IndexOnReel = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1; // +1 так как нумерация начинается 1, а не с 0
                        m_SlotMachine.OnSymbolStopped(m_ReelIndex, _IndexOnReel, this);
                    }
                } break;
        }

        CheckVisibleState();
    }

    /// <summary>
    /// Visible only within ±(SymbolsCount+1)/2 cells of y = 0, e.g. ±2 cells for 3 rows; the
    /// renderers and the Animator are toggled together.
    /// </summary>
    private void CheckVisibleState()
    {
        //Проверяем показывать элемент или нет
        float _MaxPositionY = (CSlotMachinePharaohsGold.SymbolsCount + 1) * m_CellHeight / 2;
        float _MinPositionY = -(CSlotMachinePharaohsGold.SymbolsCount + 1) * m_CellHeight / 2;

        m_IsVisible = transform.position.y <= _MaxPositionY && transform.position.y >= _MinPositionY;
        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;

        GetComponent<Animator>().enabled = m_IsVisible;
    }

    override public bool IsWild()
    {
        return Type == ESymbolTypePharaohsGold.ST_WILD;
    }

    override public bool IsScatter()
    {
        return Type == ESymbolTypePharaohsGold.ST_SCATTER;
    }
}
