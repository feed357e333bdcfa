/*
 * Represents one reel symbol that scrolls itself down a looping strip every frame and reports to
 * the slot machine when it lands. Init binds it to a machine and reel, records the wrap bounds and
 * caches the cell height, so it must run before any spin. StartSpin arms the state machine in
 * Update. Update first scrolls down at a sine-shaped speed and jumps the strip once by a random
 * cell count through MoveOn. It then creeps upward onto the nearest cell boundary, calling
 * OnSymbolFinished on the machine when the downward phase ends and OnSymbolStopped when it
 * settles.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CSymbolCindereela : CSymbolBase
{
    #region Serial Fields

    public string Prefix;
    public ESymbolTypeCindereela Type;
    public CPayData[] PayData;
    public Sprite BonusIconOnReeel;
    public Sprite BonusIconOnHUD;
    public Material DefaultMaterial;
    public Material GrayScaleMaterial;
    public GameObject LastCadr;

    #endregion

    #region Private Fields

    /// <summary>
    /// Used as the z coordinate by SetPosition, so every positioned symbol shares this depth.
    /// </summary>
    private float BaseOrder = 1000f;

    private float m_ScrollSpeed;
    private float m_MaxScrollTime;
    private float m_ScrollTime;
    private float m_ScrollDelay;
    private bool m_IsScrollingActive;
    private ScrollType m_ScrollType;
    /// <summary>
    /// World units per second for the upward settle after the downward scroll ends.
    /// </summary>
    private float m_ReversScrollSpeed = 2.5f;
    private float m_CellHeight;
    private float m_TargetCellPosY;
    private CSlotMachineCindereela m_SlotMachine;
    private int m_ReelIndex;
    private float m_StartPositionY;
    private float m_FinishPositionY;

    private Animator m_Animator;
    private RuntimeAnimatorController m_BaseAnimatorController;
    private float m_ShiftedDistance;
    /// <summary>
    /// The random jump fires when the ceiling of scrolled distance over cell height equals exactly
    /// this many cells.
    /// </summary>
    private int m_ShiftedCellsToRamdomized = 20;
    private int m_RandomIndex;
    private bool m_CanRandomize;
    /// <summary>
    /// Idle animator state that HideWonEffect replays; MoveOn and SetBonusAnimatorController switch
    /// it between "Base" and "Bonus".
    /// </summary>
    private string m_StateName = "Base";

    private Color m_BaseColor;
    private SpriteRenderer m_LastCadrSpriteRenderer;
    private bool m_IsVisible;

    #endregion
    #region Public Methods

    //
    // Init
    //
    public void Init(CSlotMachineCindereela _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
    {
        m_SlotMachine = _SlotMachine;
        m_ReelIndex = _ReelIndex;
        m_Animator = GetComponent<Animator>();
        // Kept so SetBaseAnimatorController can restore it after a bonus controller was swapped
        // in.
        m_BaseAnimatorController = m_Animator.runtimeAnimatorController;

        // All wrapping, cell snapping and index math below depends on this height.
        m_CellHeight = m_SlotMachine.GetCellSize().y;
        m_StartPositionY = _StartPositionY;
        m_FinishPositionY = _FinishPositionY;

        m_BaseColor = GetComponent<SpriteRenderer>().color;
        m_LastCadrSpriteRenderer = LastCadr.GetComponent<SpriteRenderer>();

        gameObject.SetActive(true);
    }

    //
    // Lifecicle
    //
    public void StartSpin(float _MaxScrollTime, float _ScrollSpeed, float _ScrollDelay, int _RandomIndex)
    {
        // Resets any win animation before the new spin state is armed.
        HideWonEffect();

        m_IsScrollingActive = true;
        m_MaxScrollTime = _MaxScrollTime;
        m_ScrollDelay = _ScrollDelay;
        m_ScrollSpeed = _ScrollSpeed;
        m_ScrollTime = 0;
        m_ScrollType = ScrollType.SCROLL_DOWN;
        m_RandomIndex = _RandomIndex;
        m_ShiftedDistance = 0;
        // Allows exactly one random jump per spin, either mid-scroll or at the end of the downward
        // phase.
        m_CanRandomize = true;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        // Once the symbol is settling upward, extra scroll time is ignored.
        if (m_ScrollType != ScrollType.SCROLL_DOWN)
        {
            return;
        }

        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }

    public void StopSpin()
    {
        if (m_ScrollType == ScrollType.SCROLL_DOWN)
        {
            // Skips ahead to 90% of the scroll time so only the slow tail of the sine curve plays;
            // with a max of 2 s, 0.2 s of decelerating motion remains.
            m_ScrollTime = m_MaxScrollTime * 0.9f;
        }
    }

    //
    // MoveOn
    //
    public void MoveOn(int _Index)
    {
        // Shifts down by _Index cells modulo the strip length; C# % keeps the dividend's sign.
        // With cell 1, start 3 and finish -2, the strip is 5 long and index 7 gives -7 % 5 = -2.
        float cx = -_Index * m_CellHeight % (m_StartPositionY - m_FinishPositionY);
        float y = transform.position.y + cx;
        // Wraps an out-of-range y back into the strip while keeping the overshoot; y = -4 with
        // start 3 and finish -2 becomes 3 + (-4) + 2 = 1.
        if (y <= m_FinishPositionY)
        {
            y = m_StartPositionY + y - m_FinishPositionY;
        }
        else if (y >= m_StartPositionY)
        {
            y = m_FinishPositionY + y - m_StartPositionY;
        }
        transform.position = new Vector3(transform.position.x, y, transform.position.z);

        CheckVisibleState();
        SetDefaultMode();

        // Restores the base controller and picks the idle state to match whether the bonus game is
        // running.
        SetBaseAnimatorController();
        if (m_SlotMachine.m_IsBonusGameActive)
        {
            m_StateName = "Bonus";
        }
        else
        {
            m_StateName = "Base";
        }
        HideWonEffect();
    }

    public void SetPosition(Vector2 _Position)
    {
        transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);
        CheckVisibleState();
    }

    //
    // Animation
    //
    public void ShowWonEffect(EWonType _WonType)
    {
        SetDefaultMode();

        string StateName;
        if (m_SlotMachine.m_IsBonusGameActive)
        {
            StateName = "BonusWon";
        }
        else
        {
            StateName = "BaseWon";
        }
        // PlayInFixedTime restarts the chosen win state from its beginning.
        m_Animator.PlayInFixedTime(StateName);
    }

    public void HideWonEffect()
    {
        m_Animator.PlayInFixedTime(m_StateName);
    }

    public ESymbolTypeCindereela GetSymbolType()
    {
        return Type;
    }

    public int GetIndexOnReel()
    {
        // Index is ceil(y / cell) + 1; with cell 1, y = 0 gives 1 and y = -1 gives 0.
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

    public int GetCost(int _Count)
    {
        // Returns -1 when no pay entry has exactly this symbol count.
        int Count = -1;
        foreach (var Data in PayData)
        {
            if (Data.Count == _Count)
            {
                return Data.Cost;
            }
        }

        return Count;
    }

    public int GetMinSize()
    {
        // Starts at the reel count, so the result never exceeds it and an empty PayData returns
        // the reel count itself.
        int MinSize = m_SlotMachine.GetReelsCount();
        foreach (var Data in PayData)
        {
            if (Data.Count < MinSize)
            {
                MinSize = Data.Count;
            }
        }

        return MinSize;
    }

    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    public void SetDarkColor()
    {
        // Halves RGB only; alpha is kept from the base colour.
        Color color = m_BaseColor;
        color.r *= 0.5f;
        color.g *= 0.5f;
        color.b *= 0.5f;
        GetComponent<SpriteRenderer>().color = color;
        m_LastCadrSpriteRenderer.color = color;
    }

    public void SetGrayScaleMode()
    {
    }

    public void SetDefaultMode()
    {
        GetComponent<SpriteRenderer>().material = DefaultMaterial;
    }

    #endregion

    #region Private Methods

    private void Update()
    {
        if (m_IsScrollingActive == false)
        {
            return;
        }

        switch (m_ScrollType)
        {
            case ScrollType.SCROLL_DOWN:

                // The delay counts down first, and scroll time does not advance until it reaches
                // zero.
                m_ScrollDelay -= Time.deltaTime;
                if (m_ScrollDelay <= 0)
                {
                    m_ScrollTime += Time.deltaTime;
                    if (m_ScrollTime < m_MaxScrollTime)
                    {
                        // Speed follows sin(π·t/max), zero at the start, peaking halfway and back
                        // to zero at the end; deltaTime × targetFrameRate makes ScrollSpeed a
                        // per-frame distance at the target frame rate.
                        float cx = Mathf.Sin((m_ScrollTime / m_MaxScrollTime) * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                        transform.position += Vector3.down * cx;

                        // Falling below the finish bound wraps to the top, carrying the overshoot
                        // along.
                        float cy = transform.position.y - m_FinishPositionY;
                        if (cy < 0)
                        {
                            transform.position = new Vector3(transform.position.x, m_StartPositionY + cy, transform.position.z);
                        }

                        m_ShiftedDistance += cx;
                        // If this exact-cell match is skipped within a frame, the jump still
                        // happens in the end-of-scroll branch.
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
                        // Snaps to the cell boundary at or above the current y; with cell 1, y =
                        // -0.3 gives target 0, so the symbol moves up 0.3.
                        m_TargetCellPosY = (Mathf.CeilToInt(transform.position.y / m_CellHeight)) * m_CellHeight;

                        m_ScrollType = ScrollType.SCROLL_UP;

                        int Index = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;

                        // Reports the landing cell as soon as the downward phase ends, before the
                        // upward settle.
                        m_SlotMachine.OnSymbolFinished(m_ReelIndex, Index, this);
                    }
                }

                break;

            case ScrollType.SCROLL_UP:

                if (transform.position.y < m_TargetCellPosY)
                {
                    // Moves at a constant speed; any overshoot is clamped by the else branch on
                    // the next frame.
                    transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                }
                else
                {
                    transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);

                    // Cleared before the callback so Update goes idle even if the machine starts
                    // another spin inside it.
                    m_IsScrollingActive = false;

                    int Index = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;

                    m_SlotMachine.OnSymbolStopped(m_ReelIndex, Index, this);
                }

                break;
        }

        CheckVisibleState();
    }

    private void CheckVisibleState()
    {
        // The visible band is ±(SymbolsCount + 1) × cell / 2; with 3 symbols and cell 1, that is y
        // from -2 to 2 inclusive.
        float UpReelPosition = ((CSlotMachineBase.SymbolsCount + 1) * m_CellHeight) / 2.0f;
        float DownReelPosition = -((CSlotMachineBase.SymbolsCount + 1) * m_CellHeight) / 2.0f;

        m_IsVisible = transform.position.y <= UpReelPosition
            && transform.position.y >= DownReelPosition;
        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        // Animator is disabled along with both renderers while the symbol is outside the band.
        GetComponent<Animator>().enabled = m_IsVisible;
    }

    public override bool IsWild()
    {
        return Type == ESymbolTypeCindereela.ST_WILD;
    }

    public override bool IsScatter()
    {
        return Type == ESymbolTypeCindereela.ST_SCATTER;
    }

    #endregion

    #region Private Types

    private enum ScrollType
    {
        SCROLL_DOWN,
        SCROLL_UP,
    }


    #endregion
}
