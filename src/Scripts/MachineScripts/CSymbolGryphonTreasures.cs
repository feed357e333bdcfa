/*
 * Animates one reel symbol through a spin and serves its pay and display data. During scroll-down,
 * the symbol moves with a sine speed curve and wraps from the bottom bound to the top. Once during
 * the spin it jumps MoveOn(m_RandomIndex) cells to set the final layout. At the end it moves up to
 * the next cell boundary and reports OnSymbolFinished, then OnSymbolStopped, to the slot machine.
 * Init must run first, since Update, MoveOn and the colour and visibility calls rely on the
 * animator, cell height and bounds it caches. Other members swap animator controllers for bonus
 * play, dim or restore colour, and hide the symbol outside the visible band.
 */
using UnityEngine;

//###########################################################

public class CSymbolGryphonTreasures : CSymbolBase
{
    private enum ScrollType
    {
        SCROLL_DOWN = 0,
        SCROLL_UP = 1
    };

    public string   Prefix;
    public ESymbolTypeGryphonTreasures Type;

    public CPayData[]   PayData;

    public Sprite       BonusIconOnReeel;
    public Sprite       BonusIconOnHUD;

    public Material     DefaultMaterial;
    public Material     GrayScaleMaterial;
    public GameObject   LastCadr;

    /// <summary>
    /// Used as the z coordinate whenever SetPosition places the symbol.
    /// </summary>
    private float       BaseOrder           = 1000f;
    private float       m_ScrollSpeed       = 0f;                          //Текущая скорость передвижения символов
    private float       m_ReversScrollSpeed = 2.5f;                          //Скорость обратного движения
    private float       m_MaxScrollTime     = 0f;                           //Время прокрутки
    private float       m_ScrollTime        = 0f;                           //Посчитанное время
    private float       m_ScrollDelay       = 0;                            //Задержка перед вращением барабанов

    private bool        m_IsScrollingActive       = false;                 //Идет ли вращение
    private ScrollType  m_ScrollType              = ScrollType.SCROLL_DOWN;        //Тип Скроллинга

    private float       m_CellHeight        = 0f;                          //Высота символа
    /// <summary>
    /// A cell-aligned y set when scroll-down ends; scroll-up moves toward it.
    /// </summary>
    private float       m_TargetCellPosY    = 0f;

    private CSlotMachineGryphonTreasures m_SlotMachine = null;
    private int         m_ReelIndex         = 0;
    private float       m_StartPositionY    = 0f;                          //Позиция (вверху), закреплённая за символом
    private float       m_FinishPositionY   = 0f;                          //Позиция (внизу), закреплённая за символом

    private Animator    m_Animator                  = null;
    private RuntimeAnimatorController m_BaseAnimatorController    = null;

    private float       m_ShiftedDistance           = 0f;                               //Пройденное символом расстояние
    private int         m_RandomIndex               = 0;

    private bool        m_CanRandomize              = false;                            //Раз в раундах при Фриспинах, когда первый раз выпадает Скаттер на законченном раунде, игра выдает рандом.
                                                                                        //А при Фриспинах этот рандом отличается от рандома, отправленного сервером и 
                                                                                        //получается перелет фриспина. Этим параметром сказано одному символу на барабане
                                                                                        //менять значение на то, что пришло с сервера и докрутить рил.
    private int         m_ShiftedCellsToRamdomized  = 20;                               //Дистанция, пройденная на которой останавливаемся рандомим номер начальной ячейки.

    private Color       m_BaseColor;
    private SpriteRenderer m_LastCadrSpriteRenderer;
    /// <summary>
    /// The animator state HideWonEffect returns to: "Base", or "Bonus" after
    /// SetBonusAnimatorController.
    /// </summary>
    private string      m_StateName = "Base";

    private bool m_IsVisible = false;//Видим ли мы этот символ на игровом экране

    public void Init(CSlotMachineGryphonTreasures _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
    {
        m_SlotMachine       = _SlotMachine;
        m_ReelIndex         = _ReelIndex;

        m_Animator                  = GetComponent<Animator>();
        // The controller present at Init is treated as the base one that SetBaseAnimatorController
        // restores.
        m_BaseAnimatorController    = m_Animator.runtimeAnimatorController;

        m_CellHeight        = m_SlotMachine.GetCellSize().y;
        m_StartPositionY    = _StartPositionY;
        m_FinishPositionY   = _FinishPositionY;
        m_BaseColor = GetComponent<SpriteRenderer>().color;
        m_LastCadrSpriteRenderer = LastCadr.GetComponent<SpriteRenderer>();

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Turns on the one-time jump by _RandomIndex cells, applied in Update.
    /// </summary>
    public void StartSpin(float _MaxScrollTime, float _ScrollSpeed, float _ScrollDelay, int _RandomIndex)
    {
        HideWonEffect();

        m_IsScrollingActive     = true;
        m_MaxScrollTime         = _MaxScrollTime;
        m_ScrollDelay           = _ScrollDelay;
        m_ScrollSpeed           = _ScrollSpeed;
        m_ScrollTime            = 0f;
        m_ScrollType            = ScrollType.SCROLL_DOWN;
        m_RandomIndex           = _RandomIndex;
        m_ShiftedDistance       = 0f;
        m_CanRandomize          = true;
    }

    /// <summary>
    /// Only extends the spin while scrolling down. The sine curve depends on the ratio of elapsed
    /// time to total time, so extending shifts the phase. At 1 s of 2 s the speed is at its peak;
    /// extending to 4 s makes the ratio 0.25 and the speed about 0.71 of peak.
    /// </summary>
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        if (m_ScrollType != ScrollType.SCROLL_DOWN)
        {
            return;
        }

        m_MaxScrollTime = m_MaxScrollTime + _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }

    /// <summary>
    /// Moves the timer to 90% of the total, leaving only the slowing tail of the sine. A 2 s spin
    /// jumps to 1.8 s, so 0.2 s remain.
    /// </summary>
    public void StopSpin()
    {
        if (m_ScrollType == ScrollType.SCROLL_DOWN)
        {
            m_ScrollTime = m_MaxScrollTime * .9f;
        }
    }

    public void MoveOn(int _Index)
    {
        // Shifts down by _Index cells, reduced modulo the wrap span; C# float % keeps the sign of
        // the dividend. With cell 1, bounds 4 and −3 (span 7) and index 10, −10 % 7 is −3.
        float TargetYPos = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);
        float Pos = transform.position.y + TargetYPos;

        // A single wrap brings the position back inside the bounds. From y = −2, the shift gives
        // −5, which is at or below −3, so the symbol moves to 4 − 5 + 3 = 2.
        if (Pos <= m_FinishPositionY)
        {
            Pos = m_StartPositionY + Pos - m_FinishPositionY;
        }

        else if (Pos >= m_StartPositionY)
        {
            Pos = m_FinishPositionY + Pos - m_StartPositionY;
        }

        transform.position = new Vector3(transform.position.x, Pos, transform.position.z);

        CheckVisibleState();

        // After a jump, the material, controller and state name go back to their base values.
        SetDefaultMode();
        SetBaseAnimatorController();
        m_StateName = "Base";
        HideWonEffect();
    }

    /// <summary>
    /// Places the symbol without wrapping and rechecks visibility.
    /// </summary>
    public void SetPosition(Vector2 _Position)
    {
        transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);

        CheckVisibleState();
    }

    /// <summary>
    /// Plays "BaseWon" with the default material for every won type.
    /// </summary>
    public void ShowWonEffect(EWonType _WonType)
    {
        SetDefaultMode();
        string StateName = "BaseWon";

        m_Animator.PlayInFixedTime(StateName);
    }

    public void HideWonEffect()
    {
        m_Animator.PlayInFixedTime(m_StateName);
    }

    public ESymbolTypeGryphonTreasures GetSymbolType()
    {
        return Type;
    }

    /// <summary>
    /// The cell index comes from the height: y = 0 gives 1, y = 0.4 cells gives 2, and y = −2 cells
    /// gives −1.
    /// </summary>
    public int GetIndexOnReel()
    {
        return Mathf.CeilToInt(transform.position.y / m_CellHeight) + 1;
    }

    public RuntimeAnimatorController GetAnimatorController()
    {
        return m_BaseAnimatorController;
    }

    /// <summary>
    /// Later HideWonEffect calls play "Bonus" until MoveOn sets the state back to "Base".
    /// </summary>
    public void SetBonusAnimatorController(RuntimeAnimatorController _BonusAnimatorController)
    {
        m_Animator.runtimeAnimatorController = _BonusAnimatorController;
        m_StateName = "Bonus";
        HideWonEffect();
    }

    /// <summary>
    /// Leaves m_StateName unchanged; MoveOn resets it right after calling this.
    /// </summary>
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

    public override CPayData[]      GetPayData()
    {
        return PayData;
    }

    /// <summary>
    /// Returns the cost of the first PayData entry with that count, or −1 if none matches.
    /// </summary>
    public int GetCost(int _Count)
    {
        int Cost = -1;
        foreach (CPayData PayData in PayData)
        {
            if (PayData.Count == _Count)
            {
                Cost = PayData.Cost;
                break;
            }
        }

        return Cost;
    }

    /// <summary>
    /// Returns the smallest PayData count, capped at the number of reels; an empty PayData returns
    /// the reel count.
    /// </summary>
    public int GetMinSize()
    {
        int MinSize = m_SlotMachine.GetReelsCount();
        foreach (CPayData PayData in PayData)
        {
            if (PayData.Count < MinSize)
            {
                MinSize = PayData.Count;
            }
        }

        return MinSize;
    }

    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    /// <summary>
    /// Halves RGB and keeps alpha, so (1, 0.8, 0.6) becomes (0.5, 0.4, 0.3) on both renderers.
    /// </summary>
    public void SetDarkColor()
    {
        Color col = m_BaseColor;
        col.r /= 2;
        col.g /= 2;
        col.b /= 2;

        GetComponent<SpriteRenderer>().color = col;
        m_LastCadrSpriteRenderer.color = col;
    }

    //----------------------------------------------------------
    public void SetGrayScaleMode()
    {
    }

    public void SetDefaultMode()
    {
        GetComponent<SpriteRenderer>().material = DefaultMaterial;
    }

    private void Update()
    {
        //Если не споттится, то ничего не делаем
        if (!m_IsScrollingActive)
        {
            return;
        }

        switch (m_ScrollType)
        {
            case ScrollType.SCROLL_DOWN:
                {
                    m_ScrollDelay -= Time.deltaTime;
                    if (m_ScrollDelay <= 0f)
                    {
                        m_ScrollTime += Time.deltaTime;
                        if (m_ScrollTime < m_MaxScrollTime)
                        {
                            // The speed follows a half sine over the spin, zero at both ends and
                            // highest halfway. The speed is per frame at the target frame rate:
                            // with speed 0.2, deltaTime 1/60 and 60 fps, the peak is 0.2 units per
                            // frame.
                            float MoveLenght = Mathf.Sin((m_ScrollTime / m_MaxScrollTime) * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                            transform.position += Vector3.down * MoveLenght;

                            float DeltaY = transform.position.y - m_FinishPositionY;
                            // Below the bottom bound, the symbol reappears at the top with the
                            // overshoot kept, so spacing stays even.
                            if (DeltaY < 0)
                            {
                                transform.position = new Vector3(transform.position.x, m_StartPositionY + DeltaY, transform.position.z);
                            }

                            m_ShiftedDistance += MoveLenght;
                            // The jump fires when the distance covered rounds up to 20 cells, that
                            // is, anywhere in (19, 20] cells.
                            if (m_CanRandomize && Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight) == m_ShiftedCellsToRamdomized)
                            {
                                MoveOn(m_RandomIndex);
                                m_CanRandomize = false;
                            }
                        }
                        else
                        {
                            // If the spin ends before 20 cells are covered, the jump is applied
                            // here so it still happens once.
                            if (m_CanRandomize)
                            {
                                MoveOn(m_RandomIndex);
                                m_CanRandomize = false;
                            }
                            // Rounds up to the cell boundary at or above the symbol, so a cell
                            // height of 1 turns y = −1.3 into −1.
                            m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
                            m_ScrollType = ScrollType.SCROLL_UP;

                            // Uses the same formula as GetIndexOnReel, applied to the target, so
                            // the index already matches where the symbol will stop.
                            int SymbolIndex = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                            m_SlotMachine.OnSymbolFinished(m_ReelIndex, SymbolIndex, this);
                        }
                    }
                    break;
                }

            case ScrollType.SCROLL_UP:
                {
                    if (transform.position.y < m_TargetCellPosY)
                    {
                        // Moves up at a fixed 2.5 units per second until it reaches the target,
                        // then snaps and reports the stop.
                        transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                    }
                    else
                    {
                        transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                        m_IsScrollingActive = false;

                        int SymbolIndex = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                        m_SlotMachine.OnSymbolStopped(m_ReelIndex, SymbolIndex, this);
                    }
                    break;
                }
        }

        CheckVisibleState();
    }

    private void CheckVisibleState()
    {
        // The visible band is ±(SymbolsCount+1)/2 cells; if SymbolsCount were 3, the band would be
        // ±2 cells.
        float TopBorderPos = (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2;
        float BottomBorderPos = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2;

        // Outside the band, both sprite renderers and the animator turn off.
        m_IsVisible = (transform.position.y <= TopBorderPos && transform.position.y >= BottomBorderPos);
        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }


    //---------------------------------------------------------
    //---------------------------------------------------------
    //---------------------------------------------------------
    public override bool IsWild()
    {
        return (Type == ESymbolTypeGryphonTreasures.ST_WILD);
    }

    public override bool IsScatter()
    {
        return (Type == ESymbolTypeGryphonTreasures.ST_SCATTER);
    }
}
