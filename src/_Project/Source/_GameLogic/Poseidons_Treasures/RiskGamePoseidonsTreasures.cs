/*
 * Runs a card-comparison risk round on a panel that slides in and out. ShowPanel deals a dealer
 * card and player cards from CardsList, then either starts the slide-in or, if the panel is
 * already up, goes straight to the opening sequence. Update moves the panel each frame according
 * to m_TransType and calls OnPanelShowed or OnPanelHided when it arrives. OnCardSelected locks the
 * player cards and tells the slot machine; OnCardOpened reveals the rest, compares the pick with
 * the dealer card and reports the result after a delay. Init must run first, since it wires up the
 * cards and the slot machine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class CRiskGamePoseidonsTreasures : CRiskGameBase
{
    #region members
    /// <summary>
    /// Direction of the slide that Update is running; INACTIVE makes Update return at once.
    /// </summary>
    private enum ETransType
    {
        PTT_INACTIVE = 0,
        PTT_SHOW = 1,
        PTT_HIDE = 2
    }

    public List<CCardData> CardsList;
    public Sprite BackCardSprite;
    public GameObject Panel;
    public CCard DealerCard;
    public List<CCard> PlayerCards = new List<CCard>();
    public float MovePanelSpeed = 7.0f;
    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    private ETransType m_TransType;
    private CSlotMachinePoseidonsTreasures m_SlotMachine;

    /// <summary>
    /// The panel rests at y 4.5 while hidden and at the origin while shown, and Update lerps
    /// between these two points.
    /// </summary>
    private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
    private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
    /// <summary>
    /// Compared against the squared distance, so the snap happens within about 0.022 units of the
    /// target.
    /// </summary>
    private float MinTransformOffset = 0.0005f;
    #endregion

    #region methods
    public void Init(CSlotMachinePoseidonsTreasures _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        DealerCard.Init(this, BackCardSprite, true);
        foreach(CCard _card in PlayerCards)
        {
            _card.Init(this, BackCardSprite, false);
        }
    }

    public void ShowPanel()
    {
        SetCardsData();
        // Cards are reset and the slide started only when the panel is hidden; a repeat call while
        // it is visible keeps its position and replays the opening.
        if (!Panel.activeSelf)
        {
            DealerCard.SetStartState();
            foreach(CCard _card in PlayerCards)
            {
                _card.SetStartState();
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
        if (m_TransType == ETransType.PTT_INACTIVE) return;

        Vector3 _EndPos = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;

        // The factor is capped at 1 so a long frame lands on the target instead of overshooting;
        // at speed 7 and 60 fps each frame closes about 12% of the gap, roughly 0.7 s for the
        // 4.5-unit slide.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position,
                                                _EndPos,
                                                Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

        if (Vector3.SqrMagnitude(Panel.transform.position - _EndPos) < MinTransformOffset)
        {
            Panel.transform.position = _EndPos;
            if(m_TransType == ETransType.PTT_SHOW)
            {
                OnPanelShowed();
            }
            else if(m_TransType == ETransType.PTT_HIDE)
            {
                OnPanelHided();
            }
            // Going back to INACTIVE stops the arrival callback from firing again on the next
            // frame.
            m_TransType = ETransType.PTT_INACTIVE;
        }
    }

    private void SetCardsData()
    {
        int _CardCount = CardsList.Count;
        // Integer Random.Range excludes its max, so the dealer index falls in 2 to count-4, which
        // leaves room for cards on both sides.
        int _DealerCardIndex = UnityEngine.Random.Range(2, _CardCount - 3);
        DealerCard.SetData(CardsList[_DealerCardIndex]);

        List<int> _Indexes = new List<int>();
        // Two candidates are drawn below the dealer index and two above it; with 13 cards and
        // dealer 6 the ranges are 0-1, 3-4, 7-8 and 10-11.
        _Indexes.Add(UnityEngine.Random.Range(0, (_DealerCardIndex - 1) / 2));
        _Indexes.Add(UnityEngine.Random.Range(_DealerCardIndex / 2, _DealerCardIndex - 1));
        _Indexes.Add(UnityEngine.Random.Range(_DealerCardIndex + 1, (_CardCount - _DealerCardIndex) / 2 + _DealerCardIndex));
        _Indexes.Add(UnityEngine.Random.Range((_CardCount - _DealerCardIndex) / 2 + _DealerCardIndex + 1, _CardCount - 1));
        // Each player card takes a random remaining candidate, which is then removed, so no two
        // player cards share an index; this expects at most four player cards.
        foreach(CCard _Card in PlayerCards)
        {
            int _Index = UnityEngine.Random.Range(0, _Indexes.Count);
            _Card.SetData(CardsList[_Indexes[_Index]]);
            _Indexes.RemoveAt(_Index);
        }
    }
    private void ShowStartCards(bool _IsFirstGame)
    {
        float _DeltaTime = 0.0f;
        StartCoroutine(DelayAction(_DeltaTime, delegate ()
        {
            DealerCard.OpenCard();
        }));
        // Each player card closes OpeningCardDelayTime after the one before: with 0.2 s they go at
        // 0.2, 0.4, 0.6 and 0.8 s, and the dealer card opens at 0.
        for(int _CardIndex = 0; _CardIndex < PlayerCards.Count; _CardIndex++)
        {
            _DeltaTime += OpeningCardDelayTime;
            // Copying into a local on each pass makes each delegate capture its own card rather
            // than the shared loop index.
            CCard Card = PlayerCards[_CardIndex];
            StartCoroutine(DelayAction(_DeltaTime, delegate ()
            {
                Card.CloseCard();
            }));
        }
    }
    private System.Collections.IEnumerator DelayAction(float _DeltaTime, Action _Callback)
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
        // Clicks are turned off on every player card first, so a second pick cannot start while
        // the slot machine handles this one.
        foreach(CCard _Card in PlayerCards)
        {
            _Card.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }
    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float _DeltaTime = 0.0f;
        // _DeltaTime is not advanced inside this loop, so all still-closed cards start opening
        // together.
        for (int _CardIndex = 0; _CardIndex < PlayerCards.Count; _CardIndex++)
        {
            CCard Card = PlayerCards[_CardIndex];
            if (Card.IsOpen())
                continue;

            StartCoroutine(DelayAction(_DeltaTime, delegate ()
            {
                Card.OpenCard();
            }));
        }

        ERiskResult _Result = ERiskResult.RR_DeadHeat;
        // Relies on the order of the ECardType values: a pick above the dealer's card wins, one
        // below loses, and an equal one is a dead heat.
        if(DealerCard.GetCardType() < _SeceldetCardType)
        {
            _Result = ERiskResult.RR_Won;
        }
        else if(DealerCard.GetCardType() > _SeceldetCardType)
        {
            _Result = ERiskResult.RR_Lost;
        }

        // The result is reported OpeningCardTime after the flips start, so they finish before the
        // slot machine acts on it.
        _DeltaTime += OpeningCardTime;
        StartCoroutine(DelayAction(_DeltaTime, delegate ()
        {
            m_SlotMachine.OnRiskGameFinished(_Result);
        }));
    }
    #endregion
}
