/*
 * Builds one reel column from BaseSymbols prefabs and fans every spin command out to its
 * instantiated symbols. Init places the reel horizontally by its index and stacks the symbols by
 * cell height around y = 0. It also gives each symbol the wrap bounds of that stack.
 * GetSpinOffsetWithoutScatter picks a move index from scatter positions, and FillDatainReel
 * refills BaseSymbols by matching prefixes among sibling symbols.
 */
using UnityEngine;

public class CReelCloverOfFortune : MonoBehaviour
{
    #region Serial Fields

    public CSymbolCloverOfFortune[] BaseSymbols;
    public string[] PrefixSymbols;

    #endregion

    #region Private Fields

    /// <summary>
    /// Fixed offset subtracted from a scatter's reel index in GetSpinOffsetWithoutScatter.
    /// </summary>
    private int SymbolShiftedOnMove = 44;

    private CSlotMachineCloverOfFortune m_SlotMachine;

    [HideInInspector]
    public CSymbolCloverOfFortune[] m_Symbols;

    #endregion

    #region Public Methods

    //
    // Init
    //
    public void Init(CSlotMachineCloverOfFortune _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;

        Vector2 CellSize = m_SlotMachine.GetCellSize();
        int ReelsCount = m_SlotMachine.GetReelsCount();

        // Position
        transform.position = new Vector3((_ReelIndex - (ReelsCount / 2)) * CellSize.x, transform.position.y, transform.position.z);

        // With 10 symbols, ShiftOffset is -5, so symbols sit at -5…4 cells with bounds 5 and -5
        // cells; the strip length then equals the symbol count and wrapping keeps spacing even.
        int BaseSymbolsCount =  BaseSymbols.GetLength(0);
        int ShiftOffset = -(BaseSymbolsCount / 2);
        m_Symbols = new CSymbolCloverOfFortune[BaseSymbolsCount];
        for (int SymbolIndex = 0; SymbolIndex < BaseSymbolsCount; SymbolIndex++)
        {            
            CSymbolCloverOfFortune Symbol = Instantiate(BaseSymbols[SymbolIndex]);
            Symbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (BaseSymbolsCount + ShiftOffset), CellSize.y * ShiftOffset);
            Symbol.SetPosition(new Vector2(transform.position.x, (SymbolIndex + ShiftOffset) * CellSize.y));
            Symbol.GetComponent<Transform>().SetParent(transform);

            m_Symbols[SymbolIndex] = Symbol;
        }
    }

    //
    // Lifecicle
    //
    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (var Symbol in m_Symbols)
        {
            Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }

        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (var Symbol in m_Symbols)
        {
            Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin()
    {
        foreach (var Symbol in m_Symbols)
        {
            Symbol.StopSpin();
        }
    }

    //
    // MoveOn
    //
    public void MoveOn(int _Index)
    {
        foreach (var Symbol in m_Symbols)
        {
            Symbol.MoveOn(_Index);
        }
    }

    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (var Symbol in m_Symbols)
        {
            if (Symbol.GetSymbolType() == ESymbolTypeCSlotMachineCloverOfFortune.ST_SCATTER)
            {
                // The first scatter whose index minus 44 minus the random index falls in [0,
                // SymbolsCount) decides the result. Index 48 with random 2 gives 2 and returns 3;
                // otherwise the random index is returned unchanged.
                int MoveIndex = Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if (MoveIndex >= 0 && MoveIndex < CSlotMachineBase.SymbolsCount)
                {
                    return MoveIndex + 1;
                }
            }
        }

        return _RandomizeMoveIndex;
    }

    public void FillDatainReel()
    {
        // Searches every symbol under the parent, including other reels, and the first prefix
        // match wins.
        CSymbolCloverOfFortune[] FindSymbol = transform.parent.GetComponentsInChildren<CSymbolCloverOfFortune>();

        for (int k = 0; k < PrefixSymbols.Length; k++)
        {
            CSymbolCloverOfFortune SymbolCindereela = null;
            for (int j = 0; j < FindSymbol.Length; j++)
            {
                if (FindSymbol[j].Prefix == PrefixSymbols[k])
                {
                    SymbolCindereela = FindSymbol[j];
                    break;
                }
            }
            if (SymbolCindereela != null)
            {
                // BaseSymbols must be at least as long as PrefixSymbols, since entries are
                // overwritten by position.
                BaseSymbols[k] = SymbolCindereela;
            }
            else
            {
                // On a missing prefix the error is logged and the existing entry is kept.
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[k]);
            }
        }
    }


    #endregion
}
