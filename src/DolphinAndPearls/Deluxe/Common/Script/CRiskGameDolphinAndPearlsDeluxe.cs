/*
 * Runs the card risk game. ShowPanel deals a dealer card and player cards from CardsList, then
 * slides the panel in, or re-runs the card sequence if the panel is already open. Update moves the
 * panel with a lerp. On arrival it opens the dealer card and closes the player cards one by one,
 * or on hiding deactivates the panel and notifies the slot machine. Card callbacks disable clicks,
 * reveal the remaining cards and compare the chosen card with the dealer's to report the result.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class CRiskGameDolphinAndPearlsDeluxe : CRiskGameBase
{
    private enum ETransType
    {
        PTT_INACTIVE, PTT_SHOW, PTT_HIDE
    }

    public List<CCardData> CardsList;
    public Sprite BackCardSprite;

    public GameObject Panel;
    public CCard   DealerCard;
    public List<CCard> PlayerCards = new List<CCard>();

    public float MovePanelSpeed = 7.0f;

    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    private Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1.0f);
    private Vector3 PanelShowPosition = new Vector3(0, 0, 1.0f);
    private float MinTransformOffset = 0.0005f;

    private ETransType m_TransType;
    private CSlotMachineDolphinAndPearlsDeluxe m_SlotMachine;

    public void Init(CSlotMachineDolphinAndPearlsDeluxe _SlotMachine)
    {        
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        DealerCard.Init(this, BackCardSprite, true);
        foreach(CCard Card in PlayerCards)
        {
            Card.Init(this, BackCardSprite, false);
        }
    }

    public void ShowPanel()
    {
        SetCardsData();

        // An already open panel means a repeat round, so the slide is skipped and only the card
        // sequence restarts.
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
    /// Only sets the state; Update performs the slide and calls OnPanelHided on arrival.
    /// </summary>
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
        Vector3 targetPos = (m_TransType == ETransType.PTT_SHOW) ? PanelShowPosition : PanelHidePosition;
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, targetPos, Mathf.Min(MovePanelSpeed * Time.deltaTime,1));

        if(Vector3.SqrMagnitude(Panel.transform.position - targetPos) >= MinTransformOffset)
        {
            return;
        }
        Panel.transform.position = targetPos;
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
        int CardsCount = CardsList.Count;

        // Integer Random.Range excludes its upper bound, so the dealer index lies in [2, Count-4];
        // with 13 cards that is 2 to 9.
        int BankerCardsIndex = Random.Range(2, CardsCount - 3);
        DealerCard.SetData(CardsList[BankerCardsIndex]);

        List<int> IndexList = new List<int>();
        
        // Two candidates below and two above the dealer come from disjoint ranges, so none repeats
        // the dealer's entry or each other; with 13 cards and dealer 6 the ranges are [0,2),
        // [3,5), [7,9) and [10,12).
        IndexList.Add(Random.Range(0, (BankerCardsIndex - 1) / 2));
        IndexList.Add(Random.Range(BankerCardsIndex / 2, BankerCardsIndex - 1));
        IndexList.Add(Random.Range(BankerCardsIndex + 1, (CardsCount - BankerCardsIndex) / 2 + BankerCardsIndex));
        IndexList.Add(Random.Range((CardsCount - BankerCardsIndex) / 2 + BankerCardsIndex + 1, CardsCount - 1));

        foreach (CCard Card in PlayerCards)
        {
            // Each player card takes a random remaining candidate, without replacement.
            int RndIndex = Random.Range(0, IndexList.Count);
            Card.SetData(CardsList[IndexList[RndIndex]]);
            IndexList.RemoveAt(RndIndex);
        }        
    }

    private void ShowStartCards(bool _IsFirstGame)
    {
        float deltaTime = 0.0f;

        // The dealer card opens at once, and player cards close at OpeningCardDelayTime steps;
        // with 0.2 s they close at 0.2, 0.4, 0.6 and 0.8 s.
        StartCoroutine(DelayAction(deltaTime,()=>{
            DealerCard.OpenCard();
        }));

        for (int i = 0; i < PlayerCards.Count; ++i)
        {
            deltaTime += OpeningCardDelayTime;
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(deltaTime, () => {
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
        // Deactivating the panel makes the next ShowPanel take the slide-in branch.
        Panel.SetActive(false);
        m_SlotMachine.OnRiskGameHided();
    }

    public override void OnCardSelected()
    {
        foreach(CCard Card in PlayerCards)
        {
            Card.SetClickEnabled(false);
        }
        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float waitTime = 0.0f;

        for (int i = 0; i < PlayerCards.Count; ++i)
        {
            CCard Card = PlayerCards[i];
            if (Card.IsOpen())
            {
                continue;
            }

            StartCoroutine(DelayAction(waitTime, () => {
                Card.OpenCard();
            }));
        }

        ERiskResult Result = ERiskResult.RR_DeadHeat;
        // Compared by enum order: a dealer type below the chosen one wins, above it loses, and
        // equal is a dead heat.
        if(DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        }
        else if(DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }

        // The result is reported after OpeningCardTime, giving the cards time to turn.
        waitTime += OpeningCardTime;
        StartCoroutine(DelayAction(waitTime, () => {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
