/*
 * Drives one reel symbol through a spin: Init caches the reel's wrap bounds, cell height and base
 * look, and StartSpin arms a delayed scroll that Update runs each frame. The symbol moves down
 * with a sine-shaped speed and wraps from the bottom bound back to the top. Once per spin it is
 * jumped by a random number of cells. When time runs out it snaps up to the next cell boundary.
 * The slot machine is told twice: OnSymbolFinished when the downward phase ends and
 * OnSymbolStopped when the symbol settles. ContinueSpin and StopSpin only change the downward
 * phase.
 */
using UnityEngine;

public class CSymbolEmperorOfChina : CSymbolBase
{
    public string Prefix;
    public ESymbolTypeEmperorOfChina Type;
    public CPayData[] PayData;
    public Material DefaultMaterial;
    public Material GrayScaleMaterial;
    public Sprite BonusIconOnReeel;
    public Sprite BonusIconOnHUD;
    public GameObject LastCadr;

    private enum ScrollType
    {
        SCROLL_DOWN,
        SCROLL_UP
    };

    /// <summary>
    /// Used as the z coordinate by SetPosition.
    /// </summary>
    private float BaseOrder = 1000f;
    private float m_ScrollSpeed;
    private float m_MaxScrollTime;
    private float m_ScrollTime;
    /// <summary>
    /// Upward speed, in world units per second, of the settle-back phase.
    /// </summary>
    private float m_ReversScrollSpeed = 2.5f;
    private float m_ScrollDelay;
    private bool m_IsScrollingActive;
    private ScrollType m_ScrollType;
    private float m_CellHeight;
    private float m_TargetCellPosY;
    private CSlotMachineEmperorOfChina m_SlotMachine;
    private int m_ReelIndex;
    private float m_StartPositionY;
    private float m_FinishPositionY;
    /// <summary>
    /// Cell count the symbol must travel in a spin before the random jump is applied.
    /// </summary>
    private int m_ShiftedCellsToRamdomized = 20;
    private Animator m_Animator;
    /// <summary>
    /// Animator state that HideWonEffect returns to: "Base", or "Bonus" after
    /// SetBonusAnimatorController.
    /// </summary>
    private string m_StateName = "Base";
    private RuntimeAnimatorController m_BaseAnimatorController;
    private float m_ShiftedDistance = 0f;
    private int m_RandomIndex;
    private bool m_CanRandomize;
    private Color m_BaseColor;
    private SpriteRenderer m_LastCadrSpriteRenderer;
    private bool m_IsVisible;
    

    /// <summary>
    /// Start is the upper wrap bound and finish the lower one; the animator and SpriteRenderer
    /// components and LastCadr must exist, because later calls use them without checks.
    /// </summary>
    public void Init(CSlotMachineEmperorOfChina _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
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
    /// Resets every per-spin field, so a symbol can be restarted at any time. _ScrollDelay is
    /// counted down in Update before any movement starts.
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
        m_ShiftedDistance = 0f;
        m_CanRandomize = true;
    }

    /// <summary>
    /// Only extends a spin still in its downward phase; once the symbol is settling, the call is
    /// ignored.
    /// </summary>
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        if (m_ScrollType != ScrollType.SCROLL_DOWN)
        {
            return;
        }

        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }


    /// <summary>
    /// Moves scroll time to 90% of the maximum, where the sine speed is already low, so the
    /// downward phase ends a short time later instead of being cut off at once.
    /// </summary>
    public void StopSpin()
    {
        if (m_ScrollType == ScrollType.SCROLL_DOWN)
        {
            m_ScrollTime = m_MaxScrollTime * 0.9f;
        }
    }

    /// <summary>
    /// Shifts the symbol down by _Index cells, wrapped into the reel's range. Example with cell 1,
    /// start 4, finish -4 (range 8), _Index 10, y -3: offset -10 % 8 = -2 (C# keeps the sign), y
    /// becomes -5, which is at or below -4, so it wraps to 4 + (-5 + 4) = 3. Visual state is then
    /// reset to base, which drops any bonus controller.
    /// </summary>
    public void MoveOn(int _Index)
    {
        float offsetY = -m_CellHeight * _Index;
        offsetY %= (m_StartPositionY - m_FinishPositionY);

        float posY = transform.position.y + offsetY;

        if (posY <= m_FinishPositionY)
        {
            posY = m_StartPositionY + (posY - m_FinishPositionY);
        }
        else if (posY >= m_StartPositionY)
        {
            posY = m_FinishPositionY + (posY - m_StartPositionY);
        }

        transform.position = new Vector3(transform.position.x, posY, transform.position.z);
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
    /// _WonType is not read; every win plays the "BaseWon" state, with the default material
    /// restored first.
    /// </summary>
    public void ShowWonEffect(EWonType _WonType)
    {
        SetDefaultMode();

        string winStateName = "BaseWon";

        m_Animator.PlayInFixedTime(winStateName);
    }

    public void HideWonEffect()
    {
        m_Animator.PlayInFixedTime(m_StateName);
    }

    public ESymbolTypeEmperorOfChina GetSymbolType()
    {
        return Type;
    }

    /// <summary>
    /// Converts height to a 1-based row: y = -1.5 cells gives ceil(-1.5) + 1 = 0, and y = 0 gives
    /// 1. Update uses the same formula to report the row on which the symbol stops.
    /// </summary>
    public int GetIndexOnReel()
    {
        return Mathf.CeilToInt(transform.position.y /m_CellHeight) + 1;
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
    /// Returns the cost of the first PayData entry whose Count matches, or -1 if none does.
    /// </summary>
    public int GetCost(int _Count)
    {
        int cost = -1;
        foreach (CPayData payData in PayData)
        {
            if (payData.Count == _Count)
            {
                return payData.Cost;
            }
        }

        return cost;
    }

    /// <summary>
    /// Starts from the reel count, so with empty PayData, or with every Count at or above it, the
    /// result is the reel count.
    /// </summary>
    public int GetMinSize()
    {
        int minSize = m_SlotMachine.GetReelsCount();

        foreach (CPayData payData in PayData)
        {
            if (payData.Count < minSize)
            {
                minSize = payData.Count;
            }
        }

        return minSize;
    }

    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    /// <summary>
    /// Halves RGB and keeps alpha; the sprite and the LastCadr overlay are always changed together.
    /// </summary>
    public void SetDarkColor()
    {
        Color darkColor = m_BaseColor;
        darkColor.r /= 2f;
        darkColor.g /= 2f;
        darkColor.b /= 2f;

        GetComponent<SpriteRenderer>().color = darkColor;
        m_LastCadrSpriteRenderer.color = darkColor;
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

        // SCROLL_DOWN runs the timed descent, and SCROLL_UP eases back up to a cell boundary and
        // ends the spin.
        switch (m_ScrollType)
        {
            case ScrollType.SCROLL_DOWN:
                {
                    m_ScrollDelay -= Time.deltaTime;

                    if (m_ScrollDelay > 0)
                    {
                        break;
                    }

                    m_ScrollTime += Time.deltaTime;

                    if (m_ScrollTime < m_MaxScrollTime)
                    {
                        // sin(t/T·π) rises from 0 to a peak at T/2 and falls back. m_ScrollSpeed
                        // is a per-frame distance, scaled by deltaTime·targetFrameRate to keep the
                        // speed even when frames are uneven.
                        float posOffset = Mathf.Sin(m_ScrollTime / m_MaxScrollTime * Mathf.PI) * m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                        transform.position += Vector3.down * posOffset;

                        // Below the finish bound, the overshoot is carried onto the start bound so
                        // spacing on the reel is kept.
                        if (transform.position.y - m_FinishPositionY < 0)
                        {
                            transform.position = new Vector3(transform.position.x, m_StartPositionY + transform.position.y - m_FinishPositionY, transform.position.z);
                        }

                        m_ShiftedDistance += posOffset;
                        // The check is an equality, so it fires only on a frame where the
                        // rounded-up cell count is exactly 20. Otherwise the else branch applies
                        // the jump when time runs out.
                        if (m_CanRandomize == true && Mathf.CeilToInt(m_ShiftedDistance / m_CellHeight) == m_ShiftedCellsToRamdomized)
                        {
                            MoveOn(m_RandomIndex);
                            m_CanRandomize = false;
                        }
                    }
                    else
                    {
                        if (m_CanRandomize == true)
                        {
                            MoveOn(m_RandomIndex);
                            m_CanRandomize = false;
                        }
                        // Rounds up to the cell boundary at or above the symbol, so the settle
                        // phase only ever moves upward.
                        m_TargetCellPosY = Mathf.CeilToInt(transform.position.y / m_CellHeight) * m_CellHeight;
                        m_ScrollType = ScrollType.SCROLL_UP;

                        int index = Mathf.CeilToInt(m_TargetCellPosY/ m_CellHeight) + 1;
                        m_SlotMachine.OnSymbolFinished(m_ReelIndex, index, this);
                    }
                }
                break;

            case ScrollType.SCROLL_UP:
                {
                    if (transform.position.y < m_TargetCellPosY)
                    {
                        transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                    }
                    else
                    {
                        transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                        m_IsScrollingActive = false;

                        int index = Mathf.CeilToInt(m_TargetCellPosY / m_CellHeight) + 1;
                        m_SlotMachine.OnSymbolStopped(m_ReelIndex, index, this);
                    }
                }
                break;
        }
        
        CheckVisibleState();
    }

    /// <summary>
    /// The visible band is ±(SymbolsCount+1)/2 cells around zero. With SymbolsCount 3 and cell 1
    /// that is ±2. Outside it the renderers and animator are disabled.
    /// </summary>
    private void CheckVisibleState()
    {
        float minY = -(CSlotMachineBase.SymbolsCount + 1) * m_CellHeight/2f;
        float maxY = (CSlotMachineBase.SymbolsCount + 1) * m_CellHeight/2f;

        m_IsVisible = transform.position.y <= maxY && transform.position.y >= minY;

        GetComponent<SpriteRenderer>().enabled = m_IsVisible;
        m_LastCadrSpriteRenderer.enabled = m_IsVisible;
        GetComponent<Animator>().enabled = m_IsVisible;
    }

    public override bool IsWild()
    {
        return Type == ESymbolTypeEmperorOfChina.ST_WILD;
    }

    public override bool IsScatter()
    {
        return Type == ESymbolTypeEmperorOfChina.ST_SCATTER;
    }
}
