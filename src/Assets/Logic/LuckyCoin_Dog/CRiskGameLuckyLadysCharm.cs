/*
 * Runs the card risk game. A panel slides in, a dealer card and the player cards are dealt from
 * CardsList, the dealer card opens and the player cards are shown closed one after another. When
 * the player picks a card, the remaining cards open. The dealer card's type is then compared with
 * the picked one, and a win, loss or tie is reported to the slot machine after OpeningCardTime.
 * The panel moves by the same Lerp-and-snap loop as the bonus panel, ending in OnPanelShowed or
 * OnPanelHided.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameLuckyLadysCharm : CRiskGameBase
{
    private enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }

    public List<CCardData>          CardsList;
    public Sprite                   BackCardSprite;    
    public GameObject               Panel;
    public List<CCard>              PlayerCards = new List<CCard>();
    public CCard                    DealerCard;
    public float                    MovePanelSpeed = 7.0f;
    public float                    OpeningCardTime = 0.3f;
    public float                    OpeningCardDelayTime = 0.2f;

    /// <summary>
    /// PTT_INACTIVE stops all panel movement in Update.
    /// </summary>
    private ETransType              m_TransType = ETransType.PTT_INACTIVE;
    private Vector3                 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
    private Vector3                 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
    private float                   MinTransformOffset = 0.0005f;
    private CSlotMachineLuckyLadysCharm  m_SlotMachine;


    /// <summary>
    /// Each card gets this game as its owner and the shared back sprite; the flag is true only for
    /// the dealer card.
    /// </summary>
    public void Init(CSlotMachineLuckyLadysCharm _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        DealerCard.Init(this, BackCardSprite, true);
        foreach (CCard Card in PlayerCards)
        {
            Card.Init(this, BackCardSprite, false);
        }
    }

    /// <summary>
    /// A fresh deal happens on every call. When the panel is hidden, the cards are reset and the
    /// panel slides in, and the dealing animation starts on arrival. When the panel is already up,
    /// the dealing animation plays at once.
    /// </summary>
    public void ShowPanel()
    {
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
            m_SlotMachine.m_ButtonsAudio.PlayOneShot(m_SlotMachine.InfoClose);
        }
        else
        {
            ShowStartCards(false);
        }
    }

    /// <summary>
    /// Only starts the slide up. OnPanelHided deactivates the panel and notifies the slot machine
    /// when it arrives.
    /// </summary>
    public void HidePanel()
    {
        m_TransType = ETransType.PTT_HIDE;
    }

    public override float GetOpeningCardTime()
    {
        return OpeningCardTime;
    }

    /// <summary>
    /// Each frame moves the panel a MovePanelSpeed*deltaTime fraction of the way to its target,
    /// capped at 1. It snaps and fires the end callback once the squared distance drops below
    /// MinTransformOffset.
    /// </summary>
    void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE)
        {
            return;
        }

        Vector3 TargetPanelPosition = m_TransType == ETransType.PTT_SHOW ?
                             PanelShowPosition : PanelHidePosition;

        Panel.transform.position =
          Vector3.Lerp(Panel.transform.position, TargetPanelPosition,
          Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

        // check panel position for return to default state
        if (Vector3.SqrMagnitude(Panel.transform.position - TargetPanelPosition) >= MinTransformOffset)
        {
            return;
        }
        Panel.transform.position = TargetPanelPosition;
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

    /// <summary>
    /// Random.Range with ints excludes its upper bound. With 13 cards, the dealer index is 2 to 9.
    /// For dealer index 6, the four player pools are [0,2), [3,5), [7,9) and [10,12), so each
    /// candidate comes from a different band around the dealer. Each player card takes a random
    /// candidate that has not been used yet.
    /// </summary>
    private void SetCardsData()
    {
        int CardsCount = CardsList.Count;

        // захват центральной карточки
        int DealerCardIndex = Random.Range(2, CardsCount - 3);
        DealerCard.SetData(CardsList[DealerCardIndex]);

        // карты игрока не должны попасть в центр
        List<int> RandowList = new List<int>();
        RandowList.Add(Random.Range(0, (DealerCardIndex - 1) / 2));
        RandowList.Add(Random.Range(DealerCardIndex / 2, DealerCardIndex - 1));
        RandowList.Add(Random.Range(DealerCardIndex + 1, (CardsCount - DealerCardIndex) / 2 + DealerCardIndex));
        RandowList.Add(Random.Range((CardsCount - DealerCardIndex) / 2 + DealerCardIndex + 1, CardsCount - 1));

        foreach (CCard Card in PlayerCards)
        {
            int RandomIndex = Random.Range(0, RandowList.Count);
            Card.SetData(CardsList[RandowList[RandomIndex]]);
            RandowList.RemoveAt(RandomIndex);
        }
    }

    /// <summary>
    /// The dealer card opens at once. Player card i is closed after (i+1)*OpeningCardDelayTime, so
    /// at 0.2, 0.4 and 0.6 s with the default.
    /// </summary>
    private void ShowStartCards(bool _IsFirstGame)
    {
        float DelayTime = 0f;
        StartCoroutine(DelayAction(DelayTime, () => {
            DealerCard.OpenCard();
        }));
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            DelayTime += OpeningCardDelayTime;
            // The card is copied into a variable local to the loop body so each lambda captures
            // its own card rather than the shared loop index.
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(DelayTime, () => {
                Card.CloseCard();
            }));
        }
    }

    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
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
    /// Clicks are disabled on every player card so only one pick is accepted per deal.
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
    /// Player cards that are still closed are opened. The result compares ECardType values: a
    /// selected card higher than the dealer's wins, a lower one loses, and an equal one ties. The
    /// slot machine gets the result OpeningCardTime after the reveals start, which gives the open
    /// animations time to play.
    /// </summary>
    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float DelayTime = 0f;
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CCard Card = PlayerCards[i];
            if (Card.IsOpen())
            {
                continue;
            }

            StartCoroutine(DelayAction(DelayTime, () =>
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
        DelayTime += OpeningCardTime;
        StartCoroutine(DelayAction(DelayTime, () =>
        {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }

}
