/*
 * Runs the double-up card game: it deals a dealer card and four player cards, slides the panel in
 * and reveals the dealer card, then compares it with the card the player picks. Card clicks come
 * back through the CRiskGameBase overrides OnCardSelected and OnCardOpened, and each stage reports
 * to the slot machine. The panel slide in Update uses the same easing and snap rule as the bonus
 * panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CRiskGameSilverFox : CRiskGameBase
{
    public List<CCardData> CardsList;

    public Sprite BackCardSprite;

    public GameObject Panel;

    public CCard DealerCard;
    public List<CCard> PlayerCards = new List<CCard>();

    public float MovePanelSpeed = 7f;
    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    private Vector3 PanelHidePosition = new Vector3(0f, 4.5f, 1f);
    private Vector3 PanelShowPosition = new Vector3(0f, 0f, 1f);
    private float MinTransformOffset = 0.0005f;

    private enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }

    private ETransType m_TransType;
    private CSlotMachineSilverFox m_SlotMachine;

    public void Init(CSlotMachineSilverFox _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        DealerCard.Init(this, BackCardSprite, true);
        foreach(CCard Card in PlayerCards)
        {
            Card.Init(this, BackCardSprite, false);
        }
    }

    /// <summary>
    /// On the first round the cards are reset and the panel slides in, and the reveal waits for
    /// arrival. On later rounds the panel is already up, so the cards are re-dealt and revealed at
    /// once.
    /// </summary>
    public void ShowPanel()
    {
        SetCardsData();       

        if(!Panel.activeSelf)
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

    private void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE)
        {
            return;
        }

        Vector3 TargetPosition = (m_TransType == ETransType.PTT_SHOW) ? PanelShowPosition : PanelHidePosition;

        Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1f));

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

    /// <summary>
    /// The dealer index comes from [2, Count−3) because the int Random.Range excludes its upper
    /// bound. The four candidates are drawn from two bands below the dealer and two above. E.g.
    /// with 13 cards and dealer 6 the ranges are 0–1, 3–4, 7–8 and 10–11. The candidates are then
    /// handed to player slots in random order. PlayerCards must hold at most four cards, since each
    /// card consumes one index.
    /// </summary>
    private void SetCardsData()
    {
        int CardCount = CardsList.Count;
        int DealerCardIndex = Random.Range(2, CardCount - 3);
        DealerCard.SetData(CardsList[DealerCardIndex]);

        List<int> IndexesList = new List<int>();
        IndexesList.Add(Random.Range(0, (DealerCardIndex - 1) / 2)); 
        IndexesList.Add(Random.Range(DealerCardIndex / 2, DealerCardIndex - 1)); 
        IndexesList.Add(Random.Range(DealerCardIndex + 1, (CardCount - DealerCardIndex) / 2 + DealerCardIndex)); 
        IndexesList.Add(Random.Range((CardCount - DealerCardIndex) / 2 + DealerCardIndex + 1, CardCount - 1)); 

        foreach (CCard Card in PlayerCards)
        {
            int NewIndex = Random.Range(0, IndexesList.Count);
            Card.SetData(CardsList[IndexesList[NewIndex]]);
            IndexesList.RemoveAt(NewIndex);
        }
    }

    /// <summary>
    /// The dealer opens at once, and the player cards are set face down one after another, e.g. at
    /// 0.2, 0.4, 0.6 and 0.8 s for four cards.
    /// </summary>
    private void ShowStartCards(bool _IsFirstGame)
    {
        float DelayTime = 0f;

        // Show Dealer Card
        StartCoroutine(DelayAction(DelayTime, () => {
            DealerCard.OpenCard();
        }));

        // Show Player Card
        for (int Idx = 0; Idx < PlayerCards.Count; Idx++)
        {
            DelayTime += OpeningCardDelayTime;
            CCard Card = PlayerCards[Idx];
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
    /// Clicks are disabled on every card before the slot machine is told, so a second pick cannot
    /// start another reveal.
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
    /// Every still-closed card is opened at delay 0, since DelayTime is not raised in the loop. The
    /// result depends on the ECardType ordering: a dealer value below the pick wins, above loses,
    /// equal is a dead heat. It is reported after OpeningCardTime so the flip can finish first.
    /// </summary>
    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float DelayTime = 0f;

        for (int Idx = 0; Idx < PlayerCards.Count; Idx++)
        {
            CCard Card = PlayerCards[Idx];
            if(Card.IsOpen())
            {
                continue;
            }
            StartCoroutine(DelayAction(DelayTime, () => {
                Card.OpenCard();
            }));
        }

        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if(DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        } 
        else if (DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }

        DelayTime += OpeningCardTime;
        StartCoroutine(DelayAction(DelayTime, () => {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
