/*
 * Runs the card risk round. ShowPanel deals a dealer card and player cards from CardsList, then
 * slides the panel in or, if it is already shown, flips the cards at once. Picking a player card
 * disables further clicks. When the picked card opens, the rest are revealed, the dealer and
 * picked card types are compared, and the result goes back to the slot machine after
 * OpeningCardTime. HidePanel slides the panel out and reports once it arrives.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CRiskGameMagicKingdom : CRiskGameBase
{
    public List<CCardData> CardsList;
    public Sprite BackCardSprite;
    
    public GameObject Panel;
    public CCard DealerCard;

    enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }

    private ETransType m_TransType;
    private CSlotMachineMagicKingdom m_SlotMachine;

    public float MovePanelSpeed = 7.0f;
    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;
    public List<CCard> PlayerCards = new List<CCard>();

    private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
    private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
    private float MinTransformOffset = 0.0005f;

    public void Init(CSlotMachineMagicKingdom _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        DealerCard.Init(this, BackCardSprite, true);

        foreach (var Card in PlayerCards)
            Card.Init(this, BackCardSprite, false);
    }

    /// <summary>
    /// Deals again on every call. The first call resets the cards and slides the panel in, while
    /// later calls re-show the cards in place.
    /// </summary>
    public void ShowPanel()
    {
        SetCardsData();

        if (!Panel.activeSelf)
        {
            DealerCard.SetStartState();
            foreach (var Card in PlayerCards)
                Card.SetStartState();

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
            return;

        var goalPos = (m_TransType == ETransType.PTT_SHOW) ? PanelShowPosition : PanelHidePosition;
        Panel.transform.position =
            Vector3.Lerp(Panel.transform.position, goalPos, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

        if (Vector3.SqrMagnitude(Panel.transform.position - goalPos) < MinTransformOffset)
        {
            Panel.transform.position = goalPos;
            
            if (m_TransType == ETransType.PTT_SHOW)
                OnPanelShowed();
            else if (m_TransType == ETransType.PTT_HIDE)
                OnPanelHided();

            m_TransType = ETransType.PTT_INACTIVE;
        }
    }

    /// <summary>
    /// The dealer index is drawn from 2 to Count-4 (the integer Random.Range excludes its max). Two
    /// player indices come from below it and two from above. Example with 13 cards and index 6:
    /// ranges [0,2), [3,5), [7,9) and [10,12). Each index is used once in random order, so there
    /// can be at most four player cards.
    /// </summary>
    private void SetCardsData()
    {
        int CardsCount = CardsList.Count;
        int Index = Random.Range(2, CardsCount - 3);
        DealerCard.SetData(CardsList[Index]);
        List<int> PlayerCardsRandId = new List<int>();
        PlayerCardsRandId.Add(Random.Range(0, (Index - 1) / 2));
        PlayerCardsRandId.Add(Random.Range(Index / 2, Index - 1));
        PlayerCardsRandId.Add(Random.Range(Index + 1, (CardsCount - Index)/2 + Index));
        PlayerCardsRandId.Add(Random.Range((CardsCount - Index)/2 + Index + 1, CardsCount - 1));
        foreach (var Card in PlayerCards)
        {
            int rand = Random.Range(0, PlayerCardsRandId.Count);
            Card.SetData(CardsList[PlayerCardsRandId[rand]]);
            PlayerCardsRandId.RemoveAt(rand);
        }
    }

    private void ShowStartCards(bool _IsFirstGame)
    {
        float Time = 0;

        // The dealer card opens first; each player card closes OpeningCardDelayTime later than the
        // one before, at 0.2, 0.4, 0.6, 0.8 s with the defaults.
        StartCoroutine(DelayAction(Time, () =>
        {
            DealerCard.OpenCard();
        }));

        for (int i = 0; i < PlayerCards.Count; i++)
        { 
            Time += OpeningCardDelayTime;

            // Declared inside the loop so each delayed closure captures its own card.
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(Time, () =>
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
    /// Clicks are disabled on all player cards before the slot machine is notified, so a second
    /// card cannot be picked.
    /// </summary>
    public override void OnCardSelected()
    {
        foreach (var Card in PlayerCards)
            Card.SetClickEnabled(false);

        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        // Time stays 0 in this loop, so all unopened cards open together on the next coroutine
        // step.
        float Time = 0;
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CCard Card = PlayerCards[i];

            if (Card.IsOpen())
                continue;

            StartCoroutine(DelayAction(Time, () =>
            {
                Card.OpenCard();
            }));
        }
        
        // A dealer type lower than the picked type wins, a higher one loses, and an equal one is a
        // draw; this relies on the ECardType ordering.
        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        }
        else if (DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }

        Time += OpeningCardTime;
        StartCoroutine(DelayAction(Time, () =>
        {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
