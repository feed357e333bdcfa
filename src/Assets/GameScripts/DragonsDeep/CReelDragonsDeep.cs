/*
 * Builds and drives one Dragons Deep reel. Init places the reel column by its index and clones
 * BaseSymbols, stacked one cell apart. Each clone gets the reel's wrap bounds. Spin, continue,
 * stop and move calls are passed on to every clone. GetSpinOffsetWithoutScatter checks scatter
 * positions against a proposed offset, and FillDatainReel fills BaseSymbols by prefix.
 */
using UnityEngine;

public class CReelDragonsDeep : MonoBehaviour
{
    public CSymbolDragonsDeep[] BaseSymbols; //Базовые символы, не находятся на экране
    public string[] PrefixSymbols;
    private CSlotMachineDragonsDeep m_SlotMachine;
    [HideInInspector]
    public CSymbolDragonsDeep[] m_Symbols; //Символ на экране(Клон BaseSymbols)
    /// <summary>
    /// Number of cells subtracted from a scatter's row when testing a proposed offset.
    /// </summary>
    private int SymbolShiftedOnMove = 44;

    public void Init(CSlotMachineDragonsDeep _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;
        Vector2 CellSize = m_SlotMachine.GetCellSize();
        int ReelsCount = m_SlotMachine.GetReelsCount();
        // Integer division centres the reels, e.g. 5 reels put index 2 at x = 0 and index 0 two
        // cells left.
        transform.position = new Vector3((_ReelIndex - ReelsCount / 2) * CellSize.x, transform.position.y, transform.position.z);

        int SymbolsCount = BaseSymbols.GetLength(0);
        // With 10 symbols the offset is -5, so clones sit at rows -5 to 4. The start bound is 5
        // cells and the finish bound -5, a loop of exactly one cell per symbol.
        int OffsetToStart = -SymbolsCount / 2;

        m_Symbols = new CSymbolDragonsDeep[SymbolsCount];
        
        for (int i = 0; i < SymbolsCount; ++i)
        {
            CSymbolDragonsDeep Symbol = Instantiate(BaseSymbols[i]);
            Symbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolsCount + OffsetToStart), CellSize.y * (OffsetToStart));
            Symbol.SetPosition(new Vector2(transform.position.x, (i + OffsetToStart) * CellSize.y));
            Symbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[i] = Symbol;
        }
    }

    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {        

        foreach (CSymbolDragonsDeep Symbol in m_Symbols)
        {
            Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }

        // Returns how many symbols were started.
        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolDragonsDeep Symbol in m_Symbols)
        {
            Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin()
    {
        foreach (CSymbolDragonsDeep Symbol in m_Symbols)
        {
            Symbol.StopSpin();
        }
    }

    public void MoveOn(int _Index)
    {
        foreach (CSymbolDragonsDeep Symbol in m_Symbols)
        {
            Symbol.MoveOn(_Index);
        }   
    }

    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (CSymbolDragonsDeep Symbol in m_Symbols)
        {
            if (Symbol.GetSymbolType() == ESymbolTypeDragonsDeep.ST_SCATTER)
            {
                // The first scatter whose shifted row falls within the visible rows returns that
                // row, 1-based. With no such scatter, the proposed index comes back unchanged.
                int CorrectScatterPosition = Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if (CorrectScatterPosition >= 0 && CorrectScatterPosition < CSlotMachineBase.SymbolsCount)
                {
                    return CorrectScatterPosition + 1;
                }
            }
        }
        return _RandomizeMoveIndex;
    }

    //При вызове метода происходит автоматическое присвоение символов в барабанах на основе префиксов указанных в PrefixSymbols
    public void FillDatainReel()
    {
        // Searches every symbol under the reel's parent, so sibling reels are included. The first
        // prefix match wins. BaseSymbols must be at least as long as PrefixSymbols. A missing
        // prefix logs an error and leaves that slot as it was.
        CSymbolDragonsDeep[] CurrentSymbols = this.gameObject.transform.parent.GetComponentsInChildren<CSymbolDragonsDeep>();

        for (int i = 0; i < PrefixSymbols.Length; ++i)
        {
            CSymbolDragonsDeep TmpSymbol = null;
            for (int j = 0; j < CurrentSymbols.Length; ++j)
            {
                if (CurrentSymbols[j].Prefix == PrefixSymbols[i])
                {
                    TmpSymbol = CurrentSymbols[j];
                    break;
                }
            }
            if (TmpSymbol != null)
            {
                BaseSymbols[i] = TmpSymbol;
            }
            else
            {
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }

        }
    }


}
