/*
 * Drives one card of the risk game with a flip animation: it squeezes the card's x scale to zero,
 * swaps between the face and back sprites at the midpoint, and widens the card again. The risk
 * game supplies the flip time and back sprite in Init, and SetData supplies the face. Clicking a
 * closed player card tells the risk game it was selected and flips it open; once open, the card
 * reports its type back through OnCardOpened. Dealer cards ignore clicks and their collider is
 * never toggled.
 */
using UnityEngine;

//========================================================================
public class CCard : MonoBehaviour
{
    //------------------------------------------------------------------------
    private enum ECardState
    {
        /// <summary>
        /// OPENING and CLOSING animate in Update. OPEN and CLOSE are rest states in which Update
        /// does nothing.
        /// </summary>
        CS_OPENING = 0,
        CS_OPEN,
        CS_CLOSING,
        CS_CLOSE
    }
    private ECardState m_State;
    private ECardType m_Type;

    //------------------------------------------------------------------------
    private bool m_IsDealer;

    //------------------------------------------------------------------------
    private Sprite m_CardSprite;
    private Sprite m_BackSprite;
    private SpriteRenderer m_Renderer;

    //------------------------------------------------------------------------
    private float m_OpeningTimeout;
    private float m_OpeningTime;
    /// <summary>
    /// True until the sprite swap of the current flip happens. It is reset after each flip so the
    /// next flip swaps again.
    /// </summary>
    private bool m_NeedChangeSpite;

    //------------------------------------------------------------------------
    private bool m_IsSelected;

    //------------------------------------------------------------------------
    private CRiskGameBase m_RiskGame;
    private AudioSource m_Audio;

    //------------------------------------------------------------------------
    private Vector3 m_BaseScale;
    private Vector3 m_ClickScale;
    /// <summary>
    /// Example: a base scale of (2, 2, 1) becomes (1.94, 1.94, 1) while the card is pressed.
    /// </summary>
    private float ClickScaleFactor = 0.97f;

    //------------------------------------------------------------------------
    public void Init(CRiskGameBase _RiskGame, Sprite _BackSprite, bool _IsDealer)
    {
        m_RiskGame = _RiskGame;
        m_State = ECardState.CS_OPEN;
        m_IsDealer = _IsDealer;

        m_BackSprite = _BackSprite;
        m_OpeningTimeout = _RiskGame.GetOpeningCardTime();

        m_Renderer = GetComponent<SpriteRenderer>();
        m_Audio = GetComponent<AudioSource>();
        m_BaseScale = this.transform.localScale;

        m_ClickScale = new Vector3(m_BaseScale.x * ClickScaleFactor,
                                   m_BaseScale.y * ClickScaleFactor,
                                   1.0f);
    }

    //------------------------------------------------------------------------
    public void SetStartState()
    {
        // Puts the card at the flip midpoint with zero width and a swap pending. The state is
        // unchanged, so the next OpenCard or CloseCard swaps the sprite on its first frame and
        // plays only the widening half.
        m_NeedChangeSpite = true;
        this.transform.localScale = new Vector3(0.0f, m_BaseScale.y, 1.0f);
        m_OpeningTime = m_OpeningTimeout / 2.0f;
    }

    //------------------------------------------------------------------------
    public void SetData(CCardData _CardData)
    {
        m_IsSelected = false;
        m_Type = _CardData.m_Type;
        m_CardSprite = _CardData.m_Sprite;
        // A newly dealt player card becomes clickable again.
        SetClickEnabled(true);
    }

    //------------------------------------------------------------------------
    public void SetClickEnabled(bool _IsEnabled)
    {
        // Dealer cards are never looked up for a collider.
        if (!m_IsDealer)
        {
            BoxCollider2D Collider = this.GetComponent<BoxCollider2D>();
            Collider.enabled = _IsEnabled;
        }    
    }

    //------------------------------------------------------------------------
    public ECardType GetCardType()
    {
        return m_Type;
    }

    //------------------------------------------------------------------------
    public void OpenCard()
    {
        m_State = ECardState.CS_OPENING;

        m_Audio.Play();
    }

    //------------------------------------------------------------------------
    public void CloseCard()
    {
        m_State = ECardState.CS_CLOSING;

        m_Audio.Play();
    }

    //------------------------------------------------------------------------
    public bool IsOpen()
    {
        return m_State == ECardState.CS_OPEN;
    }
    
    //------------------------------------------------------------------------
    void Update()
    {
        if (m_State == ECardState.CS_OPEN || 
            m_State == ECardState.CS_CLOSE)
        {
            return;
        }

        // Time continues from where the last flip or SetStartState left it.
        m_OpeningTime += Time.deltaTime;

        if (m_OpeningTime >= m_OpeningTimeout / 2.0f &&
            m_NeedChangeSpite)
        {
            m_Renderer.sprite = m_State == ECardState.CS_OPENING 
                                ? m_CardSprite 
                                : m_BackSprite;
            m_NeedChangeSpite = false;
        }

        if (m_OpeningTime < m_OpeningTimeout)
        {
            // Width follows 1 - sin(pi * t / T): 1 at t = 0, 0 at t = T/2, and 1 again at T.
            // Example with T = 0.4 and t = 0.1: 1 - sin(pi/4) is about 0.29. The width is
            // absolute, not scaled by the base x.
            float Value = -Mathf.Sin(m_OpeningTime / m_OpeningTimeout * Mathf.PI) + 1.0f;

            this.transform.localScale = new Vector3(Value,
                                                    m_BaseScale.y,
                                                    1.0f);
        }
        else
        {
            // Snapping to the base scale removes any leftover width from the last partial frame.
            this.transform.localScale = m_BaseScale;
            m_OpeningTime = 0.0f;
            m_NeedChangeSpite = true;

            if (m_State == ECardState.CS_OPENING)
            {
                OnCardOpened();
            }
            else if (m_State == ECardState.CS_CLOSING)
            {
                OnCardClosed();
            }
        }
    }

    //------------------------------------------------------------------------
    private void OnCardOpened()
    {
        m_State = ECardState.CS_OPEN;

        if (m_IsSelected)
        {
            m_RiskGame.OnCardOpened(m_Type);   
        }

        m_IsSelected = false;
    }

    //------------------------------------------------------------------------
    private void OnCardClosed()
    {
        m_State = ECardState.CS_CLOSE;
    }

    //------------------------------------------------------------------------
    void OnMouseDown()
    {
        // Only a closed player card reacts. A press during a flip or on an open card does nothing.
        if (m_State != ECardState.CS_CLOSE || m_IsDealer)
        {
            return;
        }

        this.transform.localScale = m_ClickScale;
    }

    //------------------------------------------------------------------------
    void OnMouseUp()
    {
        // Unity calls OnMouseUp on release even when the pointer has left the collider, so the
        // state check here is what gates selection.
        if (m_State != ECardState.CS_CLOSE || m_IsDealer)
        {
            return;
        }

        // The risk game is told about the selection before the flip starts. The card type is
        // reported later from OnCardOpened, once the flip ends.
        m_RiskGame.OnCardSelected();
        this.transform.localScale = m_BaseScale;
        // Only a click sets this flag, so cards opened by OpenCard alone report nothing in
        // OnCardOpened.
        m_IsSelected = true;
        OpenCard();
    }
}
