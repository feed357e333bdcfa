/*
 * Runs a higher-card risk round. ShowPanel deals a random dealer card and one distinct card per
 * player slot from CardsList, slides the panel in if it is hidden, then opens the dealer card and
 * closes the player cards in a staggered sequence. The cards receive this object in Init.
 * OnCardSelected locks clicks and tells the slot machine, and OnCardOpened flips the rest and
 * reports won, lost or dead heat after OpeningCardTime. HidePanel slides the panel out; on arrival
 * it is disabled and OnRiskGameHided is called. Init must run before ShowPanel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGamePharaohsGold2 : CRiskGameBase
{
    public List<CCardData> CardsList;
    public Sprite BackCardSprite;

    public GameObject Panel;
    public CCard DealerCard;

    public float MovePanelSpeed = 7f;
    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    public List<CCard> PlayerCards = new();

    /// <summary>
    /// Slide targets; the panel snaps when its squared distance to the target drops below
    /// MinTransformOffset.
    /// </summary>
    Vector3 PanelHidePosition = new(0, 4.5f, 1);
    Vector3 PanelShowPosition = new(0, 0f, 1);
    float MinTransformOffset = 0.0005f;

    enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }
    ETransType m_TransType;

    CSlotMachinePharaohsGold2 m_SlotMachine;
    public void Init(CSlotMachinePharaohsGold2 _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        DealerCard.Init(this, BackCardSprite, true);
        foreach (var Card in PlayerCards)
        {
            Card.Init(this, BackCardSprite, false);
        }
    }

    /// <summary>
    /// Deals new cards on every call. If the panel is already open, it skips the slide and reflips
    /// at once; otherwise the cards are reset and the flip waits for OnPanelShowed.
    /// </summary>
    public void ShowPanel()
    {
        SetCardsData();
        if (!Panel.activeSelf)
        {
            DealerCard.SetStartState();
            foreach (var Card in PlayerCards)
            {
                Card.SetStartState();
            }
            Panel.transform.position = PanelHidePosition;
            Panel.SetActive(true);
            m_TransType = ETransType.PTT_SHOW;

            // Plays the slot machine's InfoClose clip as the slide sound.
            m_SlotMachine.m_ButtonsAudio.PlayOneShot(m_SlotMachine.InfoClose);
        }
        else ShowStartCards(false);


    }

    public void HidePanel()
    {
        m_TransType = ETransType.PTT_HIDE;
    }

    private void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE)
            return;

        Vector3 NeedPos = m_TransType == ETransType.PTT_SHOW ?
            PanelShowPosition : PanelHidePosition;

        // Covers MovePanelSpeed*deltaTime of the gap per frame, clamped to 1 so a long frame
        // cannot overshoot.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position,
            NeedPos, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1f));

        if (Vector3.SqrMagnitude(Panel.transform.position - NeedPos) < MinTransformOffset)
        {
            Panel.transform.position = NeedPos;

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
    /// The dealer index is drawn from [2, count-3), because int Random.Range excludes its max. Four
    /// candidate indexes follow, two below and two above the dealer, never equal to it. Example
    /// with 13 cards and dealer 6: the ranges are [0,2), [3,5), [7,9) and [10,12).
    /// </summary>
    void SetCardsData()
    {
        int NumOfCards = CardsList.Count;
        int DealerCardIndex = UnityEngine.Random.Range(2, NumOfCards - 3);
        DealerCard.SetData(CardsList[DealerCardIndex]);

        List<int> Indexes = new()
        {
            UnityEngine.Random.Range(0, (DealerCardIndex - 1) / 2),
            UnityEngine.Random.Range(DealerCardIndex / 2, DealerCardIndex - 1),
            UnityEngine.Random.Range(DealerCardIndex + 1, (NumOfCards - DealerCardIndex) / 2 + DealerCardIndex),
            UnityEngine.Random.Range((NumOfCards - DealerCardIndex) / 2 + DealerCardIndex + 1, NumOfCards - 1)
        };
        // Each player card takes a random remaining candidate and removes it, so no two player
        // cards share an index. This needs at most four player cards, since an empty list would be
        // indexed.
        foreach (var Card in PlayerCards)
        {
            int RandomIndex = UnityEngine.Random.Range(0, Indexes.Count);
            Card.SetData(CardsList[Indexes[RandomIndex]]);
            Indexes.RemoveAt(RandomIndex);
        }
    }

    /// <summary>
    /// The dealer card opens at once, and player card i closes (i+1)*OpeningCardDelayTime seconds
    /// later, e.g. at 0.2, 0.4, 0.6 and 0.8 s.
    /// </summary>
    void ShowStartCards(bool _IsFirstGame)
    {
        float DelayTime = 0;
        StartCoroutine(DelayAction(DelayTime, () =>
        {
            DealerCard.OpenCard();
        }));

        for (int i = 0; i < PlayerCards.Count; i++)
        {
            DelayTime += OpeningCardDelayTime;
            // Copied into a loop-local variable so each delayed callback gets its own card.
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(DelayTime, () =>
            {
                Card.CloseCard();
            }));
        }
    }

    System.Collections.IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    /// <summary>
    /// Flip duration read through the base class.
    /// </summary>
    override public float GetOpeningCardTime()
    {
        return OpeningCardTime;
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
    /// Turns clicks off on every player card before notifying the slot machine.
    /// </summary>
    override public void OnCardSelected()
    {
        foreach (var Card in PlayerCards)
            Card.SetClickEnabled(false);

        // Сообщаем слоту, что произошло взаимодействие
        m_SlotMachine.OnRiskGameCardSelected();
    }

    /// <summary>
    /// Opens each still-closed player card, all with zero delay, then decides the result by
    /// comparing ECardType values: a lower dealer card means a win, a higher one a loss, and an
    /// equal one a dead heat. The slot machine hears the result one OpeningCardTime later.
    /// </summary>
    override public void OnCardOpened(ECardType _SeceldetCardType)
    {
        float DelayTime = 0;
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CCard Card = PlayerCards[i];
            if (Card.IsOpen())
                continue;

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
