/*
 * Runs a card gamble after a win by sliding a panel in and dealing one dealer card and several
 * player cards. It opens the cards in timed steps, compares the picked card with the dealer's, and
 * reports the result to the slot machine. Init must run first, since every later call uses the
 * stored slot machine. ShowPanel deals new card data, then either starts the slide-in, which
 * Update drives until OnPanelShowed, or re-deals at once if the panel is already visible. Cards
 * call back OnCardSelected and OnCardOpened. HidePanel slides the panel out, and once it arrives
 * the panel is deactivated and the machine notified.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameBookOfRa : CRiskGameBase {
    public List<CCardData> CardsList;
    public Sprite BackCardSprite;
    public GameObject Panel;
    public CCard DealerCard;

    public List<CCard> PlayerCards = new List<CCard>();

    public float MovePanelSpeed = 7f;
    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    private Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1);
    private Vector3 PanelShowPosition = new Vector3(0, 0, 1);
    /// <summary>
    /// This is compared against a squared distance, so the snap happens within about 0.022 units of
    /// the target.
    /// </summary>
    private float MinTransformOffset = 0.0005f;

    private enum ETransType { PTT_INACTIVE, PTT_SHOW, PTT_HIDE }
    private ETransType m_TransType;
    private CSlotMachineBookOfRa m_SlotMachine;

    public CRiskGameBookOfRa() { }

    public void Init(CSlotMachineBookOfRa _SlotMachine) {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;
        DealerCard.Init(this, BackCardSprite, true);
        foreach (CCard Card in PlayerCards) {
            Card.Init(this, BackCardSprite, false);
        }
    }

    public void ShowPanel() {
        SetCardsData();
        if (!Panel.activeSelf) {
            DealerCard.SetStartState();
            foreach (CCard Card in PlayerCards) {
                Card.SetStartState();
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

        Vector3 CurrentDestination = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;

        // The factor is clamped to 1 so a long frame cannot overshoot. At 60 fps it is about 7 ×
        // 0.0167 ≈ 0.117, so the panel covers that share of the remaining distance each frame and
        // slows as it nears.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, CurrentDestination, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1));
        if (Vector3.SqrMagnitude(Panel.transform.position - CurrentDestination) < MinTransformOffset) {
            Panel.transform.position = CurrentDestination;
            if ( m_TransType == ETransType.PTT_SHOW) {
                OnPanelShowed();
            } else if (m_TransType == ETransType.PTT_HIDE) {
                OnPanelHided();
            }
            // Resetting here makes the snap and the callback happen only once per transition.
            m_TransType = ETransType.PTT_INACTIVE;
        }
    }

    private void SetCardsData() {
        int CardsCount = CardsList.Count;

        // The integer Random.Range excludes its upper bound, so with 13 cards the dealer index
        // falls in 2..9.
        int CardIndex = UnityEngine.Random.Range(2, CardsCount - 3);
        DealerCard.SetData(CardsList[CardIndex]);

        // Two candidates are drawn below the dealer index and two above it. For Count 13 and
        // CardIndex 6, the ranges give {0,1}, {3,4}, {7,8} and {10,11}, so no candidate equals the
        // dealer card.
        List<int> AvailableIndexes = new List<int>();
        AvailableIndexes.Add(UnityEngine.Random.Range(0, (CardIndex - 1) / 2));
        AvailableIndexes.Add(UnityEngine.Random.Range(CardIndex / 2, CardIndex - 1));
        AvailableIndexes.Add(UnityEngine.Random.Range(CardIndex + 1, (CardsCount - CardIndex) / 2 + CardIndex));
        AvailableIndexes.Add(UnityEngine.Random.Range((CardsCount - CardIndex) / 2 + CardIndex + 1, CardsCount - 1));

        foreach (CCard Card in PlayerCards) {
            // Each player card takes one remaining candidate without replacement, so no two player
            // cards share a candidate.
            int index = UnityEngine.Random.Range(0, AvailableIndexes.Count);
            Card.SetData(CardsList[AvailableIndexes[index]]);
            AvailableIndexes.RemoveAt(index);
        }
    }

    /// <summary>
    /// The dealer card opens at once, and each player card is closed 0.2 s after the previous one:
    /// at 0.2, 0.4, 0.6 and 0.8 s for four cards.
    /// </summary>
    private void ShowStartCards(bool _IsFirstGame) {
        float CurTime = 0;
        // 1 - Dealer
        StartCoroutine(DelayAction(CurTime, () => { DealerCard.OpenCard(); }));
        // 2,3,4,5 - Player
        for (int i = 0; i < PlayerCards.Count; i++) {
            CurTime += OpeningCardDelayTime;
            // This local copy gives each lambda its own card, not the shared loop variable.
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(CurTime, () => { Card.CloseCard(); }));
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
    /// Clicks are disabled on all player cards so that only one pick counts.
    /// </summary>
    public override void OnCardSelected() {
        foreach (CCard Card in PlayerCards) {
            Card.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType) {
        // CurTime does not change inside this loop, so every still-closed player card starts
        // opening at the same moment.
        float CurTime = 0;
        for (int i = 0; i < PlayerCards.Count; i++) {
            CCard Card = PlayerCards[i];
            if (Card.IsOpen())
                continue;
            StartCoroutine(DelayAction(CurTime, () => { Card.OpenCard(); }));
        }

        // Card types are compared by enum order: a higher picked card wins, a lower one loses, and
        // an equal one is a dead heat.
        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if (DealerCard.GetCardType() < _SeceldetCardType) {
            Result = ERiskResult.RR_Won;
        } else if (DealerCard.GetCardType() > _SeceldetCardType) {
            Result = ERiskResult.RR_Lost;
        }

        // The result is reported one OpeningCardTime (0.3 s by default) later, after the remaining
        // cards have had time to open.
        CurTime += OpeningCardTime;
        StartCoroutine(DelayAction(CurTime, () => {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
