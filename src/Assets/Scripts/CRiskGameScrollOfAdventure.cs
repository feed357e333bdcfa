/*
 * Runs a card risk game: a panel slides in, a dealer card and player cards are dealt from
 * CardsList, the player picks a card, and the win, loss or tie goes back to the slot machine. Init
 * stores the slot machine and must run before ShowPanel, because the panel's sound, its hide and
 * its result callbacks all go through m_SlotMachine. ShowPanel deals the cards and starts the
 * slide. Update moves the panel each frame until it arrives, and only then do the cards flip. Card
 * picks come back through OnCardSelected and then OnCardOpened, which schedules the result report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameScrollOfAdventure : CRiskGameBase
{
    /// <summary>
    /// Panel motion state read by Update: PTT_INACTIVE stops all per-frame movement.
    /// </summary>
    private enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }

    public float MovePanelSpeed = 7.0f;
    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    public List<CCardData> CardsList;
    public Sprite BackCardSprite;

    public GameObject Panel;
    public CCard DealerCard;
    public List<CCard> PlayerCards = new List<CCard>();

    private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
    private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
    /// <summary>
    /// Limit on the squared distance to the target below which the panel snaps into place and the
    /// motion ends.
    /// </summary>
    private float MinTransformOffset = 0.0005f;

    private ETransType m_TransType;
    private CSlotMachineScrollOfAdventure m_SlotMachine;

    public void Init(CSlotMachineScrollOfAdventure _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        DealerCard.Init(this, BackCardSprite, true);

        foreach (CCard PlayerCard in PlayerCards)
        {
            PlayerCard.Init(this, BackCardSprite, false);
        }
    }

    public void ShowPanel()
    {
        // New card data is dealt on every call, including when the panel is already showing.
        SetCardsData();

        // A hidden panel has its cards reset and slides in from PanelHidePosition, and its cards
        // open later in OnPanelShowed; a visible panel skips the slide and reopens its cards at
        // once.
        if (!Panel.activeSelf)
        { //only in case that panel is hided
            DealerCard.SetStartState();

            foreach (CCard PlayerCard in PlayerCards)
            {
                PlayerCard.SetStartState();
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

    private void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE)
        {
            return;
        }

        Vector3 DestinationPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;

        // The lerp factor is clamped to 1 so a long frame lands on the target instead of
        // overshooting; each frame covers that share of the remaining distance, so the motion
        // slows as it nears the target.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, DestinationPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

        if (Vector3.SqrMagnitude(Panel.transform.position - DestinationPosition) < MinTransformOffset)
        { //panel has been set
            Panel.transform.position = DestinationPosition;

            if (m_TransType == ETransType.PTT_SHOW)
            {
                OnPanelShowed();
            }
            else if (m_TransType == ETransType.PTT_HIDE)
            {
                OnPanelHided();
            }

            // The state is cleared only after the callback, so anything the callback starts is not
            // cut off by Update.
            m_TransType = ETransType.PTT_INACTIVE;
        }
        //else transaction is continuing
    }

    private void SetCardsData()
    {
        int CardsCount = CardsList.Count;

        // Random.Range with ints leaves out the maximum, so with 13 cards the dealer index falls
        // in 2..9, which leaves cards on both sides of it.
        int DealerCardNumber = UnityEngine.Random.Range(2, CardsCount - 3);
        DealerCard.SetData(CardsList[DealerCardNumber]);

        List<int> PerspectiveCardsNumbers = new List<int>();

        // Two candidate indices are drawn below the dealer card and two above it; with 13 cards
        // and a dealer index of 6 the ranges give 0..1, 3..4, 7..8 and 10..11.
        PerspectiveCardsNumbers.Add(UnityEngine.Random.Range(0, (DealerCardNumber - 1) / 2));
        PerspectiveCardsNumbers.Add(UnityEngine.Random.Range(DealerCardNumber / 2, DealerCardNumber - 1));

        PerspectiveCardsNumbers.Add(UnityEngine.Random.Range(DealerCardNumber + 1, (CardsCount - DealerCardNumber) / 2 + DealerCardNumber));
        PerspectiveCardsNumbers.Add(UnityEngine.Random.Range((CardsCount - DealerCardNumber) / 2 + DealerCardNumber + 1, CardsCount - 1));

        foreach (CCard PlayerCard in PlayerCards)
        {
            // Drawing an index and then removing it means each candidate is handed to at most one
            // player card, in random order.
            int CardIndex = UnityEngine.Random.Range(0, PerspectiveCardsNumbers.Count);
            PlayerCard.SetData(CardsList[PerspectiveCardsNumbers[CardIndex]]);
            PerspectiveCardsNumbers.RemoveAt(CardIndex);
        }
    }

    private void ShowStartCards(bool _IsFirstGame)
    {
        float OpenCardTime = 0.0f;

        // The dealer card acts at once; each player card after it waits OpeningCardDelayTime more
        // than the last, so with 0.2 and four cards they act at 0.2, 0.4, 0.6 and 0.8 seconds.
        StartCoroutine(DelayAction(OpenCardTime, () =>
            {
                DealerCard.OpenCard();
            }));

        for (int PlayerCardNumber = 0; PlayerCardNumber < PlayerCards.Count; PlayerCardNumber++)
        {
            OpenCardTime += OpeningCardDelayTime;

            // The card is copied into a local so each lambda holds its own card, not the shared
            // loop counter.
            CCard Card = PlayerCards[PlayerCardNumber];

            StartCoroutine(DelayAction(OpenCardTime, () =>
                {
                    Card.CloseCard();
                }));
        }
    }

    IEnumerator DelayAction(float _DeltaTime, Action _Callback)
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
        // The slot machine is told only once the panel has finished sliding out and been
        // deactivated.
        m_SlotMachine.OnRiskGameHided();
    }

    public override void OnCardSelected()
    {
        // Clicks are turned off on every player card before the slot machine is told, so only one
        // pick counts per round.
        foreach (CCard PlayerCard in PlayerCards)
        {
            PlayerCard.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float OpenCardTime = 0.0f;

        //open cards which havent'been opened yet
        for (int PlayerCardNumber = 0; PlayerCardNumber < PlayerCards.Count; PlayerCardNumber++)
        {
            CCard Card = PlayerCards[PlayerCardNumber];

            if (Card.IsOpen())
            {
                continue;
            }

            StartCoroutine(DelayAction(OpenCardTime, () =>
                 {
                     Card.OpenCard();
                 }));
        }

        ERiskResult Result = ERiskResult.RR_DeadHeat;

        if (DealerCard.GetCardType() < _SeceldetCardType)
        { // for dealer this negative value, dont't try to understand why it is
            Result = ERiskResult.RR_Won;
        }
        else if (DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }
        //else result will be DeadHeat, initial vaule

        OpenCardTime += OpeningCardTime;

        StartCoroutine(DelayAction(OpenCardTime, () =>
             {
                 m_SlotMachine.OnRiskGameFinished(Result);
             }));
    }
}
