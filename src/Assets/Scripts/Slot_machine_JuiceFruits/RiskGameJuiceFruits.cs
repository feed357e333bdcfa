/*
 * Runs a card risk game: a dealer card and player cards sit on a panel that slides in from above.
 * ShowPanel deals new card data; if the panel is hidden it resets the cards and slides in, opening
 * them on arrival, and otherwise it re-deals in place. A card click reaches OnCardSelected, which
 * disables clicks and notifies the slot machine. OnCardOpened reveals the rest, compares the
 * chosen card with the dealer's and reports win, loss or draw after OpeningCardTime. HidePanel
 * slides the panel up, then deactivates it and calls OnRiskGameHided.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System;

public class CRiskGameJuiceFruits : CRiskGameBase
{
    public List<CCard> PlayerCards = new List<CCard>();
    /// <summary>
    /// SetCardsData picks both the dealer card and the player cards by index in this list.
    /// </summary>
    public List<CCardData> CardsList;
    public Sprite BackCardSprite;
    public GameObject Panel;

    public float MovePanelSpeed = 7.0f;
    public CCard DealerCard;
    /// <summary>
    /// Delay before the result is reported, counted after the remaining cards are told to open.
    /// </summary>
    public float OpeningCardTime = 0.3f;
    /// <summary>
    /// Stagger between player cards when they are turned face down at the start.
    /// </summary>
    public float OpeningCardDelayTime = 0.2f;


    Vector3 PanelHidePosition = new Vector3(0f, 4.5f, 1.0f);
    Vector3 PanelShowPosition = new Vector3(0f, 0f, 1.0f);
    float MinTransformOffset = 0.0005f;

    enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }
    ETransType m_TransType;
    CSlotMachineJuiceFruits m_SlotMachine;



    public void Init(CSlotMachineJuiceFruits _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;
        // The third argument is true only for the dealer card.
        DealerCard.Init(this, BackCardSprite,true);
        foreach (CCard Card in PlayerCards)
        {
            Card.Init(this, BackCardSprite, false);
        }
    }

    public void ShowPanel()
    {
        // Card data is dealt anew on every call, including re-deals on a visible panel.
        SetCardsData();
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
            // The slide sound uses the slot machine's button audio source and its InfoClose clip.
            m_SlotMachine.m_ButtonsAudio.PlayOneShot(m_SlotMachine.InfoClose);
        }
        else
        {
            // When the panel is already visible, the dealer card is reopened and the player cards
            // are closed, with no slide.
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
    //-------------Unity-------------

    void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE)
            return;

        Vector3 TargetPosition = (m_TransType == ETransType.PTT_SHOW) ? PanelShowPosition : PanelHidePosition;
        // Same per-frame lerp and snap as the bonus panel, so each arrival callback fires once.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

        if ((Panel.transform.position - TargetPosition).sqrMagnitude < MinTransformOffset)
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
    void SetCardsData()
    {
        int CardsCount = CardsList.Count;
        // Random.Range with ints excludes the maximum. For 13 cards with dealer index 6, the
        // player candidates come from [0,2), [3,5), [7,9) and [10,12): two below the dealer's
        // index and two above.
        int DealerId = UnityEngine.Random.Range(2, CardsCount - 3);
        DealerCard.SetData(CardsList[DealerId]);
        List<int> CardsId = new List<int>();
        CardsId.Add(UnityEngine.Random.Range(0, (DealerId - 1) / 2));
        CardsId.Add(UnityEngine.Random.Range(DealerId / 2, DealerId - 1));
        CardsId.Add(UnityEngine.Random.Range(DealerId + 1, (CardsCount - DealerId) / 2 + DealerId));
        CardsId.Add(UnityEngine.Random.Range((CardsCount - DealerId) / 2 + DealerId + 1, CardsCount - 1));
        // Each player card takes a random remaining candidate, which shuffles the four; with more
        // than four player cards the list would run empty.
        foreach (CCard Card in PlayerCards)
        {
            int id = UnityEngine.Random.Range(0, CardsId.Count);
            Card.SetData(CardsList[CardsId[id]]);
            CardsId.RemoveAt(id);
        }
    }
    /// <summary>
    /// The dealer card opens at once and the player cards close at 0.2 s, 0.4 s and so on; each
    /// lambda captures its own Card local.
    /// </summary>
    void ShowStartCards(bool _IsFirstGame)
    {
        float Delay = 0;
        StartCoroutine(DelayAction(Delay, () => { DealerCard.OpenCard(); }));
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            Delay += OpeningCardDelayTime;
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(Delay, () => { Card.CloseCard(); }));
        }
    }

    IEnumerator DelayAction(float _DeltaTime, Action _Callback)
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
    /// Disabling every card's click stops a second selection before the result arrives.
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
    /// Every unopened card opens at once, since Delay is not advanced in the loop. The dealer's
    /// card type is compared by enum order: lower means won, higher means lost, equal means draw.
    /// </summary>
    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float Delay = 0;
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CCard Card = PlayerCards[i];
            if (Card.IsOpen())
                continue;
            StartCoroutine(DelayAction(Delay, () => { Card.OpenCard(); }));
        }
        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        }
        else if(DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }
        Delay += OpeningCardTime;
        StartCoroutine(DelayAction(Delay, () => { m_SlotMachine.OnRiskGameFinished(Result); }));
    }
};
