/*
 * Builds a reel from BaseSymbols templates and forwards spin commands to every symbol. Init places
 * the reel horizontally by its index and stacks one instance per template vertically, centred on
 * zero. It also passes each symbol the top and bottom bounds it wraps between. FillDatainReel
 * fills BaseSymbols by matching prefixes among the symbols under the reel's parent.
 */
using UnityEngine;

public class CReelGryphonTreasuresDeluxe : MonoBehaviour
{
    public CSymbolGryphonTreasuresDeluxe[] BaseSymbols;
    public string[] PrefixSymbols;

    [HideInInspector]
    public CSymbolGryphonTreasuresDeluxe[] m_Symbols;

    private CSlotMachineGryphonTreasuresDeluxe  m_SlotMachine = null;

    private int SymbolShiftedOnMove = 44;



    public void Init(CSlotMachineGryphonTreasuresDeluxe _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;

        Vector2 CellSize    = m_SlotMachine.GetCellSize();
        int ReelsCount      = m_SlotMachine.GetReelsCount();

        // Centres the reels around x = 0 using integer division. With 5 reels, ReelsCount/2 is 2,
        // so reels 0 to 4 sit at −2 to +2 cell widths.
        transform.position = new Vector3((_ReelIndex - ReelsCount / 2) * CellSize.x, transform.position.y, transform.position.z);

        int SymbolsCount    = BaseSymbols.GetLength(0);

        // With 7 symbols this is −3, so the symbols sit at y = −3 to +3 cells. The wrap bounds
        // passed to each symbol are 4 cells (top) and −3 cells (bottom), a span equal to the
        // symbol count.
        int IndexOffsetY    = -SymbolsCount / 2;
        m_Symbols           = new CSymbolGryphonTreasuresDeluxe[SymbolsCount];
        for (int i = 0; i < SymbolsCount; i++)
        {
            CSymbolGryphonTreasuresDeluxe CurSymbol = Instantiate(BaseSymbols[i]);
            CurSymbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolsCount + IndexOffsetY), CellSize.y * IndexOffsetY);
            CurSymbol.SetPosition(new Vector2(transform.position.x, (i + IndexOffsetY) * CellSize.y));
            CurSymbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[i]        = CurSymbol;
        }
    }

    /// <summary>
    /// Returns the number of symbols it started.
    /// </summary>
    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (CSymbolGryphonTreasuresDeluxe Symbol in m_Symbols)
        {
            Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }

        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolGryphonTreasuresDeluxe Symbol in m_Symbols)
        {
            Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin()
    {
        foreach (CSymbolGryphonTreasuresDeluxe Symbol in m_Symbols)
        {
            Symbol.StopSpin();
        }
    }
    public void MoveOn(int _Index)
    {
        foreach (CSymbolGryphonTreasuresDeluxe Symbol in m_Symbols)
        {
            Symbol.MoveOn(_Index);
        }
    }

    /// <summary>
    /// For the first scatter whose reel index, minus 44 and minus the given offset, lands in 0 to
    /// SymbolsCount−1, returns that value plus one. Otherwise the offset comes back unchanged. For
    /// example, index 50 and offset 3 give 3, which returns 4 when SymbolsCount exceeds 3.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (CSymbolGryphonTreasuresDeluxe Symbol in m_Symbols)
        {
            if(Symbol.GetSymbolType() == ESymbolTypeGryphonTreasuresDeluxe.ST_SCATTER)
            {
                int SymbolIndex = Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if(SymbolIndex >= 0 && SymbolIndex < CSlotMachineBase.SymbolsCount)
                {
                    return SymbolIndex + 1;
                }
            }
        }

        return _RandomizeMoveIndex;
    }

    /// <summary>
    /// Each prefix takes the first symbol with that prefix found under the reel's parent and stores
    /// it at the same index in BaseSymbols. A prefix with no match logs an error and leaves that
    /// slot unchanged. BaseSymbols must be at least as long as PrefixSymbols.
    /// </summary>
    public void FillDatainReel()
    {
        CSymbolGryphonTreasuresDeluxe[] Symbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolGryphonTreasuresDeluxe>();

        for (int i = 0; i < PrefixSymbols.Length; ++i)
        {
            CSymbolGryphonTreasuresDeluxe symbol = null;

            for (int j = 0; j < Symbols.Length; ++j)
            {
                if (Symbols[j].Prefix == PrefixSymbols[i])
                {
                    symbol = Symbols[j];
                    break;
                }
            }

            if (symbol != null)
            {
                BaseSymbols[i] = symbol;
            }
            else
            {
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }
        }
    }
}
