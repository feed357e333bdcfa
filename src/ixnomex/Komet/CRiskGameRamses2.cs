/*
 * Runs the card risk game. Cards are dealt from CardsList, the panel slides in and the dealer card
 * opens; once the player picks a card, the rest are revealed and the outcome is reported. The
 * slide works like the bonus panel: Update eases the panel toward its target and calls
 * OnPanelShowed or OnPanelHided on arrival. The cards report back through the OnCardSelected and
 * OnCardOpened overrides, and each stage ends in a call on the slot machine that Init stores, so
 * Init must run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameRamses2 : CRiskGameBase
{
    public List<CCardData> CardsList;
    public Sprite BackCardSprite;
    public GameObject Panel;
    public CCard DealerCard;
    public List<CCard> PlayerCards = new List<CCard>();
    public float MovePanelSpeed = 7.0f;
    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    private enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE,
    }

    private ETransType m_TransType;
    private CSlotMachineRamses2 m_SlotMachine;

    private Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1);
    private Vector3 PanelShowPosition = new Vector3(0, 0, 1);
    private float MinTransformOffset = 0.0005f;

    public void Init(CSlotMachineRamses2 _SlotMachine)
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
    /// Deals new cards on every call. A hidden panel is reset and slid in, and its cards are shown
    /// once it arrives. A panel already on screen skips the slide and shows the new cards at once.
    /// </summary>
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

        Vector3 targetPos = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;

        // Same easing as the bonus panel: about 11.7% of the remaining gap per frame at 60 frames
        // per second with speed 7, capped at the whole gap.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, targetPos, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

        if (Vector3.SqrMagnitude(Panel.transform.position - targetPos) < MinTransformOffset)
        {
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
    }

    /// <summary>
    /// Picks the dealer card, skipping the first two and last three indices, then one index from
    /// each of four bands, two below the dealer and two above. With 13 cards and the dealer at 6,
    /// the bands are 0-1, 3-4, 7-8 and 10-11, since Random.Range with ints excludes its upper
    /// bound. The player cards then take these indices in random order, each used once.
    /// </summary>
    private void SetCardsData()
    {
        int allCardsCount = CardsList.Count;
        int dealerCardIndex = Random.Range(2, allCardsCount - 3);
        DealerCard.SetData(CardsList[dealerCardIndex]);

        List<int> randomIndexies = new List<int>();
        randomIndexies.Add(Random.Range(0, (dealerCardIndex - 1) / 2));
        randomIndexies.Add(Random.Range(dealerCardIndex / 2, dealerCardIndex - 1));
        randomIndexies.Add(Random.Range(dealerCardIndex + 1, (allCardsCount - dealerCardIndex) / 2 + dealerCardIndex));
        randomIndexies.Add(Random.Range((allCardsCount - dealerCardIndex) / 2 + dealerCardIndex + 1, allCardsCount - 1));

        foreach(CCard card in PlayerCards)
        {
            int randomIndex = Random.Range(0, randomIndexies.Count);
            card.SetData(CardsList[randomIndexies[randomIndex]]);
            randomIndexies.RemoveAt(randomIndex);
        }
    }

    /// <summary>
    /// Opens the dealer card at once, then closes the player cards one after another,
    /// OpeningCardDelayTime apart, starting one step after the dealer. Each lambda captures its own
    /// copy of the card, not the shared loop index.
    /// </summary>
    private void ShowStartCards(bool _IsFirstGame)
    {
        float delay = 0;
        StartCoroutine(DelayAction(delay, () =>
        {
            DealerCard.OpenCard();
        }));
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            delay += OpeningCardDelayTime;
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(delay, () =>
            {
                Card.CloseCard();
            }));
        }
    }

    private System.Collections.IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback.Invoke();
    }

    private void OnPanelShowed()
    {
        ShowStartCards(true);
    }

    /// <summary>
    /// Turning the panel off makes the next ShowPanel take the slide-in path.
    /// </summary>
    private  void OnPanelHided()
    {
        Panel.SetActive(false);
        m_SlotMachine.OnRiskGameHided();
    }

    /// <summary>
    /// Locks every player card after the first pick, so no second selection reaches the slot
    /// machine.
    /// </summary>
    public override void OnCardSelected()
    {
        foreach(CCard card in PlayerCards)
        {
            card.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }

    /// <summary>
    /// Reveals every player card still face down, all with zero delay, then compares the dealer
    /// card with the chosen one by ECardType order. A lower dealer card is a win, a higher one a
    /// loss, and an equal one a dead heat. The result is reported one OpeningCardTime later, after
    /// the reveal has had that long to play.
    /// </summary>
    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float delay = 0;
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CCard Card = PlayerCards[i];
            if (Card.IsOpen())
            {
                continue;
            }
            StartCoroutine(DelayAction(delay, () =>
            {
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
        delay += OpeningCardTime;
        StartCoroutine(DelayAction(delay, () =>
        {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
