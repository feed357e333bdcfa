/*
 * Runs the card risk round: a panel slides in, the dealer card and the player cards get random
 * card data, and the dealer card opens while the player cards turn face down. When the player
 * picks a card, clicks are switched off and the slot machine is told. Once that card is open, the
 * others open and the dealer's card type is compared with the picked one. The result goes back to
 * the slot machine after a delay. Init must run first because every other step calls into the
 * stored slot machine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameBookOfRaDeluxe : CRiskGameBase
{
    public List<CCardData> CardsList;

    public float MovePanelSpeed = 7f;

    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    public Sprite BackCardSprite;

    public GameObject Panel;

    public CCard DealerCard;
    public List<CCard> PlayerCards = new List<CCard>();

    /// <summary>
    /// Drives Update: only SHOW or HIDE moves the panel, and INACTIVE skips all work.
    /// </summary>
    private ETransType m_TransType;

    private Vector3 PanelHidePosition = new Vector3( 0.0f, 4.5f, 1.0f );
    private Vector3 PanelShowPosition = new Vector3( 0.0f, 0.0f, 1.0f );
    /// <summary>
    /// Compared with a squared distance, so the panel snaps once it is within about 0.022 units of
    /// its target.
    /// </summary>
    private float MinTransformOffset = 0.0005f;

    private CSlotMachineBookOfRaDeluxe m_SlotMachine;

    public void Init( CSlotMachineBookOfRaDeluxe _SlotMachine )
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        DealerCard.Init( this, BackCardSprite, true );
        foreach ( var Card in PlayerCards )
            Card.Init( this, BackCardSprite, false );
    }

    /// <summary>
    /// Card data is rolled on every call. If the panel is already up, the cards are only re-flipped
    /// and it does not slide in again.
    /// </summary>
    public void ShowPanel()
    {
        SetCardsData();

        if ( Panel.activeSelf == false )
        {
            DealerCard.SetStartState();
            foreach ( var Card in PlayerCards )
                Card.SetStartState();

            // Starts above the screen so that Update can slide it down to PanelShowPosition.
            Panel.transform.position = PanelHidePosition;
            Panel.SetActive( true );

            m_TransType = ETransType.PTT_SHOW;
            m_SlotMachine.m_ButtonsAudio.PlayOneShot( m_SlotMachine.InfoClose );
        }
        else
            ShowStartCards( false );
    }

    public void HidePanel()
    {
        m_TransType = ETransType.PTT_HIDE;
    }

    public override float GetOpeningCardTime()
    {
        return OpeningCardTime;
    }

    private void Update()
    {
        if ( m_TransType == ETransType.PTT_INACTIVE )
            return;

        Vector3 TargetPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
        // The blend factor is capped at 1. With a long frame the panel lands on the target and
        // never moves past it.
        Panel.transform.position = Vector3.Lerp( Panel.transform.position, TargetPosition, Mathf.Min( MovePanelSpeed * Time.deltaTime, 1.0f ) );

        if ( Vector3.SqrMagnitude( Panel.transform.position - TargetPosition ) < MinTransformOffset )
        {
            Panel.transform.position = TargetPosition;

            // Callbacks run before the state goes back to INACTIVE, so this branch fires once per
            // slide.
            if ( m_TransType == ETransType.PTT_SHOW )
                OnPanelShowed();
            else if ( m_TransType == ETransType.PTT_HIDE )
                OnPanelHided();

            m_TransType = ETransType.PTT_INACTIVE;
        }
    }

    /// <summary>
    /// Picks the dealer card and then four indexes for the player cards, two below the dealer index
    /// and two above it, using Random.Range whose int maximum is exclusive. For example, with 13
    /// cards and dealer index 6, the candidates are 0–1, 3–4, 7–8 and 10–11.
    /// </summary>
    private void SetCardsData()
    {
        int CardsCount = CardsList.Count;
        // The dealer index falls in 2..CardsCount-4, which leaves room on both sides.
        int DealerCardDataIndex = UnityEngine.Random.Range( 2, CardsCount - 3 );

        DealerCard.SetData( CardsList[DealerCardDataIndex] );

        List<int> CardsDataIndexes = new List<int>();
        CardsDataIndexes.Add( UnityEngine.Random.Range( 0, ( DealerCardDataIndex - 1 ) / 2 ) );
        CardsDataIndexes.Add( UnityEngine.Random.Range( ( DealerCardDataIndex / 2 ), DealerCardDataIndex - 1 ) );
        CardsDataIndexes.Add( UnityEngine.Random.Range( ( DealerCardDataIndex + 1 ), ( CardsCount - DealerCardDataIndex ) / 2 + DealerCardDataIndex ) );
        CardsDataIndexes.Add( UnityEngine.Random.Range( ( CardsCount - DealerCardDataIndex ) / 2 + DealerCardDataIndex + 1, CardsCount - 1 ) );

        // Each player card takes a random remaining candidate, and that candidate is removed so no
        // index is handed out twice.
        foreach ( CCard Card in PlayerCards )
        {
            int Index = UnityEngine.Random.Range( 0, CardsDataIndexes.Count );
            Card.SetData( CardsList[CardsDataIndexes[Index]] );
            CardsDataIndexes.RemoveAt( Index );
        }
    }

    /// <summary>
    /// The dealer card opens at once. Player card i turns face down after
    /// (i+1)×OpeningCardDelayTime, so the cards close one after another.
    /// </summary>
    private void ShowStartCards( bool _IsFirstGame )
    {
        float DeltaTime = 0.0f;
        StartCoroutine( DelayAction( DeltaTime, () =>
        {
            DealerCard.OpenCard();
        } ) );

        int CardsCount = PlayerCards.Count;
        for ( int i = 0; i < CardsCount; ++i )
        {
            DeltaTime += OpeningCardDelayTime;
            // Copied into a local so that each delayed lambda keeps its own card.
            var Card = PlayerCards[i];

            StartCoroutine( DelayAction( DeltaTime, () =>
            {
                Card.CloseCard();
            } ) );
        }
    }

    private IEnumerator DelayAction( float _DeltaTime, Action _Callback )
    {
        yield return new WaitForSeconds( _DeltaTime );

        _Callback();
    }

    private void OnPanelShowed()
    {
        ShowStartCards( true );
    }

    private void OnPanelHided()
    {
        Panel.SetActive( false );
        m_SlotMachine.OnRiskGameHided();
    }

    /// <summary>
    /// Switches off clicks on every player card so that only one card can be picked per round.
    /// </summary>
    public override void OnCardSelected()
    {
        foreach ( var Card in PlayerCards )
            Card.SetClickEnabled( false );

        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened( ECardType _SeceldetCardType )
    {
        float DeltaTime = 0.0f;
        int CardsCount = PlayerCards.Count;
        // DeltaTime stays 0 in this loop, so every card that is still closed opens at the same
        // moment.
        for ( int i = 0; i < CardsCount; ++i )
        {
            var Card = PlayerCards[i];
            if ( Card.IsOpen() )
                continue;

            StartCoroutine( DelayAction( DeltaTime, () =>
            {
                Card.OpenCard();
            } ) );
        }

        // A lower dealer card type means a win, a higher one a loss, and an equal one a dead heat.
        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if ( DealerCard.GetCardType() < _SeceldetCardType )
            Result = ERiskResult.RR_Won;
        else if ( DealerCard.GetCardType() > _SeceldetCardType )
            Result = ERiskResult.RR_Lost;

        // The result is reported only after one card-opening time, so the last cards can finish
        // opening before the slot machine reacts.
        DeltaTime += OpeningCardTime;
        StartCoroutine( DelayAction( DeltaTime, () =>
        {
            m_SlotMachine.OnRiskGameFinished( Result );
        } ) );
    }

    private enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }
}
