/*
 * Builds one reel column from prefab symbols, places it by reel index, and passes spin, stop and
 * shift commands to each of its symbols. FillDatainReel resolves BaseSymbols by prefix, and Init
 * instantiates them.
 */
using UnityEngine;

public class CReelMagicKingdom : MonoBehaviour
{
    public CSymbolMagicKingdom[] BaseSymbols;
    public string[] PrefixSymbols;

    private CSlotMachineMagicKingdom m_SlotMachine;
    [HideInInspector]
    public CSymbolMagicKingdom[] m_Symbols;
    /// <summary>
    /// Subtracted from a scatter's reel index when checking where a shift would place it.
    /// </summary>
    private int SymbolShiftedOnMove = 44;

    public void Init(CSlotMachineMagicKingdom _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;

        Vector2 CellSize = m_SlotMachine.GetCellSize();
        int ReelsCount = m_SlotMachine.GetReelsCount();

        // Centres the reels on x = 0. With 5 reels, index 0 sits at -2 cells and index 4 at +2;
        // with an even count, integer division shifts the group half a cell right.
        transform.position = new Vector3((_ReelIndex - ReelsCount / 2) * CellSize.x, transform.position.y, transform.position.z);

        int SymbolsCount = BaseSymbols.GetLength(0);
        // Centres the symbols vertically. With 6 symbols, StartPos is -3, symbols sit at -3h
        // through 2h, and each symbol's wrap bounds are 3h at the top and -3h at the bottom.
        int StartPos = -SymbolsCount / 2;

        m_Symbols = new CSymbolMagicKingdom[SymbolsCount];

        for(int i = 0; i < SymbolsCount; ++i)
        {
            CSymbolMagicKingdom CurrentSymbol = Instantiate(BaseSymbols[i]);
            CurrentSymbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolsCount + StartPos),  CellSize.y * StartPos);
            CurrentSymbol.SetPosition(new Vector2(transform.position.x, (i + StartPos) * CellSize.y));
            CurrentSymbol.GetComponent<Transform>().SetParent(transform);

            m_Symbols[i] = CurrentSymbol;
        }
    }

    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (var Symbol in m_Symbols)
            Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);

        // Returns the number of symbols that were started.
        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (var Symbol in m_Symbols)
            Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
    }

    public void StopSpin()
    {
        foreach (var Symbol in m_Symbols)
            Symbol.StopSpin();
    }

    public void MoveOn(int _Index)
    {
        foreach (var Symbol in m_Symbols)
            Symbol.MoveOn(_Index);
    }

    /// <summary>
    /// Looks for a scatter whose index, minus SymbolShiftedOnMove and minus the offset, lands in 0
    /// to CSlotMachineBase.SymbolsCount-1, and returns that value plus one. Example: index 50 and
    /// offset 3 give 3, so the result is 4. If no scatter qualifies, the offset is returned
    /// unchanged.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (var Symbol in m_Symbols)
        {
            if (Symbol.GetSymbolType() == ESymbolTypeMagicKingdom.ST_SCATTER)
            {
                int ScatterMoveIndex = (Symbol.GetIndexOnReel() - SymbolShiftedOnMove) - _RandomizeMoveIndex;
                if (ScatterMoveIndex >= 0 && ScatterMoveIndex < CSlotMachineBase.SymbolsCount)
                    return ScatterMoveIndex + 1;
            }
        }

        return _RandomizeMoveIndex;
    }

    /// <summary>
    /// Fills each BaseSymbols slot with the first symbol under the parent whose Prefix matches. A
    /// missing match logs an error and leaves the slot as it was, and BaseSymbols must be at least
    /// as long as PrefixSymbols.
    /// </summary>
    public void FillDatainReel()
    {
        var AllMySymbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolMagicKingdom>();
        for (int i = 0; i < PrefixSymbols.Length; ++i)
        {
            CSymbolMagicKingdom MySymbol = null;
            for (int j = 0; j < AllMySymbols.Length; ++j)
            {
                if (AllMySymbols[j].Prefix == PrefixSymbols[i])
                {
                    MySymbol = AllMySymbols[j];
                    break;
                }
            }

            if (MySymbol != null)
            {
                BaseSymbols[i] = MySymbol;
            }
            else
            {
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }
        }
    }
}
