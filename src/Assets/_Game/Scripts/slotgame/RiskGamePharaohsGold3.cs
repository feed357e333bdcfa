/*
 * Runs the card risk game. The panel slides in, the dealer card opens face up and the player cards
 * are dealt face down from CardsList. After the player picks one, the selected card is compared
 * with the dealer's and the result goes to the slot machine after a delay. Init must run first; it
 * registers this object with every CCard, and the cards call back into OnCardSelected and
 * OnCardOpened.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGamePharaohsGold3 : CRiskGameBase
{
    private enum ETransType { PTT_INACTIVE, PTT_SHOW, PTT_HIDE };

    public List<CCardData> CardsList;
    public Sprite BackCardSprite;
    public float MovePanelSpeed = 7.0f; // pixel/sec
    public float OpeningCardTime = 0.3f; // sec
    public float OpeningCardDelayTime = 0.2f; // sec
    public GameObject Panel;
    public CCard DealerCard;
    public List<CCard> PlayerCards = new List<CCard>();

    private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
    private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
    private float MinTransformOffset = 0.0005f; // pixel
    private ETransType m_TransType;
    private CSlotMachinePharaohsGold3 m_SlotMachine;

    public void Init(CSlotMachinePharaohsGold3 _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;
        DealerCard.Init(this, BackCardSprite, true);
        foreach (CCard _Card in PlayerCards)
        {
            _Card.Init(this, BackCardSprite, false);
        }
    }

    /// <summary>
    /// On first show the cards reset and the panel slides in, with InfoClose played as the slide
    /// sound. If the panel is already visible, a repeat round re-deals and opens the cards at once,
    /// with no slide.
    /// </summary>
    public void ShowPanel()
    {
        SetCardsData();
        if (!Panel.activeSelf)
        {
            DealerCard.SetStartState();
            foreach (CCard _Card in PlayerCards)
            {
                _Card.SetStartState();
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
    /// Only starts the slide; OnPanelHided deactivates the panel and notifies the slot machine.
    /// </summary>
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
        {
            return;
        }

        Vector3 _TargetPosition = (m_TransType == ETransType.PTT_SHOW) ? PanelShowPosition : PanelHidePosition;
        Panel.transform.position = Vector3.Lerp(
                Panel.transform.position, _TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

        if (Vector3.SqrMagnitude(Panel.transform.position - _TargetPosition) >= MinTransformOffset)
        {
            return;
        }
        
        Panel.transform.position = _TargetPosition;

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

    private void SetCardsData()
    {
        int _Length = CardsList.Count;
        // The dealer index comes from [2, Length-3), since the integer Random.Range excludes its
        // maximum.
        int _StartDealerCardPos = Random.Range(2, _Length - 3);

        DealerCard.SetData(CardsList[_StartDealerCardPos]);

        // These four ranges take two positions below the dealer and two above. With Length 13 and
        // dealer 6 they are [0,2), [3,5), [7,9) and [10,12). Each player card takes one range at
        // random and removes it, so there can be at most four player cards.
        var _Laps = new List<int>();
        _Laps.Add(Random.Range(0, (_StartDealerCardPos - 1) / 2));
        _Laps.Add(Random.Range(_StartDealerCardPos / 2, _StartDealerCardPos - 1));
        _Laps.Add(Random.Range(_StartDealerCardPos + 1, (_Length - _StartDealerCardPos) / 2 + _StartDealerCardPos));
        _Laps.Add(Random.Range((_Length - _StartDealerCardPos) / 2 + _StartDealerCardPos + 1, _Length - 1));

        foreach (CCard _Card in PlayerCards)
        {
            int _CurCardIndex = Random.Range(0, _Laps.Count);
            _Card.SetData(CardsList[_Laps[_CurCardIndex]]);
            _Laps.RemoveAt(_CurCardIndex);
        }
    }

    private void ShowStartCards(bool _IsFirstGame)
    {
        // The dealer card opens at once, and the player cards close one after another every
        // OpeningCardDelayTime (0.2 s, 0.4 s and so on).
        float _TimeDelay = 0.0f;
        StartCoroutine(DelayAction(_TimeDelay, () => 
        {
            DealerCard.OpenCard();
        }));
        
        for (int _Index = 0; _Index < PlayerCards.Count; ++_Index)
        {
            _TimeDelay += OpeningCardDelayTime;
            // Copied into a local inside the loop so that each closure captures its own card.
            CCard Card = PlayerCards[_Index];
            StartCoroutine(DelayAction(_TimeDelay, () => 
            {
                Card.CloseCard();
            }));
        }
    }


    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback.Invoke();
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
    /// Clicks are turned off on every card so only one pick counts.
    /// </summary>
    public override void OnCardSelected()
    {
        foreach (CCard _Card in PlayerCards)
        {
            _Card.SetClickEnabled(false);
        }
        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float _TimeDelay = 0.0f;
        for (int _Index = 0; _Index < PlayerCards.Count; ++_Index)
        {
            CCard Card = PlayerCards[_Index];
            if (Card.IsOpen())
            {
                continue;
            }
            StartCoroutine(DelayAction(_TimeDelay, () => 
            {
                Card.OpenCard();
            }));
        }
        // The cards are compared by their ECardType order: a selected card above the dealer's
        // wins, below it loses, and an equal card is a dead heat.
        ERiskResult _Result = ERiskResult.RR_DeadHeat;
        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            _Result = ERiskResult.RR_Won;
        }
        else if (DealerCard.GetCardType() > _SeceldetCardType)
        {
            _Result = ERiskResult.RR_Lost;
        }

        // The result is reported after OpeningCardTime, so the card flip can play first.
        _TimeDelay += OpeningCardTime;
        StartCoroutine(DelayAction(_TimeDelay, () => 
        {
            m_SlotMachine.OnRiskGameFinished(_Result);
        }));
    }
}
