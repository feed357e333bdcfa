/*
 * Runs one reel symbol of this slot machine through a spin. StartSpin arms a scroll that Update
 * plays each frame: the sprite moves down on a sine-shaped speed curve and wraps from the finish Y
 * back to the start Y. Once twenty cells have passed, or when the scroll time runs out, MoveOn
 * shifts it once by whole cells to the position picked for that spin. It then rounds up to the
 * next cell boundary, calls OnSymbolFinished, rises to that boundary and calls OnSymbolStopped on
 * the slot machine. Init must run before the rest, since it caches the animator, cell height,
 * colour and reel bounds.
 */
using UnityEngine;

public class CSymbolRamses2 : CSymbolBase
{
    private enum ScrollType
    {
        SCROLL_DOWN,
        SCROLL_UP,
    }

    public string                           Prefix;
    public ESymbolTypeRamses2               Type;
    public CPayData[]                       PayData;

    public Material                         DefaultMaterial;
    public Material                         GrayScaleMaterial;

    public GameObject                       LastCadr;

    /// <summary>
    /// Used only as the Z coordinate that SetPosition writes.
    /// </summary>
    private float                           BaseOrder = 1000.0f;
    private float                           m_ScrollSpeed;
    /// <summary>
    /// Units per second for the SCROLL_UP rise, scaled by deltaTime only.
    /// </summary>
    private float                           m_ReversScrollSpeed = 2.5f;
    private float                           m_MaxScrollTime = 0.0f;          // время за которое символ должен прокрутится
    private float                           m_ScrollTime = 0.0f;             // текущее время истёкщее с начала Scroll
    private float                           m_ScrollDelay = 0.0f;            // задержка перед началом Scroll
    private bool                            m_IsScrollingActive = false;     // активности точной прокрутки
    private ScrollType                      m_ScrollType = ScrollType.SCROLL_DOWN; // направлению прокрутки
    private float                           m_CellHeight;                    // высота ячейки, для точной остановки
    private float                           m_TargetCellPosY;                // прокрутить к указанной ячейке
    private string                          m_StateName = "Base";

    private CSlotMachineRamses2             m_SlotMachine;
    private int                             m_ReelIndex;
    private float                           m_StartPositionY;                // положение символа на ролике
    private float                           m_FinishPositionY;               // конец ролика
    private Animator                        m_Animator;

    private int                             m_ShiftedCellsToRamdomized = 20; // номер ячейки до которой символ будет перемещаться без изменений
    private float                           m_ShiftedDistance; // пройденое расстояние
    private int                             m_RandomIndex;                   // на какую ячейку будет происходить движение в случайный момент
    private bool                            m_CanRandomize;                  // может ли символ приетворить движение на случайную ячейку

    private Color                           m_BaseColor;
    private SpriteRenderer                  m_LastCadrSpriteRenderer;
    private bool                            m_IsVisible;

    /// <summary>
    /// Must be called before StartSpin, colour, visibility or pay queries, which all read the
    /// fields cached here.
    /// </summary>
    public void Init(CSlotMachineRamses2 _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
    {
        m_SlotMachine = _SlotMachine;
        m_ReelIndex = _ReelIndex;
        m_Animator = GetComponent<Animator>();
        m_CellHeight = m_SlotMachine.GetCellSize().y;
        m_StartPositionY = _StartPositionY;
        m_FinishPositionY = _FinishPositionY;
        m_BaseColor = GetComponent<SpriteRenderer>().color;
        m_LastCadrSpriteRenderer = LastCadr.GetComponent<SpriteRenderer>();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Resets the per-spin fields and re-arms the one MoveOn jump; movement waits until
    /// _ScrollDelay has counted down in Update.
    /// </summary>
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
        m_ShiftedDistance = 0;
        m_CanRandomize = true;
    }

    /// <summary>
    /// Stretching T mid-spin pulls the sine phase back. At t=1 with T=2 the phase is 0.5 (peak
    /// speed); adding 3 gives T=5 and a phase of 0.2, so the speed drops and rises again.
    /// </summary>
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        if(m_ScrollType != ScrollType.SCROLL_DOWN)
        {
            return;
        }
        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }

    /// <summary>
    /// Does nothing once rising. While moving down, it leaves only the last tenth of the curve: T=3
    /// sets t to 2.7, so 0.3 s remain.
    /// </summary>
    public void StopSpin()
    {
        if(m_ScrollType != ScrollType.SCROLL_DOWN)
        {
            return;
        }
        m_ScrollTime = m_MaxScrollTime * 0.9f;
    }

    /// <summary>
    /// This does not clear m_CanRandomize; both callers in Update clear it themselves.
    /// </summary>
    public void MoveOn(int _Index)
    {
        // C# % keeps the dividend's sign. With cell 2, start 5 and finish -5 (span 10), _Index 7
        // gives -14 % 10 = -4.
        float RelativePosY = (-_Index * m_CellHeight) % (m_StartPositionY - m_FinishPositionY);
        float PosY = transform.position.y + RelativePosY;
        // From y=-3, an offset of -4 gives -7 ≤ -5, so the symbol wraps to 5 - 7 + 5 = 3.
        if(PosY <= m_FinishPositionY)
        {
            PosY = (m_StartPositionY + PosY) - m_FinishPositionY;
        }
        else if(PosY >= m_StartPositionY)
        {
            PosY = (m_FinishPositionY + PosY) - m_StartPositionY;
        }
        transform.position = new Vector3(transform.position.x, PosY, transform.position.z);
        CheckVisibleState();
        SetDefaultMode();
        HideWonEffect();
    }

    public void SetPosition(Vector2 _Position)
    {
        transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);
        CheckVisibleState();
    }

    public void ShowWonEffect(EWonType _WonType)
    {
        // Restores the default material first, so a grey-scale symbol does not play its win
        // animation in grey.
        SetDefaultMode();

        // Every won type plays the same BaseWon state.
        string WonState = "BaseWon";
        m_Animator.PlayInFixedTime(WonState);
    }

    public void HideWonEffect()
    {
        // m_StateName is only ever "Base" here, so this returns the symbol to the Base state.
        m_Animator.PlayInFixedTime(m_StateName);
    }

    public ESymbolTypeRamses2 GetSymbolType()
    {
        return Type;
    }

    public int GetIndexOnReel()
    {
        // Same rounding as the snap: with cell 2, y=1 gives 1+1=2 and y=-3 gives -1+1=0.
        return Mathf.CeilToInt(transform.position.y / m_CellHeight) + 1;
    }

    public override CPayData[] GetPayData()
    {
        return PayData;
    }

    /// <summary>
    /// Cost of the first entry whose Count matches, or -1 when none does or PayData is empty.
    /// </summary>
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

    /// <summary>
    /// Smallest Count, capped at the reel count: 5 reels and counts {2,3,4} give 2, and an empty
    /// PayData gives 5.
    /// </summary>
    public int GetMinSize()
    {
        int MinCount = m_SlotMachine.GetReelsCount();
        foreach (CPayData PayData in PayData)
        {
            if(PayData.Count < MinCount)
            {
                MinCount = PayData.Count;
            }
        }
        return MinCount;
    }

    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    public void SetDarkColor()
    {
        // Built from m_BaseColor each time, so calls do not compound. Alpha stays and RGB is
        // halved: (0.8,0.6,0.4,1) becomes (0.4,0.3,0.2,1).
        Color DarkColor = m_BaseColor;
        DarkColor.r /= 2.0f;
        DarkColor.g /= 2.0f;
        DarkColor.b /= 2.0f;
        GetComponent<SpriteRenderer>().color = DarkColor;
        m_LastCadrSpriteRenderer.color = DarkColor;
    }

    public void SetGrayScaleMode()
    {
        GetComponent<SpriteRenderer>().material = GrayScaleMaterial;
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

                // ждём пока задержка закончится:
                m_ScrollDelay -= Time.deltaTime;
                if (m_ScrollDelay > 0)
                {
                    break;
                }

                // прокручиваем:
                m_ScrollTime += Time.deltaTime;
                if (m_ScrollTime < m_MaxScrollTime)
                {
                    // sin(πt/T) rises from zero to its peak at T/2 and falls back to zero at T.
                    // deltaTime·targetFrameRate makes each frame at the target rate move about
                    // ScrollSpeed·sin.
                    float CurrentSpeed = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                    transform.position += Vector3.down * CurrentSpeed;

                    // Когда вышел за 0 - переносим в стартовую позицию
                    float deltaY = transform.position.y - m_FinishPositionY;
                    if (deltaY < 0)
                    {
                        // deltaY is negative, so with finish -5 and start 5, y=-5.5 wraps to 4.5.
                        transform.position = new Vector3(transform.position.x, m_StartPositionY + deltaY, transform.position.z);
                    }

                    // This keeps adding up across wraps. The jump fires in the frame where the
                    // rounded-up count of cells travelled equals 20.
                    m_ShiftedDistance += CurrentSpeed;
                    if (m_CanRandomize && Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight) == m_ShiftedCellsToRamdomized)
                    {
                        MoveOn(m_RandomIndex);
                        m_CanRandomize = false;
                    }
                }
                // чувствительная точная остановка:
                else
                {
                    // If time ran out before the threshold, the jump is made here so the picked
                    // position is applied before the snap.
                    if (m_CanRandomize)
                    {
                        MoveOn(m_RandomIndex);
                        m_CanRandomize = false;
                    }
                    // Rounding up means the final move is always upward: with cell 2, y=-3 targets
                    // -2.
                    m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
                    m_ScrollType = ScrollType.SCROLL_UP;
                    int StoppedIndex = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                    m_SlotMachine.OnSymbolFinished(m_ReelIndex, StoppedIndex, this);
                }
                break;

            case ScrollType.SCROLL_UP:
                if(transform.position.y < m_TargetCellPosY)
                {
                    transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                }
                else
                {
                    // Clamps any overshoot from the last upward step to the exact boundary.
                    transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                    m_IsScrollingActive = false;
                    int StoppedIndex = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                    m_SlotMachine.OnSymbolStopped(m_ReelIndex, StoppedIndex, this);
                }
                break;
        }
        // Runs on every active frame, so wrapping in and out of the band toggles drawing and
        // animation as the symbol moves.
        CheckVisibleState();
    }

    private void CheckVisibleState()
    {
        // Band of ±(SymbolsCount+1)·cell/2; with 3 symbols of height 2 it is ±4.
        float TopTransformY   =  (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2.0f;
        float BottomTransformY = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight / 2.0f;
        m_IsVisible = (transform.position.y <= TopTransformY) && (transform.position.y >= BottomTransformY);
        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }

    public override bool IsWild()
    {
        return Type == ESymbolTypeRamses2.ST_WILD;
    }

    public override bool IsScatter()
    {
        return Type == ESymbolTypeRamses2.ST_SCATTER;
    }
}
