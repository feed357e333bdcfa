/*
 * Builds one reel column of symbol instances placed by reel index and cell size, then passes spin
 * commands to every symbol. Init instantiates whatever BaseSymbols holds, which FillDatainReel can
 * fill by matching prefixes. GetSpinOffsetWithoutScatter inspects wild positions to adjust a spin
 * offset.
 */
using UnityEngine;

public class CReelAncientArk : MonoBehaviour
{
    public CSymbolAncientArk[] BaseSymbols;
    public string[] PrefixSymbols;

    CSlotMachineAncientArk m_SlotMachine;

    [HideInInspector]
    public CSymbolAncientArk[] m_Symbols;


    /// <summary>
    /// Fixed index offset subtracted from a wild's reel index in GetSpinOffsetWithoutScatter.
    /// </summary>
    int SymbolShiftedOnMove = 44;


    public void Init(CSlotMachineAncientArk _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;

        Vector2 CellSize = m_SlotMachine.GetCellSize();
        int SlotsCount = m_SlotMachine.GetReelsCount();

        // Centres reels on x 0 using integer division: for 5 reels, indices 0 to 4 sit at -2 to 2
        // cells.
        transform.position = new Vector3((_ReelIndex - SlotsCount / 2) * CellSize.x,
                                                        transform.position.y,
                                                        transform.position.z);

        int SymbolsCount = BaseSymbols.GetLength(0);

        // Constant offset, so symbol i lands at (i - SymbolsCount/2) cells; for 10 symbols y runs
        // from -5 to 4 cells, and each symbol's Init receives 5 and -5 cells.
        int SymbolIndex = -SymbolsCount / 2;

        m_Symbols = new CSymbolAncientArk[SymbolsCount];

        for (int i = 0; i < SymbolsCount; i ++)
        {
            CSymbolAncientArk Symbol = Instantiate(BaseSymbols[i]);

            Symbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolsCount + SymbolIndex), CellSize.y * (SymbolIndex));
            Symbol.SetPosition(new Vector2(transform.position.x, (i + SymbolIndex) * CellSize.y));   
            // Parenting after positioning keeps the world position just set.
            Symbol.GetComponent<Transform>().SetParent(transform);

            m_Symbols[i] = Symbol;
        }
    }

    /// <summary>
    /// Returns the number of symbols started, which is the reel length.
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
    /// Returns one past the position of the first wild that falls inside the window after shifting
    /// by 44 and the random offset, else the offset unchanged. Example: a wild at index 50 with
    /// offset 3 gives 3 and returns 4, provided CSlotMachineBase.SymbolsCount exceeds 3.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (var Symbol in m_Symbols)
        {
            if (Symbol.GetSymbolType() == ESymbolTypeAncientArk.ST_WILD)
            {
                int RelativeWildPosition = Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if ((RelativeWildPosition >= 0) && (RelativeWildPosition < CSlotMachineBase.SymbolsCount))
                {
                    return RelativeWildPosition + 1;
                }
            }
        }

        return _RandomizeMoveIndex;
    }

    /// <summary>
    /// Searches the active symbols under this reel's parent and fills BaseSymbols[i] with the first
    /// whose Prefix equals PrefixSymbols[i]; an unmatched prefix logs an error and leaves that slot
    /// as it was. BaseSymbols must be at least as long as PrefixSymbols.
    /// </summary>
    public void FillDatainReel()
    {
        CSymbolAncientArk[] AllSymbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolAncientArk>();

        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolAncientArk The_Symbol = null;

            for (int j = 0; j < AllSymbols.Length; j++)
            {
                if (AllSymbols[j].Prefix == PrefixSymbols[i])
                {
                    The_Symbol = AllSymbols[j];
                    break;
                }
            }

            if (The_Symbol != null) { BaseSymbols[i] = The_Symbol; }
            else Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
        }
    }

}
