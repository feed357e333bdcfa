/*
 * Runs a card risk round. ShowPanel deals a dealer card and player cards from CardsList, then
 * Update slides the panel down and OnPanelShowed opens the dealer card while staggering CloseCard
 * calls on the player cards. Picking a card reaches OnCardSelected, which disables clicks and
 * tells the slot machine. OnCardOpened opens the other cards, compares types and reports the
 * result after OpeningCardTime. HidePanel slides the panel up, then it is deactivated and
 * OnRiskGameHided is called. ShowPanel on a visible panel re-deals and reopens without sliding.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameDolphinAndPearls : CRiskGameBase
{
    public List<CCardData> CardsList;

    public Sprite BackCardSprite;
    public GameObject Panel;
    public CCard DealerCard;
    public List<CCard> PlayerCards = new List<CCard>();
    /// <summary>
    /// INACTIVE makes Update skip movement; SHOW and HIDE choose the target position.
    /// </summary>
    private ETransType m_TransType;
    private CSlotMachineDolphinAndPearls m_SlotMachine;

    private Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1);
    private Vector3 PanelShowPosition = new Vector3(0, 0, 1);
    /// <summary>
    /// Compared against the squared distance, so the panel snaps within about 0.022 units.
    /// </summary>
    private float MinTransformOffset = 0.0005f;
    public float MovePanelSpeed = 7f;

    public float OpeningCardTime = 0.3f;
    /// <summary>
    /// Gap between successive player cards in ShowStartCards: 0, then 0.2, 0.4 and so on after the
    /// dealer card.
    /// </summary>
    public float OpeningCardDelayTime = 0.2f;

    public void Init(CSlotMachineDolphinAndPearls _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;

        m_TransType = ETransType.PTT_INACTIVE;
        DealerCard.Init(this, BackCardSprite, true);
        foreach(var card in PlayerCards)
        {
            card.Init(this, BackCardSprite, false);
        }
    }

    public void ShowPanel()
    {
        SetCardsData();
        // Only a hidden panel resets cards to their start state and slides in with a sound.
        if(!Panel.activeSelf)
        {
            DealerCard.SetStartState();
            foreach (var card in PlayerCards)
            {
                card.SetStartState();
            }
            Panel.transform.position = PanelHidePosition;
            Panel.SetActive(true);

            m_TransType = ETransType.PTT_SHOW;
            m_SlotMachine.m_ButtonsAudio.PlayOneShot(m_SlotMachine.InfoClose);
        } else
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

        Vector3 position = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, position, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1));
        // Snap and callback run before the transition is reset to INACTIVE.
        if (Vector3.SqrMagnitude(Panel.transform.position - position) < MinTransformOffset)
        {
            Panel.transform.position = position;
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
        int cardsCount = CardsList.Count;
        // Range with ints excludes its upper bound, so the dealer index lies in 2 to count-4.
        int CardIndex = UnityEngine.Random.Range(2, cardsCount - 3);
        DealerCard.SetData(CardsList[CardIndex]);

        // Four candidate indexes from four bands, two below the dealer index and two above it.
        // Example with 13 cards and dealer 6: 0 to 1, 3 to 4, 7 to 8 and 10 to 11.
        List<int> rangeIndexes = new List<int>();
        rangeIndexes.Add(UnityEngine.Random.Range(0, (CardIndex - 1) / 2));
        rangeIndexes.Add(UnityEngine.Random.Range(CardIndex / 2, CardIndex - 1));
        rangeIndexes.Add(UnityEngine.Random.Range(CardIndex + 1, (cardsCount - CardIndex) / 2 + CardIndex));
        rangeIndexes.Add(UnityEngine.Random.Range((cardsCount - CardIndex) / 2 + CardIndex + 1, cardsCount - 1));
        // Each player card takes a random remaining band; with four bands, PlayerCards can hold at
        // most four cards.
        foreach (var card in PlayerCards)
        {
            int rangeIndex = UnityEngine.Random.Range(0, rangeIndexes.Count);
            card.SetData(CardsList[rangeIndexes[rangeIndex]]);
            rangeIndexes.RemoveAt(rangeIndex);
        }
    }

    private void ShowStartCards(bool _IsFirstGame)
    {
        float shiftTime = 0;
        // Dealer card opens at delay 0; each player card follows one OpeningCardDelayTime later
        // than the previous.
        StartCoroutine(DelayAction(shiftTime, delegate ()
        {
            DealerCard.OpenCard();
        }));
        for(int cardIndex = 0; cardIndex < PlayerCards.Count; cardIndex++)
        {
            shiftTime += OpeningCardDelayTime;
            // A local copy per iteration so each delayed callback acts on its own card.
            CCard Card = PlayerCards[cardIndex];
            StartCoroutine(DelayAction(shiftTime, delegate ()
            {
                Card.CloseCard();
            }));
        }
    }

    IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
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
        // Clicks are disabled on every player card so only one selection counts.
        foreach(var card in PlayerCards)
        {
            card.SetClickEnabled(false);
        }
        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float shiftTime = 0;
        for (int cardIndex = 0; cardIndex < PlayerCards.Count; cardIndex++)
        {
            CCard Card = PlayerCards[cardIndex];
            if (Card.IsOpen())
            {
                continue;
            }
            // shiftTime is not advanced in this loop, so all unopened cards open together.
            StartCoroutine(DelayAction(shiftTime, delegate ()
            {
                Card.OpenCard();
            }));
        }

        // Lower dealer card type than the selected type wins, higher loses, equal is a dead heat,
        // by enum order of ECardType.
        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if(DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        }
        else if(DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }

        // The result is reported OpeningCardTime (0.3 s by default) after the cards start opening.
        shiftTime += OpeningCardTime;
        StartCoroutine(DelayAction(shiftTime, delegate ()
        {
             m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }

    private enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }
}
