/*
 * Runs the card risk round, with a dealer card and player cards on a panel that slides in and out.
 * ShowPanel deals new card data. If the panel is hidden, it resets the cards and slides the panel
 * in, turning cards over on arrival; if the panel is already visible, it turns them over at once.
 * The cards call back OnCardSelected and OnCardOpened, which lock the cards, compare card types
 * and pass the result to the slot machine after the opening time. Init must run before ShowPanel.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class CRiskGamePharaohsGold : CRiskGameBase
{
    private enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE,
    }

    public List<CCardData> CardsList;
    public List<CCard> PlayerCards = new List<CCard>();
    public Sprite BackCardSprite;
    public GameObject Panel;
    public CCard DealerCard;

    public float MovePanelSpeed = 7.0f;

    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    private Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1);
    private Vector3 PanelShowPosition = new Vector3(0, 0, 1);

    private float MinTransformOffset = 0.0005f;

    private ETransType m_TransType;
    private CSlotMachinePharaohsGold m_SlotMachine;

    // Инициализация
    public void Init(CSlotMachinePharaohsGold _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        // The last argument marks this card as the dealer card.
        DealerCard.Init(this, BackCardSprite, true);
        foreach(CCard card in PlayerCards)
        {
            card.Init(this, BackCardSprite, false);
        }
    }

    // Показать панель
    public void ShowPanel()
    {
        SetCardsData();
        if (!Panel.activeSelf)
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
            ShowStartCards(false);
    }

    // Скрыть панель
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
            return;

        Vector3 panelPosition = (m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition);
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, panelPosition,
            Mathf.Min(MovePanelSpeed * Time.deltaTime, 1f));

        if ((Panel.transform.position - panelPosition).sqrMagnitude < MinTransformOffset)
        {
            Panel.transform.position = panelPosition;

            if (m_TransType == ETransType.PTT_SHOW)
                OnPanelShowed();
            else if (m_TransType == ETransType.PTT_HIDE)
                OnPanelHided();

            m_TransType = ETransType.PTT_INACTIVE;
        }
    }

    // Присвоить карточкам уникальные значения
    private void SetCardsData()
    {
        int countCards = CardsList.Count;
        // Integer Random.Range excludes its max, so the dealer index runs from 2 to count-4,
        // leaving at least two cards below it and three above.
        int positionDealerCard = Random.Range(2, countCards - 3);
        DealerCard.SetData(CardsList[positionDealerCard]);
        List<int> PositionCards = new List<int>();
        // Four player indices come from separate ranges, two below the dealer and two above, so
        // none repeats the dealer card or another player card. Example: 13 cards with the dealer
        // at 6 give ranges of 0-1, 3-4, 7-8 and 10-11.
        PositionCards.Add(Random.Range(0, (positionDealerCard - 1) / 2));
        PositionCards.Add(Random.Range(positionDealerCard / 2, positionDealerCard - 1));
        PositionCards.Add(Random.Range(positionDealerCard + 1, (countCards - positionDealerCard) / 2 + positionDealerCard));
        PositionCards.Add(Random.Range((countCards - positionDealerCard) / 2 + positionDealerCard + 1, countCards - 1));
        
        // Each player card takes a random remaining index, so PlayerCards may hold at most four
        // cards.
        foreach (CCard card in PlayerCards)
        {
            int position = Random.Range(0, PositionCards.Count);
            card.SetData(CardsList[PositionCards[position]]);
            PositionCards.RemoveAt(position);
        }
    }

    // Открываем карты
    private void ShowStartCards(bool _IsFirstGame)
    {
        // The dealer card opens first, then player cards close one by one, OpeningCardDelayTime
        // apart; with the defaults that is at 0.2, 0.4, 0.6 and 0.8 s.
        float time = 0;
        StartCoroutine(DelayAction(time, delegate ()
        {
            DealerCard.OpenCard();
        }));
        
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            time += OpeningCardDelayTime;
            // A local declared in each iteration, so each delegate captures its own card rather
            // than the shared loop index.
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(time, delegate ()
            {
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

    public override void OnCardSelected()
    {
        foreach (CCard card in PlayerCards)
        {
            card.SetClickEnabled(false);
        }
        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        // time does not advance in the loop, so all unopened cards open together.
        float time = 0;
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CCard Card = PlayerCards[i];
            if(!Card.IsOpen())
                StartCoroutine(DelayAction(time, delegate ()
                {
                    Card.OpenCard();
                }));
        }
        
        // The outcome follows the order of ECardType values: a selected type above the dealer's
        // wins, one below loses, and an equal one is a draw.
        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if (DealerCard.GetCardType() < _SeceldetCardType)
            Result = ERiskResult.RR_Won;
        else if (DealerCard.GetCardType() > _SeceldetCardType)
            Result = ERiskResult.RR_Lost;

        // The result is reported after one card-opening time, so the flips can finish first.
        time += OpeningCardTime;
        StartCoroutine(DelayAction(time, delegate ()
        {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
