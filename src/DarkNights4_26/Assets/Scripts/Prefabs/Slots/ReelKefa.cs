/*
 * Builds one reel column of symbol instances and forwards spin commands to each of them. Init
 * places the reel and its symbols from the slot machine's cell size. The spin, continue, stop and
 * MoveOn calls simply pass through to every symbol. FillDatainReel fills BaseSymbols by matching
 * prefixes among symbols under the parent object.
 */
using UnityEngine;

public class CReelKefa : MonoBehaviour
{  
    public CSymbolKefa[] BaseSymbols;
    public string[] PrefixSymbols;
    private CSlotMachineKefa m_SlotMachine;
    private CSymbolKefa[] m_Symbols;
    int SymbolShiftedOnMove = 44;

    public void Init(CSlotMachineKefa _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;

        Vector2 CellSize = m_SlotMachine.GetCellSize();
        int ReelsCount = m_SlotMachine.GetReelsCount();

        // Reels are centred on x = 0 using integer division: with 5 reels and cell width 2, index
        // 0 sits at -4 and index 4 at 4.
        transform.position = new Vector3((_ReelIndex - ReelsCount / 2) * CellSize.x, transform.position.y, transform.position.z);

        // Symbols are stacked from -n/2 cells upward. For n = 10 and cell height 1 they sit at y
        // -5 to 4, and 5 and -5 are passed as the symbol's start and finish Y.
        int SymbolsLenght = BaseSymbols.GetLength(0);
        int SymbolStartIndex = -SymbolsLenght / 2;

        m_Symbols = new CSymbolKefa[SymbolsLenght];
        for (int i = 0; i < SymbolsLenght; ++i)
        {
            // Each entry is a copy of the prefab, parented to this reel after its world position
            // is set.
            CSymbolKefa Symbol = Instantiate(BaseSymbols[i]);
            Symbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolsLenght + SymbolStartIndex), CellSize.y * SymbolStartIndex);
            Symbol.SetPosition(new Vector2(transform.position.x, (i + SymbolStartIndex) * CellSize.y));
            Symbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[i] = Symbol;
        }
    }

    /// <summary>
    /// Returns the number of symbols that were started.
    /// </summary>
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

    public void MoveOn(int _Index)
    {
        foreach (var Symbol in m_Symbols)
        {
            Symbol.MoveOn(_Index);
        }
    }

    /// <summary>
    /// Looks for a scatter symbol whose reel index, minus 44 and the requested shift, lands in 0 to
    /// SymbolsCount-1, and returns that offset plus one; only the first such scatter counts. For
    /// index 50 and shift 3 the offset is 3, so 4 is returned if SymbolsCount exceeds 3. With no
    /// match the shift comes back unchanged.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (var Symbol in m_Symbols)
        {
            if (Symbol.GetSymbolType() == ESymbolTypeKefa.ST_SCATTER)
            {
                int RandomizeOffset = Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if (RandomizeOffset >= 0 && RandomizeOffset < CSlotMachineBase.SymbolsCount)
                    return RandomizeOffset + 1;
            }
        }

        return _RandomizeMoveIndex;
    }

    /// <summary>
    /// GetComponentsInChildren finds only active components here. Each prefix takes the first
    /// symbol with an equal Prefix, and an unmatched prefix logs an error and leaves its slot as it
    /// was. BaseSymbols must be at least as long as PrefixSymbols.
    /// </summary>
    public void FillDatainReel()
    {
        CSymbolKefa[] CurentSymbols0 = gameObject.transform.parent.GetComponentsInChildren<CSymbolKefa>();

        for (int j = 0; j < PrefixSymbols.Length; j++)
        {
            CSymbolKefa CurentSymbols = null;
            for (int i = 0; i < CurentSymbols0.Length; i++)
            {
                if (CurentSymbols0[i].Prefix == PrefixSymbols[j])
                {
                    CurentSymbols = CurentSymbols0[i];
                    break;
                }
            }

            if (CurentSymbols != null)
                BaseSymbols[j] = CurentSymbols;
            else
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[j]);
        }
    }
}
