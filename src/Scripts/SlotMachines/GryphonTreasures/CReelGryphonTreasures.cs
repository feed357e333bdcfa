/*
 * Builds one reel column from symbol prefabs and passes spin commands on to every symbol in it.
 * Init places the reel by its index, creates a copy of each BaseSymbols entry and stacks the
 * copies around the reel centre. Each symbol gets the wrap bounds it scrolls between. The spin and
 * MoveOn methods only forward to the symbols, which do their own scrolling. FillDatainReel is a
 * separate setup step that fills BaseSymbols by matching PrefixSymbols against symbols found under
 * the reel's parent.
 */
using UnityEngine;

public class CReelGryphonTreasures : MonoBehaviour {
    public CSymbolGryphonTreasures[] BaseSymbols;
    public string[] PrefixSymbols;

    private int SymbolShiftedOnMove = 44;

    private CSlotMachineGryphonTreasures m_SlotMachine;

    [HideInInspector]
    public CSymbolGryphonTreasures[] m_Symbols;

    public void Init(CSlotMachineGryphonTreasures _SlotMachine, int _ReelIndex) {
        m_SlotMachine = _SlotMachine;

        Vector2 cellSize = m_SlotMachine.GetCellSize();
        int reelsCount = m_SlotMachine.GetReelsCount();
        // Centres the reels around x 0 using integer division. With 5 reels and cell width 2,
        // indexes 0, 2 and 4 land at -4, 0 and 4. With 4 reels the cells run from -2 to 1, so the
        // row sits half a cell left of centre.
        transform.position = new Vector3((_ReelIndex - reelsCount / 2) * cellSize.x, transform.position.y, transform.position.z);

        int bsl = BaseSymbols.GetLength(0);
        // Integer division again. With 7 base symbols this gives -3: the symbols sit at y -3 to 3
        // cells, and the wrap bounds are start 4 cells and finish -3 cells.
        int cetration = -bsl / 2;
        m_Symbols = new CSymbolGryphonTreasures[bsl];
        for (int i = 0; i < bsl; ++i) {
            CSymbolGryphonTreasures symbol = Instantiate(BaseSymbols[i]); symbol.Init(m_SlotMachine, _ReelIndex, cellSize.y * (bsl + cetration), cellSize.y * cetration);
            symbol.SetPosition(new Vector2(transform.position.x, (i + cetration) * cellSize.y));
            // SetParent keeps the world position by default, so the position set just before it
            // stays in place.
            symbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[i] = symbol;
        }
    }

    /// <summary>
    /// Returns how many symbols were started.
    /// </summary>
    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex) {
        foreach (CSymbolGryphonTreasures symbol in m_Symbols) {
            symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }

        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed) {
        foreach (CSymbolGryphonTreasures symbol in m_Symbols) {
            symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin() {
        foreach (CSymbolGryphonTreasures symbol in m_Symbols) {
            symbol.StopSpin();
        }
    }

    public void MoveOn(int _Index) {
        foreach (CSymbolGryphonTreasures symbol in m_Symbols) {
            symbol.MoveOn(_Index);
        }
    }

    /// <summary>
    /// Takes the first scatter whose position (its index on the reel minus 44 minus the requested
    /// offset) falls in [0, SymbolsCount) and returns that position plus one. Otherwise the
    /// requested offset comes back unchanged. Example: an index of 48 with offset 3 gives pos 1 and
    /// returns 2.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex) {
        foreach (CSymbolGryphonTreasures symbol in m_Symbols) {
            if (symbol.GetSymbolType() == ESymbolTypeGryphonTreasures.ST_SCATTER) {
                int pos = symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if (pos >= 0 && pos < CSlotMachineBase.SymbolsCount) {
                    return pos + 1;
                }
            }
        }

        return _RandomizeMoveIndex;
    }

    /// <summary>
    /// Searches every symbol under the parent, and the first Prefix match wins. BaseSymbols[i] is
    /// replaced at the same index, so BaseSymbols must be at least as long as PrefixSymbols. When
    /// no match is found, the miss is logged and the old entry stays.
    /// </summary>
    public void FillDatainReel() {
        CSymbolGryphonTreasures[] symbolsList = gameObject.transform.parent.GetComponentsInChildren<CSymbolGryphonTreasures>();
        for (int i = 0; i < PrefixSymbols.Length; i++) {
            CSymbolGryphonTreasures symbol = null;
            for (int j = 0; j < symbolsList.Length; j++) {
                if (symbolsList[j].Prefix == PrefixSymbols[i]) {
                    symbol = symbolsList[j];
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
