/*
 * Builds one reel column of symbol instances and passes spin commands to each of them. Init places
 * the reel horizontally by its index, then clones BaseSymbols into a vertical stack centred on
 * zero, giving each clone the wrap-around bounds. FillDatainReel separately fills BaseSymbols by
 * matching sibling symbols' Prefix against PrefixSymbols.
 */
using UnityEngine;

public class CReelCashFarm : MonoBehaviour {
    public CSymbolCashFarm[] BaseSymbols;

    public string[] PrefixSymbols;

    private CSlotMachineCashFarm m_SlotMachine;

    private CSymbolCashFarm[] m_Symbols;

    private int SymbolShiftedOnMove = 44;

    public void Init(CSlotMachineCashFarm _SlotMachine, int _ReelIndex) {
        m_SlotMachine = _SlotMachine;
        Vector2 CellSize = m_SlotMachine.GetCellSize();
        int ReelsCount = m_SlotMachine.GetReelsCount();
        // Reels are centred by integer division: with 5 reels, index 0 sits 2 cells left and index
        // 4 sits 2 cells right.
        transform.position = new Vector3(
            (_ReelIndex - ReelsCount / 2) * CellSize.x,
            transform.position.y,
            transform.position.z);
        
        int rowsCount = BaseSymbols.GetLength(0);
        // For example, 6 rows give a shift of -3: symbols sit from -3 to 2 cells, and they wrap
        // between 3 cells and -3 cells.
        int shiftSymbols = -rowsCount / 2;
        m_Symbols = new CSymbolCashFarm[rowsCount];
        for (int i = 0; i < rowsCount; i++) {
            CSymbolCashFarm symbol = Instantiate(BaseSymbols[i]);
            symbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (rowsCount + shiftSymbols), CellSize.y * shiftSymbols);
            symbol.SetPosition(new Vector2(transform.position.x, (i + shiftSymbols) * CellSize.y));
            symbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[i] = symbol;
        }
    }

    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex) {
        foreach (CSymbolCashFarm symbol in m_Symbols) {
            symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }
        // Returns how many symbols were started.
        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed) {
        foreach (CSymbolCashFarm symbol in m_Symbols) {
            symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin() {
        foreach (CSymbolCashFarm symbol in m_Symbols) {
            symbol.StopSpin();
        }
    }

    public void MoveOn(int _Index) {
        foreach (CSymbolCashFarm symbol in m_Symbols) {
            symbol.MoveOn(_Index);
        }
    }

    /// <summary>
    /// Uses the first scatter symbol whose index minus 44 minus the requested index lands in [0,
    /// SymbolsCount), and returns that offset plus one. Otherwise the requested index comes back
    /// unchanged.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex) {
        foreach (CSymbolCashFarm symbol in m_Symbols) {
            if (symbol.GetSymbolType() == ESymbolTypeCashFarm.ST_SCATTER) {
                int offset = symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if (offset >= 0 && offset < CSlotMachineBase.SymbolsCount) {
                    return offset + 1;
                }
            }
        }

        return _RandomizeMoveIndex;
    }

    /// <summary>
    /// Searches every CSymbolCashFarm under the parent and takes the first one whose prefix
    /// matches. On no match it logs an error and leaves that slot as it was. BaseSymbols must be at
    /// least as long as PrefixSymbols.
    /// </summary>
    public void FillDatainReel() {
        CSymbolCashFarm[] symbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolCashFarm>();

        for (int i = 0; i < PrefixSymbols.Length; i++) {
            CSymbolCashFarm symbol = null;

            for (int j = 0; j < symbols.Length; j++) {
                if (symbols[j].Prefix == PrefixSymbols[i]) {
                    symbol = symbols[j];
                    break;
                }
            }

            if (symbol != null) {
                BaseSymbols[i] = symbol;
            } else {
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }
        }
    }
}
