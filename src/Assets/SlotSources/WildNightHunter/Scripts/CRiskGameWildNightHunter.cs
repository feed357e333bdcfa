/*
 * A higher-or-lower card risk game. ShowPanel deals a dealer card and player cards from CardsList,
 * then slides the panel in. The player's card choice comes back through OnCardSelected and
 * OnCardOpened. The chosen card's type is compared with the dealer's, and the result goes to the
 * slot machine through OnRiskGameFinished after a delay. Update moves the panel the same way as
 * the bonus panel. Hiding ends with the panel deactivated and OnRiskGameHided. Init must run
 * before ShowPanel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CRiskGameWildNightHunter : CRiskGameBase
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
    public List<CCard> PlayerCards = new List<CCard>();

    public float MovePanelSpeed = 7.0f;
    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    private Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1);
    private Vector3 PanelShowPosition = new Vector3(0, 0, 1);

    private float MinTransformOffset = 0.0005f;

    private ETransType m_TransType;

    private CSlotMachineWildNightHunter m_SlotMachine;

    // ==========================================================

    public void Init(CSlotMachineWildNightHunter _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        DealerCard.Init(this, BackCardSprite, true);

        foreach (CCard card in PlayerCards)
        {
            card.Init(this, BackCardSprite, false);
        }
    }

    // ==========================================================

    public void ShowPanel()
    {
        // Cards are dealt again on every call. If the panel is already up, the slide is skipped
        // and the cards are re-flipped in place.
        SetCardsData();

        if(!Panel.activeSelf)
        {
            DealerCard.SetStartState();
                
            foreach (CCard card in PlayerCards)
                card.SetStartState();
        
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

    // ==========================================================

    public void HidePanel()
    {
        // This only starts the upward slide. Deactivating the panel and notifying the slot machine
        // wait until Update reaches the hidden position.
        m_TransType = ETransType.PTT_HIDE;
    }

    // ==========================================================

    public override float GetOpeningCardTime()
    {
        // The shared card flip duration, read through the base class.
        return OpeningCardTime;
    }

    // ==========================================================

    private void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE) return;

        Vector3 finishPos;

        if (m_TransType == ETransType.PTT_SHOW) {
            finishPos = PanelShowPosition;
        } else {
            finishPos = PanelHidePosition;
        }

        Panel.transform.position = Vector3.Lerp(Panel.transform.position, finishPos, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1));

        // The same snap test as the bonus panel: within about 0.022 units, the panel lands exactly
        // and the callback fires once.
        if (Vector3.SqrMagnitude(Panel.transform.position - finishPos) < MinTransformOffset)
        {
            Panel.transform.position = finishPos;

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

    // ==========================================================

    private void SetCardsData()
    {
        int cardsCount = CardsList.Count;

        // Random.Range with ints excludes its upper bound, so the dealer index falls in
        // 2..count-4.
        int selectIndex = Random.Range(2, cardsCount - 3);

        DealerCard.SetData(CardsList[selectIndex]);

        List<int> list = new List<int>();

        // Two indices below the dealer and two above are picked, none equal to it. With 13 cards
        // and dealer 6, the ranges are 0..1, 3..4, 7..8 and 10..11.
        list.Add(Random.Range(0, (selectIndex - 1) / 2));
        list.Add(Random.Range(selectIndex / 2, selectIndex - 1));
        list.Add(Random.Range(selectIndex + 1, (cardsCount - selectIndex) / 2 + selectIndex));
        list.Add(Random.Range((cardsCount - selectIndex) / 2 + selectIndex + 1, cardsCount - 1));

        // The four indices are handed out in random order and each is used once. Only four player
        // cards can receive data.
        foreach (CCard card in PlayerCards)
        {
            int index = Random.Range(0, list.Count);

            card.SetData(CardsList[list[index]]);

            list.RemoveAt(index);
        }
    }

    // ==========================================================

    private void ShowStartCards(bool _IsFirstGame)
    {
        float time = 0;

        // The dealer card opens at once. The player cards reset to face down every
        // OpeningCardDelayTime: 0.2, 0.4, 0.6 and 0.8 s with the defaults.
        StartCoroutine(DelayAction(time, () =>
        {
            DealerCard.OpenCard();
        }));
        

        for (int index = 0; index < PlayerCards.Count; index++)
        {
            time += OpeningCardDelayTime;

            // The card is copied into a local inside the loop, so each delayed lambda captures its
            // own card rather than the shared loop index.
            CCard Card = PlayerCards[index];

            StartCoroutine(DelayAction(time, () => {
                Card.CloseCard();
            }));
        }
    }

    // ==========================================================

    private IEnumerator DelayAction(float _DelayTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DelayTime);

        _Callback();
    }

    // ==========================================================

    private void OnPanelShowed()
    {
        ShowStartCards(true);
    }

    // ==========================================================

    private void OnPanelHided()
    {
        Panel.SetActive(false);
        m_SlotMachine.OnRiskGameHided();
    }

    // ==========================================================

    public override void OnCardSelected()
    {
        foreach (CCard card in PlayerCards)
        {
            // Clicks are disabled on every player card, so only the first pick counts.
            card.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }

    // ==========================================================

    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float time = 0;

        for(int i = 0; i < PlayerCards.Count;i++)
        {
            CCard Card = PlayerCards[i];

            if (Card.IsOpen()) continue;

            StartCoroutine(DelayAction(time, () => {
                Card.OpenCard();
            }));
        }

        ERiskResult result = ERiskResult.RR_DeadHeat;

        // Card types are compared in ECardType enum order. A dealer below the chosen card means a
        // win, above means a loss, and equal means a dead heat.
        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            result = ERiskResult.RR_Won;
        }
        else if (DealerCard.GetCardType() > _SeceldetCardType)
        {
            result = ERiskResult.RR_Lost;
        }


        // The result is reported after one flip duration, so the remaining cards finish opening
        // first.
        time += OpeningCardTime;

        StartCoroutine(DelayAction(time, () => {
            m_SlotMachine.OnRiskGameFinished(result);
        }));
    }

    // ==========================================================
}
