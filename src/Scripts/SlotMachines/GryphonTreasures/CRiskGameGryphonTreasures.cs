/*
 * Runs the card risk round. A panel slides in, the dealer card opens, and the player cards are
 * dealt face down. SetCardsData draws the dealer card from CardsList and picks player cards from
 * indexes below and above it. Update slides the panel the same way as the bonus panel and fires
 * OnPanelShowed or OnPanelHided. OnCardSelected and OnCardOpened are overrides of CRiskGameBase.
 * OnCardOpened compares the chosen card's type with the dealer's card and reports a win, a loss or
 * a dead heat to the slot machine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class CRiskGameGryphonTreasures : CRiskGameBase {
    private enum ETransType { PTT_INACTIVE, PTT_SHOW, PTT_HIDE }
    public List<CCardData> CardsList;

    public Sprite BackCardSprite;

    public GameObject Panel;

    public CCard DealerCard;

    public float MovePanelSpeed = 7f;

    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    public List<CCard> PlayerCards = new List<CCard>();

    private Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1);
    private Vector3 PanelShowPosition = new Vector3(0, 0, 1);
    private float MinTransformOffset = 0.0005f;

    private ETransType m_TransType;

    CSlotMachineGryphonTreasures m_SlotMachine;

    /// <summary>
    /// Gives every card this game as its owner and the shared back sprite. Only the dealer card
    /// gets true for its last argument.
    /// </summary>
    public void Init(CSlotMachineGryphonTreasures _SlotMachine) {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        DealerCard.Init(this, BackCardSprite, true);

        foreach (CCard PlayerCard in PlayerCards) {
            PlayerCard.Init(this, BackCardSprite, false);
        }
    }

    /// <summary>
    /// Deals new card data on every call. If the panel is hidden, the cards are reset and the panel
    /// slides in, and OnPanelShowed reveals them. If it is already shown, the cards are revealed at
    /// once.
    /// </summary>
    public void ShowPanel() {
        SetCardsData();

        if (!Panel.activeSelf) {
            DealerCard.SetStartState();

            foreach (CCard PlayerCard in PlayerCards) {
                PlayerCard.SetStartState();
            }

            Panel.transform.position = PanelHidePosition;
            Panel.SetActive(true);

            m_TransType = ETransType.PTT_SHOW;
            // Uses the slot machine's button AudioSource and InfoClose clip as the slide sound.
            m_SlotMachine.m_ButtonsAudio.PlayOneShot(m_SlotMachine.InfoClose);
        }
        else {
            ShowStartCards(false);
        }
    }

    /// <summary>
    /// Deactivating the panel and telling the slot machine happen in OnPanelHided, once the slide
    /// ends.
    /// </summary>
    public void HidePanel() {
        m_TransType = ETransType.PTT_HIDE;
    }

    public override float GetOpeningCardTime() {
        return OpeningCardTime;
    }

    void Update() {
        if (m_TransType == ETransType.PTT_INACTIVE) {
            return;
        }

        Vector3 TargetPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1));

        // Snaps within about 0.022 units and fires the matching event once, then stops moving.
        if (Vector3.SqrMagnitude(Panel.transform.position - TargetPosition) < MinTransformOffset) {
            Panel.transform.position = TargetPosition;
            if (m_TransType == ETransType.PTT_SHOW) {
                OnPanelShowed();
            }
            else if (m_TransType == ETransType.PTT_HIDE) {
                OnPanelHided();
            }

            m_TransType = ETransType.PTT_INACTIVE;
        }
    }

    /// <summary>
    /// Random.Range with ints excludes its maximum, so the dealer index falls in [2, len-3). Four
    /// candidate indexes follow: two below the dealer and two above. Example: len 13 and dealer 6
    /// give candidates from [0,2), [3,5), [7,9) and [10,12).
    /// </summary>
    private void SetCardsData() {
        int len = CardsList.Count;
        int dealerCardIndex = Random.Range(2, len - 3);
        DealerCard.SetData(CardsList[dealerCardIndex]);

        List<int> freeIndexes = new List<int>();
        freeIndexes.Add(Random.Range(0, (dealerCardIndex - 1) / 2));
        freeIndexes.Add(Random.Range(dealerCardIndex / 2, dealerCardIndex - 1));
        freeIndexes.Add(Random.Range(dealerCardIndex + 1, (len - dealerCardIndex) / 2 + dealerCardIndex));
        freeIndexes.Add(Random.Range((len - dealerCardIndex) / 2 + dealerCardIndex + 1, len - 1));

        // Each player card takes a random remaining candidate, which is then removed so it cannot
        // be reused. PlayerCards therefore must hold at most four cards.
        foreach (CCard PlayerCard in PlayerCards) {
            int playerCardIndex = Random.Range(0, freeIndexes.Count);
            PlayerCard.SetData(CardsList[freeIndexes[playerCardIndex]]);
            freeIndexes.RemoveAt(playerCardIndex);
        }
    }

    /// <summary>
    /// The dealer card opens at once, and each player card closes OpeningCardDelayTime after the
    /// one before it. With 0.2 s and four cards they close at 0.2, 0.4, 0.6 and 0.8 s.
    /// </summary>
    private void ShowStartCards(bool _IsFirstGame) {
        float delay = 0f;
        StartCoroutine(DelayAction(delay, () => {
            DealerCard.OpenCard();
        }));

        for (int i = 0; i < PlayerCards.Count; ++i) {
            delay += OpeningCardDelayTime;

            // A copy inside the loop, so each delayed closure keeps its own card rather than the
            // last one.
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(delay, () => {
                Card.CloseCard();
            }));
        }
    }

    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback) {
        yield return new WaitForSeconds(_DeltaTime);

        _Callback.Invoke();
    }

    #region Panel events
    private void OnPanelShowed() {
        ShowStartCards(true);
    }

    private void OnPanelHided() {
        Panel.SetActive(false);
        m_SlotMachine.OnRiskGameHided();
    }
    #endregion
    #region Cards event
    /// <summary>
    /// Turns off clicks on every player card so only one pick counts, then lets the slot machine go
    /// on.
    /// </summary>
    public override void OnCardSelected() {
        foreach (CCard PlayerCard in PlayerCards) {
            PlayerCard.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }

    /// <summary>
    /// Opens every player card still closed, all at the same delay. The result compares the
    /// ECardType values: a dealer type below the chosen type wins, above it loses, and equal is a
    /// dead heat. The result is reported after OpeningCardTime, the same time GetOpeningCardTime
    /// returns.
    /// </summary>
    public override void OnCardOpened(ECardType _SeceldetCardType) {
        float delay = 0f;

        for (int i = 0; i < PlayerCards.Count; ++i) {
            CCard Card = PlayerCards[i];
            if (Card.IsOpen()) {
                continue;
            }
            StartCoroutine(DelayAction(delay, () => {
                Card.OpenCard();
            }));
        }

        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if (DealerCard.GetCardType() < _SeceldetCardType) {
            Result = ERiskResult.RR_Won;
        }
        else if (DealerCard.GetCardType() > _SeceldetCardType) {
            Result = ERiskResult.RR_Lost;
        }

        delay += OpeningCardTime;
        StartCoroutine(DelayAction(delay, () => {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
    #endregion
}
