/*
 * Runs the card risk round. A dealer card and player cards are dealt from CardsList, the panel
 * slides in, the dealer card opens, the player cards close one by one, and the player picks one.
 * After the pick the remaining cards open, and the dealer's card type is compared with the picked
 * one to report a win, loss or dead heat to the slot machine. Update handles the panel slide and
 * hands each arrival to OnPanelShowed or OnPanelHided.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CRiskGameAncientArk : CRiskGameBase
{
    enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }

    public List<CCardData> CardsList;
    public Sprite BackCardSprite;
    public GameObject Panel;
    public CCard DealerCard;
    /// <summary>
    /// Lerp rate per second for the panel slide; the per-frame fraction is capped at 1.
    /// </summary>
    public float MovePanelSpeed = 7f;
    /// <summary>
    /// Delay after opening the remaining cards before the result is reported; also returned to the
    /// card base class.
    /// </summary>
    public float OpeningCardTime = 0.3f;
    /// <summary>
    /// Stagger between successive player cards closing at the start of a round.
    /// </summary>
    public float OpeningCardDelayTime = 0.2f;
    
    public List<CCard> PlayerCards = new List<CCard>();

    Vector3 PanelHidePosition = new Vector3(0f, 4.5f, 1f);
    Vector3 PanelShowPosition = new Vector3(0f, 0f, 1f);
    float MinTransformOffset = 0.0005f;

    ETransType m_TransType;
    CSlotMachineAncientArk m_SlotMachine;
        
    /// <summary>
    /// Must precede ShowPanel; the dealer card is initialised with true and the player cards with
    /// false, all sharing the back sprite.
    /// </summary>
    public void Init(CSlotMachineAncientArk _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;

        m_TransType = ETransType.PTT_INACTIVE;

        DealerCard.Init(this, BackCardSprite, true);
        foreach (var Card in PlayerCards)
        {
            Card.Init(this, BackCardSprite, false);
        }
    }

    /// <summary>
    /// Deals new data on every call. A hidden panel resets the cards and slides in, with the cards
    /// shown on arrival; a panel still visible from the previous round shows the cards at once.
    /// </summary>
    public void ShowPanel()
    {
        SetCardsData();
        if (!Panel.activeSelf)
        {
            DealerCard.SetStartState();
            foreach (var Card in PlayerCards)
            {
                Card.SetStartState();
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

    /// <summary>
    /// Only starts the slide; OnPanelHided deactivates the panel and notifies the slot machine on
    /// arrival.
    /// </summary>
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
        if (m_TransType == ETransType.PTT_INACTIVE)
        {
            return;
        }

        Vector3 vTargetPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, vTargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1f));
        // Once within about 0.022 units the position snaps, the arrival callback runs once, and
        // the transition goes inactive.
        if (Vector3.SqrMagnitude(Panel.transform.position - vTargetPosition) < MinTransformOffset)
        {
            Panel.transform.position = vTargetPosition;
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

    /// <summary>
    /// Picks the dealer index in 2 to CardsCount - 4, then one candidate from each of four bands,
    /// two below and two above it, and gives each player card a distinct candidate at random.
    /// Example: 13 cards and dealer 6 give bands [0,2), [3,5), [7,9) and [10,12). PlayerCards may
    /// hold at most four cards, since each draw removes one candidate.
    /// </summary>
    void SetCardsData()
    {
        int CardsCount = CardsList.Count;
        int DealInd = Random.Range(2, CardsCount - 3);
        DealerCard.SetData(CardsList[DealInd]);

        List<int> Indices = new List<int>();
        Indices.Add(Random.Range(0, (DealInd - 1)/2));
        Indices.Add(Random.Range(DealInd/2, DealInd - 1));
        Indices.Add(Random.Range(DealInd + 1, (CardsCount - DealInd)/2 + DealInd));
        Indices.Add(Random.Range((CardsCount - DealInd) / 2 + DealInd + 1, CardsCount - 1));

        foreach (var Card in PlayerCards)
        {
            int CardIndex = Random.Range(0, Indices.Count);
            Card.SetData(CardsList[Indices[CardIndex]]);
            Indices.RemoveAt(CardIndex);
        }
    }

    /// <summary>
    /// The dealer opens first and the player cards close at OpeningCardDelayTime steps, e.g. 0.2,
    /// 0.4, 0.6 s; copying each card into a local inside the loop gives every lambda its own card
    /// instead of a shared loop variable.
    /// </summary>
    void ShowStartCards(bool _IsFirstGame)
    {
        float Delay = 0.0f;

        StartCoroutine( DelayAction(Delay, () => {DealerCard.OpenCard();}));

        for (int i = 0; i < PlayerCards.Count; i++)
        {
            Delay += OpeningCardDelayTime;
            CCard Card = PlayerCards[i];
           
            StartCoroutine( DelayAction(Delay, () => {Card.CloseCard();}));
        }
    }

    IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    void OnPanelShowed()
    {
        ShowStartCards(true);
    }

    void OnPanelHided()
    {
        Panel.SetActive(false);
        m_SlotMachine.OnRiskGameHided();
    }

    /// <summary>
    /// Disables clicks on every player card so that only one pick counts, then tells the slot
    /// machine.
    /// </summary>
    public override void OnCardSelected()
    {
        foreach (var Card in PlayerCards)
        {
            Card.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }

    /// <summary>
    /// All unopened cards open together, since Delay is not increased in the loop. Card types
    /// compare by enum value: a dealer below the pick is a win, above is a loss, equal is a dead
    /// heat, reported OpeningCardTime later.
    /// </summary>
    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float Delay = 0.0f;

        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CCard Card = PlayerCards[i];
            if (Card.IsOpen()) continue;
            StartCoroutine( DelayAction(Delay, () => {Card.OpenCard();}));
        }

        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        }
        else if (DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }

        Delay += OpeningCardTime;
        StartCoroutine(DelayAction(Delay, () => { m_SlotMachine.OnRiskGameFinished(Result); }));
    }
}
