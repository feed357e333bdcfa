/*
 * Builds one reel column of symbol instances and passes spin commands on to them. Init places the
 * reel horizontally by its index, clones each BaseSymbols entry into a vertical stack centred on
 * zero, and gives each clone its wrap limits. StartSpin, СontinueSpin, StopSpin and MoveOn forward
 * to every symbol. FillDatainReel fills BaseSymbols by prefix, so it must run before Init for its
 * choices to be cloned.
 */
using UnityEngine;

public class CReelSimba : MonoBehaviour
{
    public CSymbolSimba[] BaseSymbols;

    public string[] PrefixSymbols;

    //-----------------------------------

    private CSlotMachineSimba m_SlotMachine;

    [HideInInspector]
    public CSymbolSimba[] m_Symbols;

    /// <summary>
    /// Subtracted from a symbol's reel index in GetSpinOffsetWithoutScatter.
    /// </summary>
    private int SymbolShiftedOnMove = 44;

    //-----------------------------------

    public void Init(CSlotMachineSimba _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;

        Vector2 cellSize = m_SlotMachine.GetCellSize();

        int reelsCount = m_SlotMachine.GetReelsCount();
        // Integer division centres the reels: with 5 reels, index 0 lands at -2 cell widths and
        // index 4 at +2.
        transform.position = new Vector3((_ReelIndex - reelsCount / 2) * cellSize.x,
            transform.position.y, transform.position.z);

        int symbolsCount = BaseSymbols.GetLength(0);
        // With 7 symbols, startIndex is -3, so the symbols sit at -3 to 3 cell heights; each
        // receives 4 cell heights as the start y and -3 as the finish y.
        int startIndex = -symbolsCount / 2;

        m_Symbols = new CSymbolSimba[symbolsCount];

        for (int i = 0; i < symbolsCount; i++)
        {
            CSymbolSimba newSymbol = Instantiate(BaseSymbols[i]);

            newSymbol.Init(m_SlotMachine, _ReelIndex, cellSize.y * (symbolsCount + startIndex), cellSize.y * startIndex);
            newSymbol.SetPosition(new Vector2(transform.position.x, (i + startIndex) * cellSize.y));

            // SetParent keeps the world position by default, so the clone stays where it was
            // placed and then moves with the reel.
            newSymbol.GetComponent<Transform>().SetParent(transform);

            m_Symbols[i] = newSymbol;
        }
    }

    //-----------------------------------

    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (CSymbolSimba symbol in m_Symbols)
        {
            symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }

        // Returns how many symbols were started.
        return m_Symbols.Length;
    }

    //-----------------------------------

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolSimba symbol in m_Symbols)
        {
            symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    //-----------------------------------

    public void StopSpin()
    {
        foreach (CSymbolSimba symbol in m_Symbols)
        {
            symbol.StopSpin();
        }
    }

    //-----------------------------------

    public void MoveOn(int _Index)
    {
        foreach (CSymbolSimba symbol in m_Symbols)
        {
            symbol.MoveOn(_Index);
        }
    }

    //-----------------------------------

    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        // Returns one more than the first scatter value, taken as its index minus 44 minus the
        // given offset, that falls in [0, SymbolsCount). A scatter at index 50 with offset 4 gives
        // 2, which is returned as 3 when SymbolsCount exceeds 2. If no scatter qualifies, the
        // offset comes back unchanged.
        foreach (CSymbolSimba symbol in m_Symbols)
        {
            if (symbol.GetSymbolType() == ESymbolTypeSimba.ST_SCATTER)
            {
                int index = symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;

                if (index >= 0 && index < CSlotMachineBase.SymbolsCount)
                {
                    return index + 1;
                }
            }
        }

        return _RandomizeMoveIndex;
    }

    //-----------------------------------

    public void FillDatainReel()
    {
        // Searches every CSymbolSimba under this reel's parent, which includes this reel and its
        // siblings; the first symbol with a matching Prefix is used.
        CSymbolSimba[] symbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolSimba>();

        // BaseSymbols must be at least as long as PrefixSymbols; an unmatched prefix leaves its
        // slot unchanged and logs an error naming it.
        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolSimba symb = null;

            for (int j = 0; j < symbols.Length; j++)
            {
                if (symbols[j].Prefix == PrefixSymbols[i])
                {
                    symb = symbols[j];
                    break;
                }
            }

            if (symb != null)
            {
                BaseSymbols[i] = symb;
            }
            else
            {
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }
        }
    }
}
