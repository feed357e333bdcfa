/*
 * Builds one reel column from prefab symbols and relays spin commands to them. Init centres the
 * reel horizontally, instantiates each BaseSymbols entry, gives each the same wrap range, stacks
 * them one cell apart, and parents them to the reel. StartSpin, СontinueSpin, StopSpin and MoveOn
 * just forward to every symbol in m_Symbols. FillDatainReel fills BaseSymbols by matching
 * prefixes.
 */
using UnityEngine;

public class CReelFruitsOfRa : MonoBehaviour
{
    public CSymbolFruitsOfRa[] BaseSymbols;
    [HideInInspector] public CSymbolFruitsOfRa[] m_Symbols;
    private CSlotMachineFruitsOfRa m_SlotMachine;

    public string[] PrefixSymbols;

    int SymbolShiftedOnMove = 44;

    public void Init(CSlotMachineFruitsOfRa _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;

        Vector2 CellSize = m_SlotMachine.GetCellSize();
        int ReelsCount = m_SlotMachine.GetReelsCount();
        // Reel x is (index − count / 2) × cell width, using integer division. With 5 reels, index
        // 0 sits at −2 cells and index 4 at +2.
        transform.position = new Vector3((_ReelIndex - ReelsCount/2) * CellSize.x, transform.position.y, transform.position.z);

        int SymbolCount = BaseSymbols.GetLength(0);
        // With 10 symbols, DeltaPosition is −5. Symbols stack from −5 to +4 cells, and the wrap
        // range runs from 5 cells down to −5, so its height equals the symbol count.
        int DeltaPosition = - SymbolCount / 2;
        m_Symbols = new CSymbolFruitsOfRa[SymbolCount];
        for (int SymbolIndex = 0; SymbolIndex < SymbolCount; ++SymbolIndex)
        {
            CSymbolFruitsOfRa symbol = (CSymbolFruitsOfRa)Instantiate(BaseSymbols[SymbolIndex]);
            symbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolCount + DeltaPosition), CellSize.y * DeltaPosition);
            symbol.SetPosition(new Vector2(transform.position.x, (SymbolIndex + DeltaPosition) * CellSize.y));
            symbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[SymbolIndex] = symbol;
        }
    }

    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (CSymbolFruitsOfRa symbol in m_Symbols)
        {
            symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }

        // Returns the number of symbols on the reel.
        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolFruitsOfRa symbol in m_Symbols)
        {
            symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin()
    {
        foreach (CSymbolFruitsOfRa symbol in m_Symbols)
        {
            symbol.StopSpin();
        }
    }

    public void MoveOn(int _Index)
    {
        foreach (CSymbolFruitsOfRa symbol in m_Symbols)
        {
            symbol.MoveOn(_Index);
        }
    }

    /// <summary>
    /// For the first scatter whose offset Diff falls in [0, SymbolsCount), returns Diff + 1;
    /// otherwise returns the input unchanged. Example: index on reel 50 and input 4 give Diff = 50
    /// − 44 − 4 = 2, so with SymbolsCount 3 it returns 3.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (CSymbolFruitsOfRa symbol in m_Symbols)
        {
            if (symbol.GetSymbolType() == ESymbolTypeFruitsOfRa.ST_SCATTER)
            {
                int IndexOnReel = symbol.GetIndexOnReel();
                int Diff = IndexOnReel - SymbolShiftedOnMove - _RandomizeMoveIndex;

                if (Diff >= 0 && Diff < CSlotMachineBase.SymbolsCount)
                {
                    return Diff + 1;
                }
            }
        }

        return _RandomizeMoveIndex;
    }

    public void FillDatainReel()
    {
        // Searches every symbol under the reel's parent, and the first Prefix match fills
        // BaseSymbols[i]. BaseSymbols must be at least as long as PrefixSymbols. An unmatched
        // prefix logs an error naming the prefix and leaves that slot as it was.
        CSymbolFruitsOfRa[] Symbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolFruitsOfRa>();

        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolFruitsOfRa symbol = null;
            for (int j = 0; j < Symbols.Length; j++)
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
