/*
 * Runs the card risk game. A panel slides in, the dealer card opens, player cards are dealt face
 * down, and the pick is compared with the dealer. ShowPanel deals new data and either slides the
 * panel in or, if it is already visible, deals again in place. Update's arrival check calls
 * ShowStartCards or OnPanelHided. OnCardSelected locks every card and notifies the machine.
 * OnCardOpened opens the remaining cards and reports a win, loss or draw after OpeningCardTime.
 * HidePanel only sets the direction, and Update does the sliding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameSlot13 : CRiskGameBase
{
    // PRIVATE DATA   

    enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE,
    }

    private ETransType m_TransType;

    private CSlotMachineSlot13 m_SlotMachine;

    private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
    private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
    private float MinTransformOffset = 0.0005f;

    // PUBLIC DATA

    public float MovePanelSpeed = 7.0f;
    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    public List<CCardData> CardsList;

    public Sprite BackCardSprite;
    public GameObject Panel;
    public CCard DealerCard;
    public List<CCard> PlayerCards = new List<CCard>();

    // PUBLIC FUNCTION

    public void Init(CSlotMachineSlot13 _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;        
        // The dealer card is initialised with true and the player cards with false.
        DealerCard.Init(this, BackCardSprite, true);

        foreach (CCard Card in PlayerCards)
        {
            Card.Init(this, BackCardSprite, false);
        }
    }

    public void ShowPanel()
    {
        SetCardsData();

        // A hidden panel resets the cards and slides in, and its arrival opens the cards. A
        // visible panel reopens the cards at once.
        if (!Panel.activeSelf)
        {
            DealerCard.SetStartState();
            foreach (CCard Card in PlayerCards)
            {
                Card.SetStartState();
            }

            Panel.transform.position = PanelHidePosition;
            Panel.SetActive(true);

            m_TransType = ETransType.PTT_SHOW;

            // Plays the machine's InfoClose clip through its button audio source.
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

    // MONO BEHAVIOUR FUNCTION

    void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE)
            return;

        Vector3 TargetPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;

        Panel.transform.position = Vector3.Lerp(Panel.transform.position,
                                                TargetPosition,
                                                Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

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

    /// <summary>
    /// Random.Range on ints excludes its maximum, so the dealer index falls in [2, count-4]. Two
    /// player indices are drawn below it and two above, then given to the PlayerCards in random
    /// order without repeats. Because only four are drawn, at most four player cards are supported.
    /// Example with 13 cards and dealer index 6: the ranges are [0,2), [3,5), [7,9) and [10,12).
    /// </summary>
    private void SetCardsData()
    {
        int CardsNumbers = CardsList.Count;
        int DealerCardIndex = UnityEngine.Random.Range(2, CardsNumbers - 3);
                
        DealerCard.SetData(CardsList[DealerCardIndex]);

        List<int> PlayerCardIndexArray = new List<int>();
        PlayerCardIndexArray.Add(UnityEngine.Random.Range(0, (DealerCardIndex - 1) / 2));
        PlayerCardIndexArray.Add(UnityEngine.Random.Range(DealerCardIndex / 2, DealerCardIndex - 1));
        PlayerCardIndexArray.Add(UnityEngine.Random.Range(DealerCardIndex + 1, (CardsNumbers - DealerCardIndex) / 2 + DealerCardIndex));
        PlayerCardIndexArray.Add(UnityEngine.Random.Range((CardsNumbers - DealerCardIndex) / 2 + DealerCardIndex + 1, CardsNumbers - 1));

        foreach (CCard Card in PlayerCards)
        {
            int RandomIndex = UnityEngine.Random.Range(0, PlayerCardIndexArray.Count);

            Card.SetData(CardsList[PlayerCardIndexArray[RandomIndex]]);
            PlayerCardIndexArray.RemoveAt(RandomIndex);
        }
    }

    /// <summary>
    /// The dealer card opens at once, and each player card closes OpeningCardDelayTime after the
    /// previous one: 0.2, 0.4, 0.6 and 0.8 s.
    /// </summary>
    private void ShowStartCards(bool _IsFirstGame)
    {
        float FirstDelay = 0.0f;

        StartCoroutine(DelayAction(FirstDelay, () =>
        {
            this.DealerCard.OpenCard();
        }));

        for (int CardIndex = 0; CardIndex < this.PlayerCards.Count; CardIndex++)
        {
            FirstDelay += this.OpeningCardDelayTime;

            CCard Card = this.PlayerCards[CardIndex];

            StartCoroutine(DelayAction(FirstDelay, () =>
            {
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

    /// <summary>
    /// Called by a card when it is picked. All clicks are disabled first, so a second pick cannot
    /// be made.
    /// </summary>
    public override void OnCardSelected()
    {
        foreach (CCard Card in PlayerCards)
        {
            Card.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }

    /// <summary>
    /// The result comes from the order of the card-type enum. A dealer type below the pick is a
    /// win, one above is a loss, and an equal type is a dead heat. Unopened player cards are
    /// scheduled to open at the current delay, and the result is sent to the machine
    /// OpeningCardTime later.
    /// </summary>
    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float Delay = 0.0f;

        for (int CardIndex = 0; CardIndex < this.PlayerCards.Count; CardIndex++)
        {
            CCard Card = this.PlayerCards[CardIndex];

            if (Card.IsOpen()) continue;

            StartCoroutine(DelayAction(Delay, () =>
            {
                Card.OpenCard();
            }));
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

        StartCoroutine(DelayAction(Delay, () =>
        {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
} // End of CRiskGameSlot13
