/*
 * Drives one reel symbol: it scrolls the sprite down through a wrapping vertical band, eases to a
 * halt, bounces up onto a cell boundary, and tells CSlotMachineUnicornMagic when the bounce starts
 * and when it ends. Init must run first, because it caches the animator, the cell height and the
 * band limits that every later call reads. StartSpin arms the per-frame state machine in Update,
 * and ContinueSpin and StopSpin lengthen or shorten the current run. During each run MoveOn jumps
 * the symbol once by a given number of cells. Colour, material and animator-state helpers serve
 * win display, and the pay lookups read the PayData table.
 */
using UnityEngine;
using UnityEngine.UI;

public class CSymbolUnicornMagic : CSymbolBase
{
    /// <summary>
    /// Z coordinate that SetPosition places the symbol at; MoveOn and Update keep whatever z the
    /// transform already has.
    /// </summary>
    private float       BaseOrder = 1000.0f;

    public string       Prefix; // Префикс в имени файла
    public ESymbolTypeUnicornMagic Type; // Тип символа
    public CPayData[]   PayData; // Стоимость комбинации
    public Sprite       BonusIconOnReeel;
    public Sprite       BonusIconOnHUD;
    public Material     DefaultMaterial;
    public Material     GrayScaleMaterial;
    public GameObject   LastCadr;

    private float       m_ScrollSpeed;                  // Скорость вращения
    private float       m_MaxScrollTime;                // Максимальное время вращения
    private float       m_ScrollTime;                   // Текущее время вращения
    private float       m_ScrollDelay;                  // Задержка до начала прокрутки вниз
    private bool        m_IsScrollingActive;            // Начался ли процесс вращения?
    private ScrollType  m_ScrollType;                   // Тип прокрутки
    private float       m_CellHeight;                   // Высота ячейки
    private float       m_TargetCellPosY;               // Итоговая позиция
    private CSlotMachineUnicornMagic m_SlotMachine;               // Игровой автомат
    private int         m_ReelIndex;                    // Индекс барабана, которому принадлежит этот символ

    private float       m_StartPositionY;               // Начальная высота прокрутки
    private float       m_FinishPositionY;              // Конечная высота прокрутки
    private Animator    m_Animator;                     // Аниматор текущего символа
    private RuntimeAnimatorController m_BaseAnimatorController;            // Базовая анимация
    /// <summary>
    /// Upward speed, in world units per second, of the settling bounce in the SCROLL_UP phase.
    /// </summary>
    private float       m_ReversScrollSpeed = 2.5f;     // Скорость анимации разворота
    private float       m_ShiftedDistance;              // Пройденное расстояние при вращении вниз
    /// <summary>
    /// When the rounded-up number of cells scrolled in this run equals this value,
    /// MoveOn(m_RandomIndex) is applied once.
    /// </summary>
    private int         m_ShiftedCellsToRamdomized = 20;                // Количество ячеек вращения перед финишом, при котором показывается выигрышная комбинация
    /// <summary>
    /// Cell count handed to MoveOn during the run; StartSpin sets it.
    /// </summary>
    private int         m_RandomIndex;
    /// <summary>
    /// True from StartSpin until MoveOn has been applied, so the jump happens at most once per
    /// spin.
    /// </summary>
    private bool        m_CanRandomize;
    private Color       m_BaseColor;
    private SpriteRenderer m_LastCadrSpriteRenderer;
    /// <summary>
    /// Animator state that HideWonEffect returns to: "Base" with the base controller, "Bonus" after
    /// SetBonusAnimatorController.
    /// </summary>
    private string      m_StateName     = "Base";
    private bool        m_IsVisible;


    // -------------------------------------------------------------------------------------
    // Общие методы
    // -------------------------------------------------------------------------------------
    // Initialization
    // --------------
    public void Init(CSlotMachineUnicornMagic _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
    {
        // StartSpin, MoveOn and CheckVisibleState read m_Animator, m_CellHeight and
        // m_LastCadrSpriteRenderer, so all of them need this call first.
        m_SlotMachine = _SlotMachine;
        m_ReelIndex = _ReelIndex;

        m_Animator = GetComponent<Animator>();
        // The controller present at Init is kept as the base one, so SetBaseAnimatorController can
        // restore it after a bonus swap.
        m_BaseAnimatorController = m_Animator.runtimeAnimatorController;

        m_CellHeight = m_SlotMachine.GetCellSize().y;

        m_StartPositionY = _StartPositionY;
        m_FinishPositionY = _FinishPositionY;

        // The base colour is read only here; SetBaseColor and SetDarkColor both derive from it.
        m_BaseColor = GetComponent<SpriteRenderer>().color;
        m_LastCadrSpriteRenderer = LastCadr.GetComponent<SpriteRenderer>();

        gameObject.SetActive(true);
    }

    // Spin
    // ----
    public void StartSpin(float _MaxScrollTime, float _ScrollSpeed, float _ScrollDelay, int _RandomIndex)
    {
        // Resets every per-run field, so a new spin starts at time zero in SCROLL_DOWN; the delay
        // is counted down in Update before any movement.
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

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        // Only a symbol still scrolling down can be extended; during the bounce or after the stop
        // the call does nothing.
        if(m_ScrollType != ScrollType.SCROLL_DOWN)
        {
            return;
        }
        // Adding time also stretches the sine easing in Update, because progress is m_ScrollTime /
        // m_MaxScrollTime. At 1 s of a 2 s run, adding 2 s drops progress from 0.5 to 0.25.
        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }

    public void StopSpin()
    {
        if(m_ScrollType == ScrollType.SCROLL_DOWN)
        {
            // Jumps to 90% of the run, so only the last tenth remains, where the sine speed tapers
            // to zero. With a 3 s run the symbol finishes 0.3 s later, plus any delay still
            // pending.
            m_ScrollTime = m_MaxScrollTime * 0.9f;
        }
    }

    public void MoveOn(int _Index)
    {
        // The shift is -_Index cells taken modulo the band height, so it never spans a whole band.
        // C# % keeps the dividend's sign, so a positive index moves the symbol down. Example: cell
        // 1, band from 5 down to -5, index 3 gives -3.
        float MovedDistanceScale    = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);
        float PosY                  = transform.position.y + MovedDistanceScale;
        // A position pushed past either end re-enters from the other end by the overshoot: y -4
        // shifted by -3 gives -7, which becomes 5 + (-7 + 5) = 3.
        if (PosY <= m_FinishPositionY)
        {
            PosY = m_StartPositionY + PosY - m_FinishPositionY;
        }
        else if(PosY >=  m_StartPositionY)
        {
            PosY = m_FinishPositionY + PosY - m_StartPositionY;
        }
        transform.position = new Vector3(transform.position.x, PosY, transform.position.z);
        CheckVisibleState();
        SetDefaultMode();
        SetBaseAnimatorController();
        // SetBaseAnimatorController has already played m_StateName, but under the old name.
        // Resetting the name and calling HideWonEffect again leaves the animator in "Base".
        m_StateName = "Base";
        HideWonEffect();
    }

    public void SetPosition(Vector2 _Position)
    {
        // Fixes z to BaseOrder and refreshes visibility at once, so a symbol placed outside the
        // visible band is hidden before the next Update.
        transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);
        CheckVisibleState();
    }

    public void ShowWonEffect(EWonType _WonType)
    {
        // Restores the default material, then plays the "BaseWon" state whatever won type is
        // passed.
        SetDefaultMode();
        string Name = "BaseWon";
        m_Animator.PlayInFixedTime(Name);
    }

    public void HideWonEffect()
    {
        // Replays the idle state from its start; it ends a win animation and follows every
        // controller change.
        m_Animator.PlayInFixedTime(m_StateName);
    }
     
    public ESymbolTypeUnicornMagic GetSymbolType()
    {
        return Type;
    }

    public int GetIndexOnReel()
    {
        // Turns height into a 1-based index with ceiling rounding. With cell height 1: y 0 gives
        // 1, y 1.5 gives 3, and y -1 gives 0.
        return Mathf.CeilToInt(transform.position.y / m_CellHeight) + 1;
    }

    public RuntimeAnimatorController GetAnimatorController()
    {
        return m_BaseAnimatorController;
    }

    public void SetBonusAnimatorController(RuntimeAnimatorController _BonusAnimatorController)
    {
        // The controller is swapped and m_StateName set to "Bonus" before HideWonEffect, so the
        // animator starts in the bonus idle state.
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

    public int GetCost(int _Count)
    {
        // Returns the Cost of the first PayData entry whose Count matches, or -1 when none does.
        // Entries for 3, 4 and 5 and a request for 2 give -1.
        int Cost = -1;
        foreach(CPayData Data in PayData)
        {
            if(Data.Count==_Count)
            {
                Cost = Data.Cost;
                break;
            }
        }
        return Cost;
    }

    public int GetMinSize()
    {
        // Starts from the reel count and lowers it to the smallest Count in PayData. With five
        // reels and counts 3, 4, 5 the result is 3; an empty table gives 5.
        int Count = m_SlotMachine.GetReelsCount();
        foreach (CPayData Data in PayData)
        {
            if (Data.Count < Count)
            {
                Count = Data.Count;
            }
        }
        return Count;
    }

    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    public void SetDarkColor()
    {
        // Halves red, green and blue of the base colour but keeps alpha, so (1, 0.8, 0.6, 1)
        // becomes (0.5, 0.4, 0.3, 1). The LastCadr renderer gets the same tint.
        Color DarkColor = m_BaseColor;
        DarkColor.r /= 2;
        DarkColor.g /= 2;
        DarkColor.b /= 2;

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

    // -------------------------------------------------------------------------------------
    // Приватные методы
    // -------------------------------------------------------------------------------------

    void Update()
    {
        // Nothing moves until StartSpin sets this flag; the flag is cleared again when the bounce
        // ends.
        if (!m_IsScrollingActive)
        {
            return;
        }
        switch (m_ScrollType)
        {
            case ScrollType.SCROLL_DOWN:
                {
                    // While the start delay is positive, the frame only counts the delay down, so
                    // symbols started with different delays begin moving at different times.
                    m_ScrollDelay -= Time.deltaTime;

                    if(m_ScrollDelay > 0)
                    {
                        break;
                    }

                    m_ScrollTime += Time.deltaTime;
                    if (m_ScrollTime < m_MaxScrollTime)
                    {
                        // Speed follows sin(progress × π): zero at the start, full ScrollSpeed at
                        // mid-run, and back toward zero at the end. Multiplying by deltaTime and
                        // Application.targetFrameRate makes ScrollSpeed a distance per frame at
                        // the target rate.
                        float ShiftDistance     = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                        transform.position      += Vector3.down * ShiftDistance;

                        float SymbolDepthScale = transform.position.y - m_FinishPositionY;
                        // Falling below the band bottom wraps to the top by the overshoot: with a
                        // band from 5 to -5, y -5.3 becomes 4.7.
                        if(SymbolDepthScale < 0)
                        {
                            transform.position = new Vector3(transform.position.x, m_StartPositionY + SymbolDepthScale, transform.position.z);
                        }

                        m_ShiftedDistance += ShiftDistance;
                        // The jump fires on a frame where the rounded-up cell count is exactly
                        // m_ShiftedCellsToRamdomized (20). If no frame lands on that value, the
                        // finish branch below applies the jump instead.
                        if ( m_CanRandomize && Mathf.CeilToInt(m_ShiftedDistance/ m_CellHeight) == m_ShiftedCellsToRamdomized)
                        {
                            MoveOn(m_RandomIndex);
                            m_CanRandomize = false;
                        }
                    }
                    else
                    {
                        // Ensures MoveOn runs once per spin even when the run ended before the
                        // cell count was reached.
                        if (m_CanRandomize)
                        {
                            MoveOn(m_RandomIndex);
                            m_CanRandomize = false;
                        }
                        // The target is the cell boundary at or above the current height: cell 1
                        // and y -2.3 give -2, which SCROLL_UP then climbs back to.
                        m_TargetCellPosY        = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
                        m_ScrollType     = ScrollType.SCROLL_UP;
                    
                        int Index       = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                        // Called once, as the bounce starts, with the 1-based index of the target
                        // cell; OnSymbolStopped follows when the bounce ends.
                        m_SlotMachine.OnSymbolFinished(m_ReelIndex, Index, this);
                    }
                    break;
                }
            case ScrollType.SCROLL_UP:
                {
                    if (transform.position.y < m_TargetCellPosY)
                    {
                        // Climbs at m_ReversScrollSpeed units per second. The last step can
                        // overshoot, so the else branch snaps to the exact target.
                        transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                    }
                    else
                    {
                        transform.position          = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                        // The flag is cleared before the machine is told the symbol stopped, so
                        // Update does no more work for this spin.
                        m_IsScrollingActive = false;
                        
                        int Index                   = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                        m_SlotMachine.OnSymbolStopped(m_ReelIndex, Index, this);
                    }
                    break;
                }
        }

        // Check visible state
        CheckVisibleState();
    }

    private void CheckVisibleState()
    {
        // The visible band is symmetric around y 0, with half-height (SymbolsCount + 1) × cell /
        // 2. Outside it both renderers and the Animator are disabled, so hidden symbols neither
        // draw nor animate.
        float MaxPosY   = (CSlotMachineBase.SymbolsCount+ 1) * m_CellHeight / 2;
        float MinPosY   = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2;
        m_IsVisible     = transform.position.y <= MaxPosY && transform.position.y >= MinPosY;
        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }
 

    public override bool IsWild()
    {
        return Type == ESymbolTypeUnicornMagic.ST_WILD;
    }

    public override bool IsScatter()
    {
        return Type == ESymbolTypeUnicornMagic.ST_SCATTER;
    }

    /// <summary>
    /// Phases of Update: SCROLL_DOWN covers the delay and the eased scroll, SCROLL_UP the bounce
    /// back to a cell boundary.
    /// </summary>
    private enum ScrollType
    {
        SCROLL_DOWN,
        SCROLL_UP
    }
}
