/*
 * Runs the card risk round. A dealer card and the player cards are drawn from CardsList, the panel
 * slides in, the dealer card is opened and the player picks a card. CCard calls back
 * OnCardSelected and OnCardOpened. OnCardOpened compares card types, opens the remaining cards and
 * reports won, lost or a tie to the slot machine. HidePanel slides the panel out; on arrival the
 * panel is deactivated and OnRiskGameHided is called. Init must run first to give each card the
 * back sprite and this game.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CRiskGameSimba : CRiskGameBase
{
    public List<CCardData> CardsList;
    public Sprite BackCardSprite;
    public GameObject Panel;

    //--------------------------------------------------

    private enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }

    public float MovePanelSpeed = 7;
    /// <summary>
    /// Seconds one card takes to open; it is returned by GetOpeningCardTime and waited before the
    /// result is reported.
    /// </summary>
    public float OpeningCardTime = 0.3f;
    /// <summary>
    /// Stagger between player cards in ShowStartCards: with four cards and 0.2, they close at 0.2,
    /// 0.4, 0.6 and 0.8 s.
    /// </summary>
    public float OpeningCardDelayTime = 0.2f;

    private Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1);
    private Vector3 PanelShowPosition = new Vector3(0, 0, 1);
    /// <summary>
    /// Squared-distance threshold at which Update snaps the panel onto its target.
    /// </summary>
    private float MinTransformOffset = 0.0005f;

    //--------------------------------------------------

    private ETransType m_TransType = ETransType.PTT_INACTIVE;
    private CSlotMachineSimba m_SlotMachine;

    public CCard DealerCard;
    public List<CCard> PlayerCards = new List<CCard>();

    //--------------------------------------------------

    public void Init(CSlotMachineSimba _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        DealerCard.Init(this, BackCardSprite, true);

        foreach (CCard card in PlayerCards)
        {
            card.Init(this, BackCardSprite, false);
        }
    }

    /// <summary>
    /// New cards are drawn on every call. If the panel is hidden, the cards reset and the panel
    /// slides in, and the dealer card opens on arrival. If the panel is already showing, the new
    /// cards are shown at once without a slide.
    /// </summary>
    public void ShowPanel()
    {
        SetCardsData();

        if (Panel.activeSelf == false)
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

    //--------------------------------------------------

    public override float GetOpeningCardTime()
    {
        return OpeningCardTime;
    }

    //--------------------------------------------------

    private void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE)
        {
            return;
        }

        Vector3 targetPosition = (m_TransType == ETransType.PTT_SHOW) ?
            PanelShowPosition : PanelHidePosition;

        // Each frame moves a fixed share of the remaining distance, capped at 1 so a long frame
        // cannot pass the target.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position,
            targetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1));

        if (Vector3.SqrMagnitude(Panel.transform.position - targetPosition) < MinTransformOffset)
        {
            Panel.transform.position = targetPosition;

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

    private void SetCardsData()
    {
        int index = CardsList.Count;
        // Integer Random.Range excludes the max, so the dealer index lies in [2, Count-4].
        int cardIndex = UnityEngine.Random.Range(2, index - 3);
        DealerCard.SetData(CardsList[cardIndex]);

        List<int> startIndexList = new List<int>();
        // Four candidate indices are drawn, two below the dealer and two above, each from its own
        // band. With 13 cards and the dealer at 6, the bands are 0..1, 3..4, 7..8 and 10..11, so
        // no player card shares the dealer index.
        startIndexList.Add(UnityEngine.Random.Range(0, (cardIndex - 1) / 2));
        startIndexList.Add(UnityEngine.Random.Range(cardIndex / 2, cardIndex - 1));
        startIndexList.Add(UnityEngine.Random.Range(cardIndex + 1, (index - cardIndex) / 2 + cardIndex));
        startIndexList.Add(UnityEngine.Random.Range((index - cardIndex) / 2 + cardIndex + 1, index - 1));

        // Each player card takes a random remaining candidate, which is then removed so no two
        // cards repeat; the list holds four entries, so this expects at most four player cards.
        foreach (CCard card in PlayerCards)
        {
            int currentIndex = UnityEngine.Random.Range(0, startIndexList.Count);
            card.SetData(CardsList[startIndexList[currentIndex]]);
            startIndexList.RemoveAt(currentIndex);
        }
    }

    //--------------------------------------------------

    private void ShowStartCards(bool _IsFirstGame)
    {
        // The dealer card opens at once, then the player cards are closed one after another,
        // OpeningCardDelayTime apart.
        float currentDelayTime = 0f;

        StartCoroutine(DelayAction(currentDelayTime, () =>
        {
            DealerCard.OpenCard();
        }));

        for (int i = 0; i < PlayerCards.Count; i++)
        {
            currentDelayTime += OpeningCardDelayTime;

            // Copying into a loop-local variable gives each lambda its own card; capturing i would
            // make every callback read i after the loop has ended.
            CCard Card = PlayerCards[i];

            StartCoroutine(DelayAction(currentDelayTime, () =>
            {
                Card.CloseCard();
            }));

        }
    }

    //--------------------------------------------------

    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        // The callback runs after the given scaled time, unless the coroutine is stopped first.
        yield return new WaitForSeconds(_DeltaTime);

        _Callback();
    }

    //--------------------------------------------------

    private void OnPanelShowed()
    {
        ShowStartCards(true);
    }

    private void OnPanelHided()
    {
        Panel.SetActive(false);

        m_SlotMachine.OnRiskGameHided();
    }

    //--------------------------------------------------

    public override void OnCardSelected()
    {
        // Disables clicks on every player card so that only one pick counts, then tells the slot
        // machine.
        foreach (CCard card in PlayerCards)
        {
            card.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        // The delay stays zero inside the loop, so all player cards that are still closed start
        // opening together.
        float currentDelayTime = 0f;

        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CCard Card = PlayerCards[i];

            if (Card.IsOpen() == true)
            {
                continue;
            }

            StartCoroutine(DelayAction(currentDelayTime, () =>
            {
                Card.OpenCard();
            }));
        }

        // Compared by ECardType order: a picked card above the dealer's wins, one below loses, and
        // an equal one gives RR_DeadHeat.
        ERiskResult Result = ERiskResult.RR_DeadHeat;

        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        }
        else if (DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }

        // The result is reported after OpeningCardTime, the time one card takes to open.
        currentDelayTime += OpeningCardTime;

        StartCoroutine(DelayAction(currentDelayTime, () =>
        {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
