/*
 * Symbol ids for JuiceFruits and the component that moves one symbol along its reel. After Init,
 * each StartSpin lets Update scroll the symbol down on a sine speed curve. The symbol wraps from
 * finish Y back to start Y and jumps once by a random cell count. It then eases up onto a cell
 * boundary and calls OnSymbolFinished, then OnSymbolStopped, on the slot machine.
 */
using UnityEngine;

/// <summary>
/// ST_1 is 0 after ST_INVALID at -1, so ST_WILD is 11 and ST_SCATTER is 12.
/// </summary>
public enum ESymbolTypeJuiceFruits
{
	ST_INVALID = -1, 
	ST_1, 
	ST_2, 
	ST_3, 
	ST_4, 
	ST_5, 
	ST_6, 
	ST_7, 
	ST_8, 
	ST_9, 
	ST_10, 
	ST_11,
	ST_WILD,
	ST_SCATTER,
}

/// <summary>
/// Init must run first, because the other methods use the animator, cell height and LastCadr
/// renderer it caches.
/// </summary>
public class CSymbolJuiceFruits : CSymbolBase
{
    public string				Prefix;
	public ESymbolTypeJuiceFruits				Type;
	public CPayData[]			PayData;
	public Sprite				BonusIconOnReeel;
	public Sprite				BonusIconOnHUD;
    public Material				DefaultMaterial;
    public Material				GrayScaleMaterial;
    /// <summary>
    /// Its renderer gets the same color and visibility changes as this symbol's own renderer.
    /// </summary>
    public GameObject LastCadr;

    enum ScrollType
    {
        SCROLL_DOWN,
        SCROLL_UP,
    }
    float BaseOrder = 1000.0f;
    float m_ScrollSpeed;
    float m_MaxScrollTime;
    float m_ScrollTime;
    float m_ScrollDelay;
    bool m_IsScrollingActive;
    ScrollType m_ScrollType;

    float m_ReversScrollSpeed = 2.5f;
    float m_CellHeight;
    float m_TargetCellPosY;

    CSlotMachineJuiceFruits m_SlotMachine;

    int m_ReelIndex;
    float m_StartPositionY;
    float m_FinishPositionY;
    Animator m_Animator;
    RuntimeAnimatorController m_BaseAnimatorController;
    /// <summary>
    /// State that HideWonEffect plays: Base, or Bonus after SetBonusAnimatorController until MoveOn
    /// sets it back.
    /// </summary>
    string m_StateName = "Base";
    float m_ShiftedDistance;
    int m_ShiftedCellsToRamdomized = 20;
    int m_RandomIndex;
    bool m_CanRandomize;
    Color m_BaseColor;

    SpriteRenderer m_LastCadrSpriteRenderer;
 
    public void Init(CSlotMachineJuiceFruits _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY)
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

    public void StartSpin(float _MaxScrollTime, float _ScrollSpeed, float _ScrollDelay, int _RandomIndex)
    {
        HideWonEffect();

        m_IsScrollingActive     = true;
        m_MaxScrollTime         = _MaxScrollTime;
        m_ScrollDelay           = _ScrollDelay;
        m_ScrollSpeed           = _ScrollSpeed;
        m_ScrollTime            = 0.0f;
        m_ScrollType            = ScrollType.SCROLL_DOWN;

        m_RandomIndex           = _RandomIndex;
        m_ShiftedDistance       = 0.0f;
        m_CanRandomize          = true;
    }

    /// <summary>
    /// Lengthens the down phase and sets a new speed; it is ignored once easing up has begun.
    /// </summary>
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        if (m_ScrollType != ScrollType.SCROLL_DOWN)
            return;

        m_MaxScrollTime += _ScrollTime;
        m_ScrollSpeed = _ScrollSpeed;
    }

    /// <summary>
    /// Jumps to 90% of the down phase, so the symbol slows from about 0.31 of peak speed to zero.
    /// </summary>
    public void StopSpin()
    {
        if(m_ScrollType == ScrollType.SCROLL_DOWN)
            m_ScrollTime = m_MaxScrollTime*0.9f;
    }

    /// <summary>
    /// Shifts the symbol down by _Index cells, wrapping within the strip; float % keeps the sign of
    /// the dividend. Example: with cell 1, start 3, finish -3 and _Index 8, -8 % 6 = -2, so y -2
    /// becomes -4, which wraps to 3 - 4 + 3 = 2.
    /// </summary>
    public void MoveOn(int _Index)
    {
        float index = -_Index*m_CellHeight%(m_StartPositionY - m_FinishPositionY);

        float yPos = transform.position.y + index;
        if (yPos <= m_FinishPositionY)
            yPos = m_StartPositionY + yPos - m_FinishPositionY;
        else if (yPos >= m_StartPositionY)
            yPos = m_FinishPositionY + yPos - m_StartPositionY;

        transform.position = new Vector3(transform.position.x, yPos, transform.position.z);

        CheckVisibleState();
        SetDefaultMode();
        SetBaseAnimatorController();
        // SetBaseAnimatorController has already played the old state name, so Base is set before
        // the final HideWonEffect to make the base state the one that plays.
        m_StateName = "Base";

        HideWonEffect();
    }

    public void SetPosition(Vector2 _Position)
    {
        transform.position = new Vector3(_Position.x, _Position.y, BaseOrder);
        CheckVisibleState();
    }

    public void ShowWonEffect(EWonType _WonType)
    {
        SetDefaultMode();
        string animationName = "BaseWon";
        m_Animator.PlayInFixedTime(animationName);
    }

    public void HideWonEffect()
    {
        m_Animator.PlayInFixedTime(m_StateName);
    }

    public ESymbolTypeJuiceFruits GetSymbolType()
    {
        return Type;
    }

    /// <summary>
    /// Computes ceil(y / cell height) + 1: with cell height 2, y 0 gives 1 and y -2 gives 0.
    /// </summary>
    public int GetIndexOnReel()
    {
        return (int)Mathf.Ceil(transform.position.y/m_CellHeight) + 1;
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
	/// The first matching Count wins, and the result is -1 when none matches, as with counts 3, 4,
	/// 5 and a request for 2.
	/// </summary>
	public int GetCost(int _Count)
	{
		int res = -1;
		foreach (CPayData data in PayData)
			if (data.Count == _Count)
				return data.Cost;
		return res;
	}
	
	/// <summary>
	/// Smallest Count, capped at the reel count: 5 reels with counts 3, 4, 5 give 3, and an empty
	/// PayData gives 5.
	/// </summary>
	public int GetMinSize()
	{
		int minSzie = m_SlotMachine.GetReelsCount();
		foreach (CPayData data in PayData)
			if (data.Count < minSzie)
				minSzie = data.Count;
		return minSzie;
	}

    public void SetBaseColor()
    {
        GetComponent<SpriteRenderer>().color = m_BaseColor;

        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    /// <summary>
    /// Halves the RGB of m_BaseColor and keeps alpha, so repeated calls do not compound: (1, 0.8,
    /// 0.6) becomes (0.5, 0.4, 0.3).
    /// </summary>
    public void SetDarkColor()
    {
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

    void Update()
    {
        if (!m_IsScrollingActive)
            return;

        switch (m_ScrollType)
        {
            case ScrollType.SCROLL_DOWN:

                // The delay counts down first, and the symbol does not move while it stays
                // positive.
                m_ScrollDelay -= Time.deltaTime;
                if (m_ScrollDelay > 0.0f)
                    break;

                m_ScrollTime += Time.deltaTime;
                if (m_ScrollTime < m_MaxScrollTime)
                {
                    // Speed follows sin(t/T·π), which is zero at both ends and peaks at T/2.
                    // Multiplying by deltaTime and targetFrameRate makes m_ScrollSpeed a distance
                    // per frame at the target rate; for example, 0.1 at 60 fps moves 0.1 units per
                    // frame at the peak.
                    float currentScrollSpeed = Mathf.Sin(m_ScrollTime/m_MaxScrollTime*Mathf.PI)*m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
                    transform.position += Vector3.down * currentScrollSpeed;

                    // Overshoot below finish wraps to start: with finish -3 and start 3, y -3.2
                    // becomes 2.8.
                    float overDistance = transform.position.y - m_FinishPositionY;
                    if (overDistance < 0.0f)
                        transform.position = new Vector3(transform.position.x, m_StartPositionY + overDistance, transform.position.z);

                    m_ShiftedDistance += currentScrollSpeed;

                    // When the scrolled distance reaches the 20th cell, the symbol jumps by
                    // m_RandomIndex once.
                    if (m_CanRandomize && Mathf.CeilToInt(m_ShiftedDistance/m_CellHeight) == m_ShiftedCellsToRamdomized)
                    {
                        MoveOn(m_RandomIndex);
                        m_CanRandomize = false;
                    }
                }
                else
                {
                    // If the jump is still pending, it happens before the target is taken, so the
                    // snap uses the final position.
                    if (m_CanRandomize)
                    {
                        MoveOn(m_RandomIndex);
                        m_CanRandomize = false;
                    }
                    // Takes the nearest cell boundary at or above y: with cell 2, y 3.1 gives 4.
                    // That is reported as index 4/2 + 1 = 3 here and again to OnSymbolStopped.
                    m_TargetCellPosY = Mathf.CeilToInt(transform.position.y/m_CellHeight) * m_CellHeight;
                    m_ScrollType = ScrollType.SCROLL_UP;
                    int index = (int)Mathf.Ceil(m_TargetCellPosY/m_CellHeight) + 1;
                    m_SlotMachine.OnSymbolFinished(m_ReelIndex, index, this);
                }
                break;
            case ScrollType.SCROLL_UP:
                if (transform.position.y < m_TargetCellPosY)
                    transform.position += Vector3.up * m_ReversScrollSpeed * Time.deltaTime;
                else
                {
                    transform.position = new Vector3(transform.position.x, m_TargetCellPosY, transform.position.z);
                    m_IsScrollingActive = false;
                    int index = (int)Mathf.Ceil(m_TargetCellPosY/m_CellHeight) + 1;
                    m_SlotMachine.OnSymbolStopped(m_ReelIndex, index, this);
                }
                break;
        }

        CheckVisibleState();
    }

    bool m_IsVisible;
    void CheckVisibleState()
    {
        // The visible band is ±(SymbolsCount + 1) × cell height / 2; SymbolsCount 3 with cell 2
        // gives ±4. Outside it, both renderers and the Animator are switched off.
        float maxVectical = ((CSlotMachineBase.SymbolsCount+1)*m_CellHeight)/2.0f;
        float minVectical = -((CSlotMachineBase.SymbolsCount+1)*m_CellHeight)/2.0f;

        m_IsVisible = transform.position.y <= maxVectical  &&  transform.position.y >= minVectical;
        GetComponent<SpriteRenderer>().enabled = m_IsVisible;

        m_LastCadrSpriteRenderer.enabled = m_IsVisible;

        GetComponent<Animator>().enabled = m_IsVisible;
    }

    public override bool IsWild()		// wild
    {
	    return Type == ESymbolTypeJuiceFruits.ST_WILD;
    }

    public override bool IsScatter()	// scatter
    {
	    return Type == ESymbolTypeJuiceFruits.ST_SCATTER;
    }
}
