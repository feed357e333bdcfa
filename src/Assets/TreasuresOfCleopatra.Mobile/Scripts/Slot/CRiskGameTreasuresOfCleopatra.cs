/*
 * Runs the risk card game, with a dealer card and several player cards on a panel that slides in
 * from above. ShowPanel deals new card data on every call. When the panel is hidden, it slides in
 * and the cards are revealed once it arrives; when the panel is already open, the reveal runs at
 * once. The cards report back through OnCardSelected and OnCardOpened, which compare the chosen
 * card with the dealer card and pass the result to the slot machine after a delay. HidePanel
 * slides the panel out, and OnPanelHided then deactivates it and calls OnRiskGameHided.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class CRiskGameTreasuresOfCleopatra : CRiskGameBase
{
    /// <summary>
    /// Panel motion state read by Update: PTT_SHOW and PTT_HIDE move the panel, and PTT_INACTIVE
    /// leaves it still.
    /// </summary>
    private enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }

    // public members
    public List<CCardData> CardsList;
    public Sprite           BackCardSprite;

    public GameObject       Panel;
    public float            MovePanelSpeed = 7.0f;

    public CCard            DealerCard;
    public List<CCard>      PlayerCards = new List<CCard>();

    public float            OpeningCardTime = 0.3f;
    public float            OpeningCardDelayTime = 0.2f;
    
    // private members
    private ETransType      m_TransType;
    private CSlotMachineTreasuresOfCleopatra m_SlotMachine;

    private Vector3         PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
    private Vector3         PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);

    private float           MinTransformOffset = 0.0005f;

    // public methods
    public void Init(CSlotMachineTreasuresOfCleopatra _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        // The dealer card is initialised with the flag true and every player card with false; this
        // object is passed so the cards can call OnCardSelected and OnCardOpened.
        DealerCard.Init(this, BackCardSprite, true);
        foreach(CCard PlayerCard in PlayerCards)
        {
            PlayerCard.Init(this, BackCardSprite, false);
        }
    }

    public void ShowPanel()
    {
        SetCardsData();
        // Panel.activeSelf tells a new risk game from a repeated one: only a hidden panel has its
        // cards reset to the start state and slides in.
        if (!Panel.activeSelf)
        {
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
        // Only starts the slide; deactivation and the slot machine callback happen in
        // OnPanelHided.
        m_TransType = ETransType.PTT_HIDE;
    }

    public override float GetOpeningCardTime()
    {
        return OpeningCardTime;
    }

    // private methods
    private void Update()
    {
        if(m_TransType == ETransType.PTT_INACTIVE)
        {
            return;
        }

        Vector3 TargetPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
        // Moves a capped fraction of the remaining distance each frame, then snaps to the target
        // once the squared distance drops below 0.0005.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));
        if(Vector3.SqrMagnitude(Panel.transform.position - TargetPosition) >= MinTransformOffset)
        {
            return;
        }

        Panel.transform.position = TargetPosition;

        if(m_TransType == ETransType.PTT_SHOW)
        {
            OnPanelShowed();
        }
        else if(m_TransType == ETransType.PTT_HIDE)
        {
            OnPanelHided();
        }

        m_TransType = ETransType.PTT_INACTIVE;
    }

    private void SetCardsData()
    {
        int CardCount = CardsList.Count;
        // Random.Range with ints excludes the upper bound, so the dealer index falls in
        // 2..CardCount-4, which leaves cards on both sides of it.
        int DealerIndex = UnityEngine.Random.Range(2, CardCount - 3);
        DealerCard.SetData(CardsList[DealerIndex]);

        List<int> CardsIndexIndex = new List<int>();
        // Two candidate indices are drawn below the dealer index and two above it, and none equals
        // it. With 13 cards and dealer index 6, they come from 0..1, 3..4, 7..8 and 10..11.
        CardsIndexIndex.Add(UnityEngine.Random.Range(0, (DealerIndex - 1) / 2));
        CardsIndexIndex.Add(UnityEngine.Random.Range(DealerIndex / 2, DealerIndex - 1));
        CardsIndexIndex.Add(UnityEngine.Random.Range(DealerIndex + 1, (CardCount - DealerIndex) / 2 + DealerIndex));
        CardsIndexIndex.Add(UnityEngine.Random.Range((CardCount - DealerIndex) / 2 + DealerIndex + 1, CardCount - 1));

        // Each player card takes one remaining candidate at random, which is then removed, so no
        // two player cards share a candidate; this relies on having no more than four player
        // cards.
        foreach (CCard PlayerCard in PlayerCards)
        {
            int Index = UnityEngine.Random.Range(0, CardsIndexIndex.Count);
            PlayerCard.SetData(CardsList[CardsIndexIndex[Index]]);
            CardsIndexIndex.RemoveAt(Index);
        }

    }

    private void ShowStartCards(bool _IsFirstGame)
    {
        // The dealer card opens first, then each player card gets its call OpeningCardDelayTime
        // after the previous one: with 0.2 s, the calls fall at 0.2, 0.4, 0.6 and so on.
        float StartCardsOffsetTime = 0.0f;
        StartCoroutine(DelayAction(StartCardsOffsetTime, () =>
        {
            DealerCard.OpenCard();
        }));

        for (int i = 0; i < PlayerCards.Count; i++)
        {
            StartCardsOffsetTime += OpeningCardDelayTime;
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(StartCardsOffsetTime, () =>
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

    public override void OnCardSelected()
    {
        // Every player card has clicking disabled before the slot machine is notified.
        foreach(CCard PlayerCard in PlayerCards)
        {
            PlayerCard.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        // Every player card that is still closed is scheduled to open after OpenCardOffset, which
        // stays 0 in this loop.
        float OpenCardOffset = 0.0f;
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CCard Card = PlayerCards[i];
            if (Card.IsOpen())
            {
                continue;
            }

            StartCoroutine(DelayAction(OpenCardOffset, () =>
            {
                Card.OpenCard();
            }));
        }
        
        // A selected card type higher than the dealer's wins, a lower one loses, and an equal one
        // is a dead heat; the result reaches the slot machine after OpeningCardTime seconds.
        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        }
        else if(DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }

        OpenCardOffset += OpeningCardTime;
        StartCoroutine(DelayAction(OpenCardOffset, () =>
        {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
