/*
 * Runs the card risk game on a sliding panel. Each round picks a dealer card and deals four player
 * values around it, two below and two above. Coroutines then open and close cards on staggered
 * delays. Picking a card compares its type with the dealer's and, after the opening time, reports
 * won, lost or dead heat to the slot machine. Init must run first so that every card is bound to
 * this game and the back sprite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CRiskGameFruitsOfRa : CRiskGameBase
{
    enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE,
    }

    public float MovePanelSpeed = 7.0f;
    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    public List<CCardData> CardsList;

    public GameObject Panel;

    public List<CCard> PlayerCards = new List<CCard>();
    public CCard DealerCard;

    public Sprite BackCardSprite;

    private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
    private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
    private float MinTransformOffset = 0.0005f;

    private ETransType m_TransType;
    private CSlotMachineFruitsOfRa m_SlotMachine;

    public void Init(CSlotMachineFruitsOfRa _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
 
        m_TransType = ETransType.PTT_INACTIVE;

        DealerCard.Init(this, BackCardSprite, true);
        foreach (CCard card in PlayerCards)
        {
            card.Init(this, BackCardSprite, false);
        }
    }

    public void ShowPanel()
    {
        SetCardsData();

        // If the panel is already up, as in a repeated round, the slide and card reset are skipped
        // and the cards are just dealt again.
        if (!Panel.activeSelf)
        {            
            DealerCard.SetStartState();
            foreach (CCard card in PlayerCards)
            {
                card.SetStartState();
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

    // Update is called once per frame
    void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE)
            return;

        Vector3 DesPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;

        Panel.transform.position = Vector3.Lerp(Panel.transform.position, DesPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));
        
        float SqrMagnitude = Vector3.SqrMagnitude(Panel.transform.position - DesPosition);
        if (SqrMagnitude >= MinTransformOffset)
            return;

        Panel.transform.position = DesPosition;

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

    private void SetCardsData()
    {
        int CardsCount = CardsList.Count;

        // Random.Range with ints excludes the upper bound, so the dealer index lies in [2,
        // CardsCount − 4]. With 13 cards that is 2 to 9.
        int DealerCardIndex = Random.Range(2, CardsCount - 3);
        DealerCard.SetData(CardsList[DealerCardIndex]);

        // создаём массив индексов, по которым доступны базовые карты
        List<int> PayerCardsIndexes = new List<int>();
        // Draws two indices below the dealer and two above. With 13 cards and dealer 6, the ranges
        // are [0,2), [3,5), [7,9) and [10,12). At most four player cards can be served, because
        // each card removes one entry from the list.
        PayerCardsIndexes.Add(Random.Range(0, (DealerCardIndex - 1) / 2));
        PayerCardsIndexes.Add(Random.Range(DealerCardIndex / 2, DealerCardIndex - 1));
        PayerCardsIndexes.Add(Random.Range(DealerCardIndex + 1, (CardsCount - DealerCardIndex) / 2 + DealerCardIndex));
        PayerCardsIndexes.Add(Random.Range((CardsCount - DealerCardIndex) / 2 + DealerCardIndex + 1, CardsCount - 1));

        foreach (CCard card in PlayerCards)
        {
            int DataIndex = Random.Range(0, PayerCardsIndexes.Count);
            card.SetData(CardsList[PayerCardsIndexes[DataIndex]]);
            PayerCardsIndexes.RemoveAt(DataIndex);
        }
    }

    /// <summary>
    /// The dealer card opens at once. Each player card closes OpeningCardDelayTime later than the
    /// one before: at 0.2 s, 0.4 s, and so on.
    /// </summary>
    private void ShowStartCards(bool _IsFirstGame)
    {
        float Time = 0.0f;

        StartCoroutine(DelayAction(Time, delegate ()
        {
            DealerCard.OpenCard();
        }));

        int ClosedCardsCount = PlayerCards.Count; 

        for (int CardIndex = 0; CardIndex < ClosedCardsCount; CardIndex++)
        {
            Time += OpeningCardDelayTime;
            // A fresh local variable per iteration, so each delegate closes over its own card.
            CCard Card = PlayerCards[CardIndex];
            StartCoroutine(DelayAction(Time, delegate () 
            {
                Card.CloseCard();
            }));
        }
    }

    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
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

    /// <summary>
    /// Clicks are disabled on all player cards first, so only one pick counts.
    /// </summary>
    public override void OnCardSelected()
    {
        foreach (CCard Card in PlayerCards)
        {
            Card.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float Time = 0.0f;

        // Time is not increased in this loop, so all unopened cards open together straight away.
        for (int CardIndex = 0; CardIndex < PlayerCards.Count; CardIndex++)
        {
            CCard Card = PlayerCards[CardIndex];

            if (Card.IsOpen())
                continue;
            
            StartCoroutine(DelayAction(Time, delegate ()
            {
                Card.OpenCard();
            }));
        }

        // The comparison uses ECardType ordering: a dealer card lower than the pick means a win,
        // higher means a loss, and equal means a dead heat.
        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if (DealerCard.GetCardType() < _SeceldetCardType)
            Result = ERiskResult.RR_Won;
        else if (DealerCard.GetCardType() > _SeceldetCardType)
            Result = ERiskResult.RR_Lost;
        
        // The result is reported OpeningCardTime later, after the cards have had time to open.
        Time += OpeningCardTime;
        StartCoroutine(DelayAction(Time, delegate ()
        {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
