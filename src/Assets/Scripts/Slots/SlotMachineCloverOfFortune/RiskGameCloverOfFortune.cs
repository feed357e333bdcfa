/*
 * Runs a card double-up round: a dealer card and player cards on a panel that slides in from
 * above. ShowPanel deals fresh random cards, then either slides the panel in and opens the cards
 * on arrival or, if it is already showing, reopens them in place. Choosing a player card disables
 * clicks and notifies the machine. OnCardOpened reveals the rest, compares card types with the
 * dealer and reports won, lost or dead heat after OpeningCardTime. HidePanel slides the panel out,
 * then deactivates it and calls OnRiskGameHided.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameCloverOfFortune : CRiskGameBase
{
    #region Serial Fields

    public float MovePanelSpeed = 7;
    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    public List<CCardData> CardsList;
    public Sprite BackCardSprite;

    public GameObject Panel;
    public CCard DealerCard; 
    public List<CCard> PlayerCards = new List<CCard>();

    #endregion

    #region Private Fields

    private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
    private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
    private float MinTransformOffset = 0.0005f;

    private ETransType m_TransType;
    private CSlotMachineCloverOfFortune m_SlotMachine;

    #endregion
    #region Public Methods

    //
    // Init
    //
    public void Init(CSlotMachineCloverOfFortune _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        DealerCard.Init(this, BackCardSprite, true);
        foreach (var card in PlayerCards)
        {
            card.Init(this, BackCardSprite, false);
        }
    }
    public void ShowPanel()
    {
        SetCardsData();

        // An already active panel means a repeat round, so cards are re-dealt and reopened without
        // sliding or sound.
        if (!Panel.activeSelf)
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

    #endregion

    #region Private Methods

    private void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE)
        {
            return;
        }

        Vector3 TargetPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;

        Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));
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
        int CardsCount = CardsList.Count;
        // Integer Random.Range excludes the max, so the dealer index lies in [2, CardsCount - 3);
        // 13 cards give 2…9.
        int DealerVariantCardIndex = UnityEngine.Random.Range(2, CardsCount - 3);

        DealerCard.SetData(CardsList[DealerVariantCardIndex]);

        List<int> PlayerVariants = new List<int>();
        // Four ranges, two below the dealer index and two above. For 13 cards and dealer 6 they
        // are [0,2), [3,5), [7,9) and [10,12), so no player index equals the dealer's.
        PlayerVariants.Add(UnityEngine.Random.Range(0, (DealerVariantCardIndex - 1) / 2));
        PlayerVariants.Add(UnityEngine.Random.Range(DealerVariantCardIndex / 2, DealerVariantCardIndex - 1));
        PlayerVariants.Add(UnityEngine.Random.Range(DealerVariantCardIndex + 1, (CardsCount - DealerVariantCardIndex) / 2 + DealerVariantCardIndex));
        PlayerVariants.Add(UnityEngine.Random.Range((CardsCount - DealerVariantCardIndex) / 2 + DealerVariantCardIndex + 1, CardsCount - 1));

        // Each player card takes and removes one candidate at random, so PlayerCards must hold at
        // most four cards.
        foreach (var card in PlayerCards)
        {
            var RandIndex = UnityEngine.Random.Range(0, PlayerVariants.Count);
            card.SetData(CardsList[PlayerVariants[RandIndex]]);
            PlayerVariants.RemoveAt(RandIndex);
        }
    }
    /// <summary>
    /// The dealer opens immediately while player cards close at staggered delays of 0.2, 0.4, …
    /// seconds.
    /// </summary>
    private void ShowStartCards(bool _IsFirstGame)
    {
        float CurrentOpeningTime = 0.0f;

        StartCoroutine(DelayAction(CurrentOpeningTime, delegate ()
        {
            DealerCard.OpenCard();
        }));

        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CurrentOpeningTime += OpeningCardDelayTime;
            var Card = PlayerCards[i];
            StartCoroutine(DelayAction(CurrentOpeningTime, delegate ()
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
        foreach (var card in PlayerCards)
        {
            card.SetClickEnabled(false);
        }
        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float CurrentOpeningTime = 0.0f;

        // The delay stays 0 in this loop, so all unopened cards are scheduled together.
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            var Card = PlayerCards[i];
            if (Card.IsOpen())
            {
                continue;
            }
            StartCoroutine(DelayAction(CurrentOpeningTime, delegate ()
            {
                Card.OpenCard();
            }));
        }
        // Compares ECardType enum order; a dealer type lower than the chosen card wins, equal is a
        // dead heat.
        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        }          
        else if (DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }

        // The result is reported only after the opening animation time has passed.
        CurrentOpeningTime += OpeningCardTime;
        StartCoroutine(DelayAction(CurrentOpeningTime, delegate ()
        {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
    #endregion

    #region Private Types

    private enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE,
    }

    #endregion
}
