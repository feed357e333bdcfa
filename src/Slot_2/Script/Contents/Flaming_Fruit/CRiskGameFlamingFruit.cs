/*
 * Runs a card risk round: the dealer card is drawn, then player cards from below and above it. The
 * panel slides in, or cards are reopened if it is already open. The dealer card opens while the
 * player cards close in a staggered order. Picking a card disables further clicks and notifies the
 * slot machine. When the picked card opens, the rest are revealed and compared with the dealer's.
 * The result goes back after OpeningCardTime, and HidePanel slides the panel out and deactivates
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Collections;

public class CRiskGameFlamingFruit : CRiskGameBase
{
    public List<CCardData> CardsList;
    public Sprite BackCardSprite;
    public GameObject Panel;
    public CCard DealerCard;
    public List<CCard> PlayerCards = new List<CCard>();

    public float MovePanelSpeed = 7f;
    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;
    Vector3 PanelHidePosition = new Vector3(0f, 4.5f, 1f);
    Vector3 PanelShowPosition = new Vector3(0f, 0f, 1f);
    float MinTransformOffset = 0.0005f;



    private enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }

    private ETransType m_TransType;
    private CSlotMachineFlamingFruit m_SlotMachine;



    public void Init(CSlotMachineFlamingFruit _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;
        DealerCard.Init(this, BackCardSprite, true);
        foreach(CCard element in PlayerCards)
        {
            element.Init(this, BackCardSprite, false);
        }
    }

    public void ShowPanel()
    {
        SetCardsData();

        // A panel already on screen is not slid in again; only the new cards are dealt.
        if(!Panel.activeSelf)
        {
            DealerCard.SetStartState();

            foreach(CCard element in PlayerCards)
            {
                element.SetStartState();
            }

            Panel.transform.position = PanelHidePosition;
            Panel.SetActive(true);

            m_TransType = ETransType.PTT_SHOW;

            m_SlotMachine.m_ButtonsAudio.PlayOneShot(m_SlotMachine.InfoClose);
        }
        else
        {
            ShowStartCards(false);
        }
    }

    public void HidePanel()
    {
        m_TransType = ETransType.PTT_HIDE;
    }
    
    public override float GetOpeningCardTime()
    {
        return OpeningCardTime;
    }

    void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE)
        {
            return;
        }

        Vector3 TargetPosition = (m_TransType == ETransType.PTT_SHOW) ? PanelShowPosition : PanelHidePosition;

        Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1f));
        if (Vector3.SqrMagnitude(Panel.transform.position - TargetPosition) < MinTransformOffset)
        {
            Panel.transform.position = TargetPosition;

            if (m_TransType == ETransType.PTT_SHOW)
            {
                OnPanelShowed();
            }
            else if (m_TransType == ETransType.PTT_HIDE)
            {
                OnPanelHided();
            }

            m_TransType = ETransType.PTT_INACTIVE;
        }
    }

    private void SetCardsData()
    {
        int cardsCount = CardsList.Count;
        // Integer Random.Range excludes the maximum, so the dealer index falls in [2, count-4].
        // This leaves room for cards below and above it.
        int dealerCardIndex = UnityEngine.Random.Range(2, cardsCount - 3);

        DealerCard.SetData(CardsList[dealerCardIndex]);

        List<int> playerIndexValues = new List<int>();
        // Two indices come from below the dealer and two from above. With 13 cards and dealer 6
        // the ranges are [0,2), [3,5), [7,9) and [10,12).
        playerIndexValues.Add(UnityEngine.Random.Range(0, (dealerCardIndex - 1) / 2));
        playerIndexValues.Add(UnityEngine.Random.Range(dealerCardIndex / 2, dealerCardIndex - 1));
        playerIndexValues.Add(UnityEngine.Random.Range(dealerCardIndex + 1, (cardsCount - dealerCardIndex) / 2 + dealerCardIndex));
        playerIndexValues.Add(UnityEngine.Random.Range((cardsCount - dealerCardIndex) / 2 + dealerCardIndex + 1, cardsCount - 1));
        

        // Each player card takes a random remaining index once, so PlayerCards can hold at most
        // four cards.
        foreach(CCard card in PlayerCards)
        {
            int index = UnityEngine.Random.Range(0, playerIndexValues.Count);
            card.SetData(CardsList[playerIndexValues[index]]);
            playerIndexValues.RemoveAt(index);
        }
    }

    private void ShowStartCards(bool _IsFirstGame)
    {
        float delay = 0f;
        StartCoroutine( DelayAction(delay, ()=>{
            DealerCard.OpenCard();
        }));

        // Player cards close at 0.2, 0.4, ... seconds with the default OpeningCardDelayTime, after
        // the dealer card opens.
        for(int i = 0; i < PlayerCards.Count; i++)
        {
            delay += OpeningCardDelayTime;
            // Copied to a local so each closure keeps its own card.
            CCard Card = PlayerCards[i];
            StartCoroutine( DelayAction(delay, ()=>{
                Card.CloseCard();
            }));
        }
    }

    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    private void OnPanelShowed()
    {
        ShowStartCards(true);
    }

    private void OnPanelHided()
    {
        Panel.SetActive(false);
        m_SlotMachine.OnRiskGameHided();
    }

    public override void OnCardSelected()
    {
        foreach(CCard card in PlayerCards)
        {
            card.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float delay = 0f;

        for(int i = 0; i < PlayerCards.Count; i++)
        {
            CCard Card = PlayerCards[i];
            if(Card.IsOpen())
            {
                continue;
            }
            StartCoroutine( DelayAction(delay, ()=>{
                Card.OpenCard();
            }));
        }

        ERiskResult Result = ERiskResult.RR_DeadHeat;

        // ECardType values are compared by order. A dealer card below the picked card wins, one
        // above loses, and equal values give a dead heat.
        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        }
        else if (DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }

        // The result is reported after one opening animation, so the reveals can finish first.
        delay += OpeningCardTime;
        StartCoroutine( DelayAction(delay, ()=>{
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
