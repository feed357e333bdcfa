/*
 * Moves one reel symbol through a spin in Update. First comes a falling phase with a sine speed
 * curve that wraps the symbol from the bottom bound back to the top, then a slow rise to the
 * nearest cell boundary. Partway down, MoveOn shifts it by the random index from StartSpin. The
 * slot machine gets OnSymbolFinished when the fall ends and OnSymbolStopped when the rise ends.
 * The same object handles culling outside the visible band, animator and color modes, and its pay
 * table. Init must run first, as it stores the cell height, bounds and renderers these use.
 */
using UnityEngine;

public class CSymbolTheMoneysTime : CSymbolBase
{
	public string Prefix;
	public ESymbolTypeTheMoneysTime Type;
	public CPayData[] PayData;

	public Sprite      BonusIconOnReeel;
	public Sprite      BonusIconOnHUD;

	public Material    DefaultMaterial;
	public Material    GrayScaleMaterial;

	public GameObject  LastCadr;

	/// <summary>
	/// Used as the z coordinate by SetPosition.
	/// </summary>
	private float      BaseOrder = 1000;

	private enum ScrollType
	{
		SCROLL_DOWN,
		SCROLL_UP
	}
	private float      m_ScrollSpeed;
	private float      m_MaxScrollTime;
	private float      m_ScrollTime;
	private float      m_ScrollDelay;
	private bool       m_IsScrollingActive;
	private ScrollType m_ScrollType;
	private float      m_CellHeight;
	private float      m_TargetCellPosY;
	/// <summary>
	/// Speed of the final rise, in world units per second.
	/// </summary>
	private float      m_ReversScrollSpeed = 2.5f;

	private CSlotMachineTheMoneysTime m_SlotMachine;
	private int        m_ReelIndex;
	private float      m_StartPositionY;
	private float      m_FinishPositionY;
	private Animator   m_Animator;

	private RuntimeAnimatorController m_BaseAnimatorController;

	/// <summary>
	/// Cells of fall after which the random shift is applied.
	/// </summary>
	private int   m_ShiftedCellsToRamdomized = 20;
	private float m_ShiftedDistance;
	private int   m_RandomIndex;
	private bool  m_CanRandomize;
    private Color m_BaseColor;
	private SpriteRenderer m_LastCadrSpriteRenderer;
    private bool m_IsVisible;
    private string m_StateName = "Base";

    public void Init( CSlotMachineTheMoneysTime _SlotMachine, int _ReelIndex, float _StartPositionY, float _FinishPositionY ) {
		this.m_SlotMachine     = _SlotMachine;
		this.m_ReelIndex        = _ReelIndex;
		this.m_Animator        = this.GetComponent<Animator>();
		this.m_BaseAnimatorController = this.m_Animator.runtimeAnimatorController;
		this.m_CellHeight      = this.m_SlotMachine.GetCellSize().y;
		this.m_StartPositionY  = _StartPositionY;
		this.m_FinishPositionY = _FinishPositionY;
        this.m_BaseColor   = GetComponent<SpriteRenderer>().color;
	    this.m_LastCadrSpriteRenderer = this.LastCadr.GetComponent<SpriteRenderer>();

        gameObject.SetActive( true );
	}

	public void StartSpin( float _MaxScrollTime, float _ScrollSpeed, float _ScrollDelay, int _RandomIndex ) {
	    this.HideWonEffect();
		this.m_IsScrollingActive = true;
		this.m_MaxScrollTime     = _MaxScrollTime;
		this.m_ScrollDelay       = _ScrollDelay;
		this.m_ScrollSpeed       = _ScrollSpeed;

		this.m_ScrollTime      = 0;
		this.m_ScrollType      = ScrollType.SCROLL_DOWN;

		this.m_RandomIndex     = _RandomIndex;
		this.m_ShiftedDistance = 0;
		this.m_CanRandomize    = true;
    }

	/// <summary>
	/// Only lengthens the spin and changes its speed while the symbol is still falling; once the
	/// rise has begun, the call is ignored.
	/// </summary>
	public void СontinueSpin( float _ScrollTime, float _ScrollSpeed ) {
		if ( this.m_ScrollType != ScrollType.SCROLL_DOWN ) {
			return;
		}

		this.m_MaxScrollTime += _ScrollTime;
		this.m_ScrollSpeed    = _ScrollSpeed;
	}

	/// <summary>
	/// Skips to 90% of the scroll time, so only the slow tail of the sine curve remains, where
	/// speed is about 31% of the peak and falling.
	/// </summary>
	public void StopSpin() {
		if ( this.m_ScrollType == ScrollType.SCROLL_DOWN ) {
			this.m_ScrollTime = this.m_MaxScrollTime * 0.9f;
		}
	}

	/// <summary>
	/// Shifts down by _Index cells, reduced modulo the reel span, and wraps past either bound.
	/// Example: with cell 1, bounds 5 and −5, and index 13, −13 % 10 is −3, so y −4 becomes −7,
	/// which wraps to 5 − 7 + 5 = 3. The symbol is then reset to the default material, the base
	/// animator and the "Base" state.
	/// </summary>
	public void MoveOn( int _Index ) {
		float DistanceMove = -_Index * this.m_CellHeight % ( this.m_StartPositionY - this.m_FinishPositionY );

		float PositionY = this.transform.position.y + DistanceMove;
		if ( PositionY <= this.m_FinishPositionY ) {
			PositionY = this.m_StartPositionY + PositionY - this.m_FinishPositionY;
		} else if ( PositionY >= this.m_StartPositionY ) {
			PositionY = this.m_FinishPositionY + PositionY - this.m_StartPositionY;
		}

		this.transform.position = new Vector3( this.transform.position.x, PositionY, this.transform.position.z );
		CheckVisibleState();

        this.SetDefaultMode();
        this.SetBaseAnimatorController();
	    m_StateName = "Base";
		this.HideWonEffect();
    }

	public void SetPosition( Vector2 _Position ) {
		this.transform.position = new Vector3( _Position.x, _Position.y, this.BaseOrder );
	    CheckVisibleState();
	}

	/// <summary>
	/// Switches back to the default material and plays the "BaseWon" state.
	/// </summary>
	public void ShowWonEffect( EWonType _WonType ) {
        this.SetDefaultMode();

        string StateToPlay = "BaseWon";
	    this.m_Animator.PlayInFixedTime( StateToPlay );
	}

	/// <summary>
	/// Plays "Base" or "Bonus", whichever controller was last set.
	/// </summary>
	public void HideWonEffect() {
	    this.m_Animator.PlayInFixedTime( this.m_StateName );
    }

	public ESymbolTypeTheMoneysTime GetSymbolType() { return this.Type; }
	/// <summary>
	/// Ceiling of y in cells, plus one: y of 0 gives 1, 1.3 cells gives 3 and −2 cells gives −1.
	/// </summary>
	public int GetIndexOnReel() { return Mathf.CeilToInt( this.transform.position.y / this.m_CellHeight ) + 1; }
    public RuntimeAnimatorController GetAnimatorController() { return this.m_BaseAnimatorController; }

    public void SetBonusAnimatorController( RuntimeAnimatorController _BonusAnimatorController ) {
		this.m_Animator.runtimeAnimatorController = _BonusAnimatorController;
        m_StateName = "Bonus";
	    this.HideWonEffect();
    }

	public void SetBaseAnimatorController() { this.m_Animator.runtimeAnimatorController = this.m_BaseAnimatorController; this.HideWonEffect(); }

	public Sprite GetBonusIconOnReeel() { return this.BonusIconOnReeel; }
	public Sprite GetBonusIconOnHUD() { return this.BonusIconOnHUD; }

    public override CPayData[] GetPayData() { return this.PayData; }

	/// <summary>
	/// Returns the cost of the first entry with exactly this count, or −1 when none matches.
	/// </summary>
	public int GetCost( int _Count ) {
		const int NoCost = -1;
		foreach ( CPayData Data in this.PayData ) {
			if ( Data.Count == _Count ) {
				return Data.Cost;
			}
		}

		return NoCost;
	}

	/// <summary>
	/// Returns the smallest count in PayData, never above the reel count; an empty table gives the
	/// reel count.
	/// </summary>
	public int GetMinSize() {
		int ReelsCount = m_SlotMachine.GetReelsCount();
		int Result = ReelsCount;
		foreach ( CPayData Data in this.PayData ) {
			if ( Data.Count < Result ) {
				Result = Data.Count;
			}
		}
		return Result;
	}

    public void SetBaseColor() {
        GetComponent<SpriteRenderer>().color = m_BaseColor;
        m_LastCadrSpriteRenderer.color = m_BaseColor;
    }

    /// <summary>
    /// Halves red, green and blue but keeps alpha, on both the symbol and LastCadr renderers.
    /// </summary>
    public void SetDarkColor() {
        Color DarkColor = m_BaseColor;
        DarkColor.r /= 2f;
        DarkColor.g /= 2f;
        DarkColor.b /= 2f;
        GetComponent<SpriteRenderer>().color = DarkColor;
        m_LastCadrSpriteRenderer.color = DarkColor;
    }

    public void SetGrayScaleMode() {
    }

    public void SetDefaultMode() {
        GetComponent<SpriteRenderer>().material = DefaultMaterial;
    }

    /// <summary>
    /// While falling, the start delay counts down first. Each frame after that moves sin(t / max ·
    /// π) · speed · deltaTime · targetFrameRate, so at the target frame rate the symbol moves up to
    /// ScrollSpeed per frame, peaking at mid-spin and slowing to zero at both ends.
    /// </summary>
    private void Update() {
		if ( !this.m_IsScrollingActive ) {
			return;
		}

		switch ( this.m_ScrollType ) {
			case ScrollType.SCROLL_DOWN:
				this.m_ScrollDelay -= Time.deltaTime;
				if ( this.m_ScrollDelay <= 0.0f ) {
					this.m_ScrollTime += Time.deltaTime;
					if ( this.m_ScrollTime < this.m_MaxScrollTime ) {
						float MovedScrollSpeed = Mathf.Sin( ( this.m_ScrollTime / this.m_MaxScrollTime ) * Mathf.PI ) * this.m_ScrollSpeed * Time.deltaTime * Application.targetFrameRate;
						this.transform.position += Vector3.down * MovedScrollSpeed;

						float PositionByFinish = this.transform.position.y - this.m_FinishPositionY;
						// Below the bottom bound the overshoot is carried to the top, which keeps
						// the spacing between symbols.
						if ( PositionByFinish < 0.0f ) {
							this.transform.position = new Vector3( this.transform.position.x, this.m_StartPositionY + PositionByFinish, this.transform.position.z );
						}

						this.m_ShiftedDistance += MovedScrollSpeed;
						// Tests for equality, so a frame that skips past 20 cells misses this
						// check; the end of the fall then applies the shift, so it happens exactly
						// once per spin.
						if ( this.m_CanRandomize && Mathf.CeilToInt( this.m_ShiftedDistance / this.m_CellHeight ) == this.m_ShiftedCellsToRamdomized ) {
							MoveOn( this.m_RandomIndex );
							this.m_CanRandomize = false;
						}
					} else {
						if ( this.m_CanRandomize ) {
							MoveOn( this.m_RandomIndex );
							this.m_CanRandomize = false;
						}
						// The target is the cell boundary at or above the current y, so the rise
						// only moves upward. Example: cell 1 and y 2.3 give target 3 and index 4.
						this.m_TargetCellPosY = Mathf.CeilToInt( this.transform.position.y / this.m_CellHeight ) * this.m_CellHeight;
						this.m_ScrollType = ScrollType.SCROLL_UP;

						int Index = Mathf.CeilToInt( this.m_TargetCellPosY / this.m_CellHeight ) + 1;
						m_SlotMachine.OnSymbolFinished( this.m_ReelIndex, Index, this );
					}
				}
				break;
			case ScrollType.SCROLL_UP:
				if ( this.transform.position.y < this.m_TargetCellPosY ) {
					this.transform.position += Vector3.up * this.m_ReversScrollSpeed * Time.deltaTime;
				} else {
					// Snapped to the target, since the last upward step can pass it.
					this.transform.position = new Vector3( this.transform.position.x, this.m_TargetCellPosY, this.transform.position.z );
					this.m_IsScrollingActive = false;
					int Index = Mathf.CeilToInt( this.m_TargetCellPosY / this.m_CellHeight ) + 1;
					this.m_SlotMachine.OnSymbolStopped( this.m_ReelIndex, Index, this );
				}
				break;
		}
		CheckVisibleState();
	}

    /// <summary>
    /// The visible band is ±(SymbolsCount + 1) / 2 cells, e.g. ±2 cells for 3 symbols. Outside it
    /// the sprite, the LastCadr sprite and the Animator are all disabled. Runs every frame of a
    /// spin and after each repositioning.
    /// </summary>
    private void CheckVisibleState() {
        float Top  = (CSlotMachineBase.SymbolsCount + 1) * this.m_CellHeight / 2f;
        float Bottom = -(CSlotMachineBase.SymbolsCount + 1) * this.m_CellHeight / 2f;
        this.m_IsVisible = ( this.transform.position.y <= Top && this.transform.position.y >= Bottom);
        this.GetComponent<SpriteRenderer>().enabled = this.m_IsVisible;
        this.m_LastCadrSpriteRenderer.enabled = this.m_IsVisible;
        this.GetComponent<Animator>().enabled = this.m_IsVisible;
    }

	public override bool IsWild() { return this.Type == ESymbolTypeTheMoneysTime.ST_WILD; }
	public override bool IsScatter() { return this.Type == ESymbolTypeTheMoneysTime.ST_SCATTER; }
}
