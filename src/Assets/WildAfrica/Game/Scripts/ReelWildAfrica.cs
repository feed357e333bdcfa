/*
 * Builds and drives one reel column. Init clones each BaseSymbols entry, spaces the clones one
 * cell apart around y 0 under this reel, and gives each the wrapping band it scrolls through. The
 * spin calls (start, continue, stop and MoveOn) are forwarded unchanged to every symbol, so the
 * column moves as one. FillDatainReel fills BaseSymbols with symbols found under the parent by
 * Prefix. GetSpinOffsetWithoutScatter recomputes a MoveOn cell count from where a scatter symbol
 * sits.
 */
using UnityEngine;

public class CReelWildAfrica : MonoBehaviour
{
    public string[]             PrefixSymbols;              // Префиксы символов
    public CSymbolWildAfrica[]  BaseSymbols;

    private CSlotMachineWildAfrica     m_SlotMachine;

    [HideInInspector]
    public CSymbolWildAfrica[] m_Symbols;
    /// <summary>
    /// Cell offset subtracted from a scatter's reel index in GetSpinOffsetWithoutScatter.
    /// </summary>
    private int         SymbolShiftedOnMove = 44;

    // -------------------------------------------------------------------------------------
    // Общие методы
    // -------------------------------------------------------------------------------------

    /// <summary>
    /// Инициализация
    /// </summary>
    public void Init(CSlotMachineWildAfrica _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;
        Vector2 CellSize    = m_SlotMachine.GetCellSize();
        int ReelsCount      = m_SlotMachine.GetReelsCount();

        // Centres the reels on x 0 using integer division: with 5 reels, indexes 0 to 4 sit at -2
        // to 2 cell widths.
        transform.position = new Vector3((_ReelIndex - ReelsCount / 2) * CellSize.x, transform.position.y, transform.position.z);

        int SymbolsCount    = BaseSymbols.GetLength(0);
        // Integer division: for 10 symbols StartShift is -5, so the symbols sit at -5 to 4 cells
        // and each band runs from 5 cells down to -5.
        int StartShift      = -SymbolsCount / 2;

        m_Symbols = new CSymbolWildAfrica[SymbolsCount];
        for (int i = 0; i < SymbolsCount; i++)
        {
            CSymbolWildAfrica Symbol = Instantiate(BaseSymbols[i]);
            Symbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolsCount + StartShift), CellSize.y * StartShift);
            Symbol.SetPosition(new Vector2(transform.position.x, (i + StartShift) * CellSize.y));
            // SetParent keeps the world position just set, so the symbol stays where SetPosition
            // put it.
            Symbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[i] = Symbol;
        }
    }

    /// <summary>
    /// Начать вращение
    /// </summary>
    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (CSymbolWildAfrica Symbol in m_Symbols)
        {
            Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }
        // Returns how many symbols were started, which is one per clone made in Init.
        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolWildAfrica Symbol in m_Symbols)
        {
            Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    /// <summary>
    /// Остановить вращение
    /// </summary>
    public void StopSpin()
    {
        foreach (CSymbolWildAfrica Symbol in m_Symbols)
        {
            Symbol.StopSpin();
        }
    }

    public void MoveOn(int _Index)
    {
        foreach (CSymbolWildAfrica Symbol in m_Symbols)
        {
            Symbol.MoveOn(_Index);
        }
    }

    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach(CSymbolWildAfrica Symbol in m_Symbols)
        {
            if(Symbol.GetSymbolType() == ESymbolTypeWildAfrica.ST_SCATTER)
            {
                // A scatter at index 50 with _RandomizeMoveIndex 3 gives a candidate of 3. It is
                // returned plus one only if it lies from 0 to SymbolsCount - 1; otherwise later
                // scatters are tried, and finally the input comes back unchanged.
                int NewIndex = Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if(NewIndex>=0 && NewIndex< CSlotMachineBase.SymbolsCount)
                {
                    return NewIndex + 1;
                }
            }
        }
        return _RandomizeMoveIndex;
    }

    public void FillDatainReel()
    {
        // Searches the active symbols anywhere under the parent, and the first Prefix match wins.
        // The match is written to BaseSymbols[i], so BaseSymbols must be at least as long as
        // PrefixSymbols.
        CSymbolWildAfrica[] AllSymbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolWildAfrica>();
        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolWildAfrica CurrentSymbol = null;
            for (int j = 0; j < AllSymbols.Length; j++)
            {
                if (AllSymbols[j].Prefix == PrefixSymbols[i])
                {
                    CurrentSymbol = AllSymbols[j];
                    break;
                }
            }
            if (CurrentSymbol != null)
            {
                BaseSymbols[i] = CurrentSymbol;
            }
            else
            {
                // A missing prefix leaves BaseSymbols[i] as it was and only logs the error.
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }
        }
    }
}
