/*
 * Moves one Dolphin reel symbol through a spin and holds the data the slot machine reads about it.
 * Init stores the reel's wrap bounds and cell height, and StartSpin arms a scroll that Update
 * advances every frame. In the down phase the symbol falls at a sine-shaped speed and wraps from
 * the finish bound back to the start bound. After about twenty cells it jumps by a random offset
 * through MoveOn. When time runs out it picks a cell boundary above it and reports
 * OnSymbolFinished, then rises to that boundary in the up phase and reports OnSymbolStopped.
 */
using UnityEngine;

public class CSymbolDolphinAndPearlsDeluxe : CSymbolBase
{

    /// <summary>
    /// Down is the timed main spin; up is the short settle that lifts the symbol onto a cell
    /// boundary after the down phase ends.
    /// </summary>
    private enum ScrollType : int
    {
        SCROLL_DOWN = 0,
        SCROLL_UP = 1
    };

    public string Prefix;
    public ESymbolTypeDolphinAndPearlsDeluxe Type;
    public CPayData[] PayData;
    public Sprite BonusIconOnReeel;
    public Sprite BonusIconOnHUD;

    public Material DefaultMaterial;
    public Material GrayScaleMaterial;

    public GameObject LastCadr; //Последний кадр, накладывается на последний кадр анимации

    /// <summary>
    /// Used as the z coordinate in SetPosition, replacing whatever z the symbol had before.
    /// </summary>
    private float BaseOrder = 1000.0f;      //Базовый Order для всех спрайтов

    private float m_ScrollSpeed;            //Текущая скорость прокрутки символа ограничивается синусоидой
    private float m_ReversScrollSpeed = 2.5f;     //Скорость обратной прокрутки символа, с помощью рееля спина
    private int m_ShiftedCellsToRamdomized = 20;  //Значение смещения(в количество символов на барабане) для рандомизации расклада

    private float m_MaxScrollTime;          //Максимальное время скролла исходя из скорости, ограничивается синусоидой
    private float m_ScrollTime;             //Текущее время прокрутки символа
    private float m_ScrollDelay;            //Скролл по цепочке. [0] - 0 секунд, [1] - 0.25 секунд после [0], [2] - 0.5 после [1] и т.д
    private bool m_IsScrollingActive;       //Проверка активности скролла
    private ScrollType m_ScrollType;
    private float m_CellHeight;             //Высота символа (ширина одинакова)
    /// <summary>
    /// Set when the down phase ends: the current y rounded up to a whole multiple of the cell
    /// height.
    /// </summary>
    private float m_TargetCellPosY;         //У символа расположенного в первом ряду - 1
    private CSlotMachineDolphinAndPearlsDeluxe m_SlotMachine;                //Ссылка на барабан, причастный к символу
    private int m_ReelIndex;                //Порядковый номер барабана [нумерацию начинаем с 1]

    /// <summary>
    /// The wrap bounds: start lies above finish, so start minus finish is the length of one loop of
    /// the reel.
    /// </summary>
    private float m_StartPositionY;
    private float m_FinishPositionY;

    private Animator m_Animator;                            //Ссылка на аниматор
    private RuntimeAnimatorController m_BaseAnimatorController;                  //Базовый аниматор из префаба
    private string m_StateName = "Base";                    //Базовый стейт аниматора
    private float m_ShiftedDistance;                        //Дистанция смещения символа в начале крута
    private int m_RandomIndex;                              //Индекс символа, появляющийся после скролла в 20 символов, для рандоимзации ответа
    private bool m_CanRandomize;                            //Возможна ли рандомизация
    private Color m_BaseColor;                              //Цвет символа после перезарядки
    private SpriteRenderer m_LastCadrSpriteRenderer;

    private bool m_IsVisible;           //Нужен для отключения Spriterender и Animator

    /// <summary>
    /// Must run before StartSpin or SetPosition, because CheckVisibleState and the tint methods use
    /// the cached cell height and the LastCadr renderer. The base colour and base controller are
    /// captured here so later tinting and bonus swaps can be undone.
    /// </summary>
    public void Init(CSlotMachineDolphinAndPearlsDeluxe _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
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
    /// Replays the current animator state to clear any win animation, then resets time, shifted
    /// distance and the randomize flag, so each spin jumps by _RandomIndex once.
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
    /// Has effect only in the down phase; once the symbol has started settling, extra time is
    /// ignored.
    /// </summary>
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        if (m_ScrollType != ScrollType.SCROLL_DOWN)
        {
            return;
        }
        // Stretching the max time also stretches the sine curve. With time 1 of max 2 the symbol
        // is at peak speed; with max raised to 4 the ratio is 0.25 and speed falls to sin(pi/4),
        // about 0.71 of peak.
        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }

    public void StopSpin()
    {
        if (m_ScrollType == ScrollType.SCROLL_DOWN)
        {
            // Jumps time to 90% of the maximum so only the slow tail of the sine curve is left,
            // e.g. max 3 s gives 2.7 s and leaves 0.3 s of scrolling.
            m_ScrollTime = m_MaxScrollTime * 0.9f;
        }
    }

    /// <summary>
    /// Shifts the symbol down by _Index cells, wrapped into the loop, then resets it to base look.
    /// Example: cell 1, start 3, finish -2, span 5, index 7 gives -7 % 5 = -2; from y = -1 that is
    /// -3, which is at or below -2 and wraps to 3 - 3 + 2 = 2.
    /// </summary>
    public void MoveOn(int _Index)
    {
        // C# remainder keeps the sign of the dividend, so a positive index gives a shift between
        // minus one span and zero, and a single wrap below is enough.
        float RelativePosY = (-_Index * m_CellHeight) % (m_StartPositionY - m_FinishPositionY);
        float AbsolutPosY = transform.position.y + RelativePosY;

        if (AbsolutPosY <= m_FinishPositionY)
        {
            AbsolutPosY = m_StartPositionY + AbsolutPosY - m_FinishPositionY;
        }
        else if (AbsolutPosY >= m_StartPositionY)
        {
            AbsolutPosY = m_FinishPositionY + AbsolutPosY - m_StartPositionY;
        }

        transform.position = new Vector3(transform.position.x, AbsolutPosY, transform.position.z);
        CheckVisibleState();
        SetDefaultMode();
        SetBaseAnimatorController();
        // Reset after the controller swap so the final HideWonEffect plays Base on the base
        // controller rather than a Bonus state left from before.
        m_StateName = "Base";
        HideWonEffect();
    }

    public void SetPosition(Vector2 _Position)
    {
        transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);
        CheckVisibleState();
    }

    /// <summary>
    /// Restores the default material, then plays the BaseWon state from its start.
    /// </summary>
    public void ShowWonEffect(EWonType _WonType)
    {
        SetDefaultMode();
        string EffectName = "BaseWon";
        m_Animator.PlayInFixedTime(EffectName);
    }

    /// <summary>
    /// Replays whichever state name is current, Base or Bonus, from its start.
    /// </summary>
    public void HideWonEffect()
    {
        m_Animator.PlayInFixedTime(m_StateName);
    }

    public ESymbolTypeDolphinAndPearlsDeluxe GetSymbolType()
    {
        return Type;
    }

    /// <summary>
    /// Converts y to a row number as ceil(y / cell) + 1, e.g. with cell 1: y = 0 gives 1, y = 0.3
    /// gives 2, y = -1 gives 0.
    /// </summary>
    public int GetIndexOnReel()
    {
        return Mathf.CeilToInt( transform.position.y / m_CellHeight) + 1;
    }

    public RuntimeAnimatorController GetAnimatorController()
    {
        return m_BaseAnimatorController;
    }

    /// <summary>
    /// The state stays Bonus, even after SetBaseAnimatorController, until MoveOn resets it to Base.
    /// </summary>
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
    /// Returns the cost of the first PayData entry whose Count matches exactly, or -1 when none
    /// does.
    /// </summary>
    public int GetCost(int _Count)
    {
        int Cost = -1;
        foreach (CPayData PD in PayData)
        {
            if (PD.Count == _Count)
            {
                return PD.Cost;
            }
        }
        
        return Cost;
    }

    /// <summary>
    /// Smallest Count in PayData, capped at the reel count; with empty PayData the reel count is
    /// returned.
    /// </summary>
    public int GetMinSize()
    {
        int Min = m_SlotMachine.GetReelsCount();
        foreach (CPayData PD in PayData)
        {
            if (PD.Count < Min)
            {
                Min = PD.Count;
            }
        }
        return Min;
    }

    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    /// <summary>
    /// Halves red, green and blue but keeps alpha; it starts from the stored base colour, so
    /// repeated calls don't darken further.
    /// </summary>
    public void SetDarkColor()
    {
        Color DarkColor = m_BaseColor;
        DarkColor.r /= 2.0f;
        DarkColor.g /= 2.0f;
        DarkColor.b /= 2.0f;
        GetComponent<SpriteRenderer>().color = DarkColor;
        m_LastCadrSpriteRenderer.color = DarkColor;
    }

    public void SetGrayScaleMode()
    {
    }

    public void SetDefaultMode()
    {
        GetComponent<SpriteRenderer>().material = DefaultMaterial;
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
                // The start delay counts down before scroll time advances, which staggers the
                // symbols.
                m_ScrollDelay -= Time.deltaTime;
                if (m_ScrollDelay > 0)
                {
                    break;
                }

                m_ScrollTime += Time.deltaTime;

                if (m_ScrollTime < m_MaxScrollTime)
                {
                    // Speed follows sin(pi * t / T), zero at the ends and peak at half time.
                    // Multiplying deltaTime by the target frame rate makes the step per frame
                    // equal m_ScrollSpeed at that rate, e.g. speed 0.1, rate 60, dt 1/60 at half
                    // time gives 0.1 units.
                    float DeltaDistance = Mathf.Sin((m_ScrollTime) / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                    transform.position += Vector3.down * DeltaDistance;
                    float FixedDelta = transform.position.y - m_FinishPositionY;

                    // On falling below the finish bound, the overshoot is carried over to the
                    // start bound so the spacing between symbols is kept.
                    if (FixedDelta < 0)
                    {
                        transform.position = new Vector3(transform.position.x, m_StartPositionY + FixedDelta, transform.position.z);
                    }

                    m_ShiftedDistance += DeltaDistance;
                    // Fires once, when the cells passed round up to 20; with cell 1, any shifted
                    // distance above 19 up to 20 triggers it.
                    if (m_CanRandomize && Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight) == m_ShiftedCellsToRamdomized)
                    {
                        MoveOn(m_RandomIndex);
                        m_CanRandomize = false;
                    }
                }
                else
                {
                    // If the spin ended before twenty cells were passed, the random jump is
                    // applied here so the offset still takes effect.
                    if (m_CanRandomize)
                    {
                        MoveOn(m_RandomIndex);
                        m_CanRandomize = false;
                    }
                    // Rounds up, so the settle moves upward, e.g. cell 1 and y = -0.3 give target
                    // 0.
                    m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
                    m_ScrollType = ScrollType.SCROLL_UP;
                    // Same row formula as GetIndexOnReel, applied to the target rather than the
                    // current y.
                    int ReelCellIndex = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;

                    m_SlotMachine.OnSymbolFinished(m_ReelIndex, ReelCellIndex, this);
                }
                break;

            case ScrollType.SCROLL_UP:
                
                if (transform.position.y < m_TargetCellPosY)
                {
                    // Rises at a constant 2.5 units per second; any overshoot is snapped to the
                    // target on the next frame.
                    transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                }
                else
                {
                    transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                    m_IsScrollingActive = false;
                    int ReelCellIndex = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                    m_SlotMachine.OnSymbolStopped(m_ReelIndex, ReelCellIndex, this);
                }
                break;
        }
        // Runs only while scrolling, because the early return above skips it when idle.
        CheckVisibleState();
    }

    void CheckVisibleState()
    {
        // Visible band is plus or minus (SymbolsCount + 1) / 2 cells, e.g. SymbolsCount 3 gives 2
        // cells each way. Outside it, both renderers and the animator are switched off.
        float MaxPosY = (CSlotMachineBase.SymbolsCount + 1) / 2.0f * m_CellHeight;
        float MinPosY = -(CSlotMachineBase.SymbolsCount + 1) / 2.0f * m_CellHeight;
        m_IsVisible = transform.position.y <= MaxPosY && transform.position.y >= MinPosY;
        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }

    public override bool IsWild()
    {
        return (Type == ESymbolTypeDolphinAndPearlsDeluxe.ST_WILD);
    }

    public override bool IsScatter()
    {
        return (Type == ESymbolTypeDolphinAndPearlsDeluxe.ST_SCATTER);
    }

 }
