/*
 * Builds one reel column of cloned symbols and passes every spin command on to each of them. Init
 * places the reel horizontally around the middle reel index, stacks the clones vertically around y
 * = 0, and gives each clone the reel's top and bottom wrap heights. FillDatainReel fills
 * BaseSymbols by prefix from symbols under the parent object. It must run before Init for its
 * choices to be cloned.
 */
using UnityEngine;

public class CReelWildNightHunter : MonoBehaviour
{
    public CSymbolWildNightHunter[] BaseSymbols;
    public string[] PrefixSymbols;

    private CSlotMachineWildNightHunter	m_SlotMachine;

    [HideInInspector]
    public CSymbolWildNightHunter[] m_Symbols;

    private int SymbolShiftedOnMove = 44;

    // ==========================================================

    public void Init(CSlotMachineWildNightHunter _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;

        Vector2 CellSize = m_SlotMachine.GetCellSize();
        int ReelCount = m_SlotMachine.GetReelsCount();

        // With 5 reels, ReelCount/2 is 2, so reel 0 sits at -2 cell widths and reel 4 at +2.
        transform.position = new Vector3((_ReelIndex - ReelCount / 2) * CellSize.x, transform.position.y, transform.position.z);

        int SymbolsCount = BaseSymbols.GetLength(0);
        // With 10 symbols, MinIndex is -5. Clones sit at -5 through 4 cells, with a top bound of 5
        // cells and a bottom bound of -5 cells, a span of the whole stack.
        int MinIndex = -(SymbolsCount / 2);

        m_Symbols = new CSymbolWildNightHunter[SymbolsCount];

        for (int index = 0; index < SymbolsCount; index++)
        {
            CSymbolWildNightHunter symbol = Instantiate(BaseSymbols[index]);

            symbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolsCount + MinIndex), CellSize.y * MinIndex);
            symbol.SetPosition(new Vector2(transform.position.x, (index + MinIndex) * CellSize.y));

            // The clone is positioned before it is parented, so its world position is kept.
            symbol.GetComponent<Transform>().SetParent(transform);

            m_Symbols[index] = symbol;
        }
    }

    // ==========================================================

    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (CSymbolWildNightHunter symbol in m_Symbols)
        {
            symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }

        // Returns how many symbols were started, one per clone.
        return m_Symbols.Length;
    }

    // ==========================================================

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolWildNightHunter symbol in m_Symbols) {
            symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    // ==========================================================

    public void StopSpin()
    {
        foreach (CSymbolWildNightHunter symbol in m_Symbols)
        {
            symbol.StopSpin();
        }
    }

    // ==========================================================

    public void MoveOn(int _Index)
    {
        foreach(CSymbolWildNightHunter symbol in m_Symbols)
        {
            symbol.MoveOn(_Index);
        }
    }

    // ==========================================================

    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach(CSymbolWildNightHunter symbol in m_Symbols)
        {
            if(symbol.GetSymbolType() == ESymbolTypeWildNightHunter.ST_SCATTER)
            {
                // For each scatter, this takes its reel index minus 44 and minus the given index.
                // A scatter at index 50 with input 3 gives 3, so the method returns 4. When no
                // scatter lands in 0..SymbolsCount-1, the input is returned unchanged.
                int offset = symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;

                if(offset >= 0 && offset < CSlotMachineWildNightHunter.SymbolsCount)
                {
                    return offset + 1;
                }
            }
        }

        return _RandomizeMoveIndex;
    }


    public void FillDatainReel() {
        // Searches every symbol under the parent, so a prefix is matched anywhere among the
        // sibling reels. For each prefix the first match wins.
        CSymbolWildNightHunter[] symbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolWildNightHunter>();
        for(int i = 0; i < PrefixSymbols.Length;i++) {
            CSymbolWildNightHunter temp = null;
            for(int j = 0; j < symbols.Length; j++) {
                if(symbols[j].Prefix == PrefixSymbols[i]) {
                    temp = symbols[j];
                    break;
                }
            }
            // A prefix with no match is logged, and its BaseSymbols entry keeps its old value.
            // BaseSymbols must be at least as long as PrefixSymbols.
            if(temp!=null) {
                BaseSymbols[i] = temp;
            } else {
                Debug.LogError("Не найден символ с префиксом "+ PrefixSymbols[i]);
            }
        }

    }
}
