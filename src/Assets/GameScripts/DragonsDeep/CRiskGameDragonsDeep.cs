/*
 * Runs the risk card game. ShowPanel deals a dealer card and player cards from CardsList, slides
 * the panel in, opens the dealer card and then closes the player cards in turn. A pick disables
 * clicks and tells the slot machine. OnCardOpened opens the remaining cards, compares the chosen
 * card's type with the dealer's, and reports the result after OpeningCardTime. Panel movement uses
 * the same easing and snap as the bonus panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameDragonsDeep : CRiskGameBase
{
    public List<CCardData> CardsList ;
    public Sprite BackCardSprite;

    public GameObject Panel;
    public CCard DealerCard;
    public List<CCard> PlayerCards = new List<CCard>();

    private enum ETransType : int
    {
        PTT_INACTIVE = 0,
        PTT_SHOW = 1,
        PTT_HIDE = 2
    };

    //speed
    private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
    private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
    public float MovePanelSpeed = 7.0f;
    private float MinTransformOffset = 0.0005f;
    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;


    private ETransType m_TransType;
    private CSlotMachineDragonsDeep m_SlotMachine;

    public void Init(CSlotMachineDragonsDeep _SlotMachine)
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
    /// On first show the cards are reset and the panel slides in; if it is already shown, new cards
    /// are dealt and the start sequence replays without a slide.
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

    public void HidePanel()
    {
        m_TransType = ETransType.PTT_HIDE;
    }

    public override float GetOpeningCardTime()
    {
        return OpeningCardTime;
    }

    void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE)
        {
            return;
        }

        Vector3 TargetPosition = (m_TransType == ETransType.PTT_SHOW) ? PanelShowPosition : PanelHidePosition;
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1));

        if (Vector3.SqrMagnitude(Panel.transform.position - TargetPosition) < MinTransformOffset)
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

    private void SetCardsData()
    {
        int cardCount = CardsList.Count;
        int Min = 2;
        int Max = cardCount - 3;
        // The integer Range excludes its maximum, so the dealer index is from 2 to count - 4.
        int dealerIndex = Random.Range(Min, Max);

        DealerCard.SetData(CardsList[dealerIndex]);

        List<int> dealerIndexList = new List<int>();
        // Two candidates below the dealer index and two above, e.g. 13 cards and dealer 6 give
        // picks in 0-1, 3-4, 7-8 and 10-11.
        dealerIndexList.Add(Random.Range(0, (dealerIndex - 1) / 2));
        dealerIndexList.Add(Random.Range(dealerIndex / 2, dealerIndex - 1));
        dealerIndexList.Add(Random.Range(dealerIndex + 1, (cardCount - dealerIndex) / 2 + dealerIndex));
        dealerIndexList.Add(Random.Range((cardCount - dealerIndex) / 2 + dealerIndex + 1, (cardCount) - 1));

        foreach (CCard Card in PlayerCards)
        {
            // Each player card takes a random remaining candidate, which is then removed so no two
            // cards share one.
            int index = Random.Range(0, dealerIndexList.Count);
            Card.SetData(CardsList[dealerIndexList[index]]);
            dealerIndexList.RemoveAt(index); 
        }
    }

    private void ShowStartCards(bool _IsFirstGame)
    {
        // Dealer opens at once; player cards close at 0.2, 0.4, 0.6 s and so on with the default
        // delay.
        float DelayTime = 0.0f;
        StartCoroutine(DelayAction(DelayTime, () =>
        {
            DealerCard.OpenCard();
        }));

        for (int i = 0; i < PlayerCards.Count; ++i)
        {
            DelayTime += OpeningCardDelayTime;
            // Copied into a local so each callback closes over its own card rather than the shared
            // loop variable.
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(DelayTime, () =>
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
        foreach (CCard Card in PlayerCards)
        {
            Card.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }

    /// <summary>
    /// TimeOpening is still zero in the loop, so all unopened cards open together. Result compares
    /// enum order: a dealer type below the chosen type wins, above loses, equal is a dead heat.
    /// </summary>
    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float TimeOpening = 0.0f;
        for (int i = 0; i < PlayerCards.Count; ++i)
        {
            CCard Card = PlayerCards[i];
            if (Card.IsOpen())
                continue;

            StartCoroutine(DelayAction(TimeOpening, () =>
            {
                Card.OpenCard();
            }));
        }

        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        } else if(DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }

        TimeOpening += OpeningCardTime;
        StartCoroutine(DelayAction(TimeOpening, () =>
        {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
