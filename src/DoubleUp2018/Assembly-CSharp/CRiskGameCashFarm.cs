/*
 * Runs the card gamble: a panel slides in, a dealer card and player cards are dealt from
 * CardsList, the player picks one, and the result is passed to the slot machine. Init binds every
 * card to this game, and the cards later call OnCardSelected and OnCardOpened back. ShowPanel
 * deals new data, then either slides the panel in or, if it is already up, reshows the cards
 * straight away. HidePanel slides it out, and arrival deactivates it and notifies the slot
 * machine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameCashFarm : CRiskGameBase {
    public List<CCardData> CardsList;

    public Sprite BackCardSprite;

    public GameObject Panel;

    public float MovePanelSpeed = 7.0f;

    public CCard DealerCard;

    public float OpeningCardTime = 0.3f;

    public float OpeningCardDelayTime = 0.2f;

    public List<CCard> PlayerCards = new List<CCard>();

    private enum ETransType { 
        PTT_INACTIVE,

        PTT_SHOW,

        PTT_HIDE
    }

    private Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1);

    private Vector3 PanelShowPosition = new Vector3(0, 0, 1);

    private float MinTransformOffset = 0.0005f;

    private ETransType m_TransType;

    private CSlotMachineCashFarm m_SlotMachine;

    public void Init(CSlotMachineCashFarm _SlotMachine) {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;
        DealerCard.Init(this, BackCardSprite, true);
        foreach (CCard card in PlayerCards) {
            card.Init(this, BackCardSprite, false);
        }
    }

    public void ShowPanel() {
        SetCardsData();

        // Cards are reset only when the panel was inactive, so a repeated round on a visible panel
        // skips the slide.
        if (!Panel.activeSelf) {
            DealerCard.SetStartState();
            foreach (CCard card in PlayerCards) {
                card.SetStartState();
            }

            Panel.transform.position = PanelHidePosition;
            Panel.SetActive(true);
            m_TransType = ETransType.PTT_SHOW;
            m_SlotMachine.m_ButtonsAudio.PlayOneShot(m_SlotMachine.InfoClose);
        } else {
            ShowStartCards(false);
        }
    }

    public void HidePanel() {
        m_TransType = ETransType.PTT_HIDE;
    }

    public override float GetOpeningCardTime() {
        return OpeningCardTime;
    }

    private void Update() {
        if (m_TransType == ETransType.PTT_INACTIVE)
            return;

        Vector3 TargetPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
        // Same capped lerp and squared-distance snap as the bonus panel.
        Panel.transform.position =
            Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1));
        if (Vector3.SqrMagnitude(Panel.transform.position - TargetPosition) >= MinTransformOffset)
            return;

        Panel.transform.position = TargetPosition;
        if (m_TransType == ETransType.PTT_SHOW) {
            OnPanelShowed();
        } else if (m_TransType == ETransType.PTT_HIDE) {
            OnPanelHided();
        }
        m_TransType = ETransType.PTT_INACTIVE;
    }

    /// <summary>
    /// The dealer index is drawn from [2, count-3), with the integer maximum excluded. Four
    /// candidate indices come from two bands below the dealer and two above, so none can equal it.
    /// With 13 cards and dealer 6, the bands are [0,2), [3,5), [7,9) and [10,12). PlayerCards may
    /// hold at most four cards, since each takes and removes one candidate.
    /// </summary>
    private void SetCardsData() {
        int cardCount = CardsList.Count;

        int dealerCardIndex = UnityEngine.Random.Range(2, cardCount - 3);
        DealerCard.SetData(CardsList[dealerCardIndex]);

        List<int> cardsIndex = new List<int>();
        cardsIndex.Add(UnityEngine.Random.Range(0, (dealerCardIndex - 1) / 2));
        cardsIndex.Add(UnityEngine.Random.Range(dealerCardIndex / 2, dealerCardIndex - 1));
        cardsIndex.Add(UnityEngine.Random.Range(dealerCardIndex + 1, (cardCount - dealerCardIndex) / 2 + dealerCardIndex));
        cardsIndex.Add(UnityEngine.Random.Range((cardCount - dealerCardIndex) / 2 + dealerCardIndex + 1, cardCount - 1));

        foreach (CCard card in PlayerCards) {
            int cardIndex = UnityEngine.Random.Range(0, cardsIndex.Count);
            card.SetData(CardsList[cardsIndex[cardIndex]]);
            cardsIndex.RemoveAt(cardIndex);
        }
    }

    /// <summary>
    /// The dealer opens at once, and player cards close one after another at 0.2, 0.4, 0.6 seconds
    /// and so on, with the default delay.
    /// </summary>
    private void ShowStartCards(bool _IsFirstGame) {
        float delayTime = 0.0f;
        StartCoroutine(DelayAction(delayTime, () => {
            DealerCard.OpenCard();
        }));

        for (int i = 0; i < PlayerCards.Count; i++) {
            delayTime += OpeningCardDelayTime;
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(delayTime, () => {
                Card.CloseCard();
            }));
        }
    }

    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback) {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    private void OnPanelShowed() {
        ShowStartCards(true);
    }

    private void OnPanelHided() {
        Panel.SetActive(false);
        m_SlotMachine.OnRiskGameHided();
    }

    /// <summary>
    /// Turns off clicks on every player card so only one pick counts.
    /// </summary>
    public override void OnCardSelected() {
        foreach (CCard card in PlayerCards) {
            card.SetClickEnabled(false);
        }
        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType) {
        float delayTime = 0.0f;
        foreach (CCard card in PlayerCards) {
            if (card.IsOpen())
                continue;
            // delayTime is not increased here, so the remaining cards all open together.
            StartCoroutine(DelayAction(delayTime, () => {
                card.OpenCard();
            }));
        }

        // The comparison uses ECardType enum order: a selected type above the dealer's wins, below
        // loses, and equal is a dead heat.
        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if (DealerCard.GetCardType() < _SeceldetCardType) {
            Result = ERiskResult.RR_Won;
        } else if (DealerCard.GetCardType() > _SeceldetCardType) {
            Result = ERiskResult.RR_Lost;
        }

        delayTime += OpeningCardTime;
        StartCoroutine(DelayAction(delayTime, () => {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
