/*
 * Lays out one reel as a vertical column of symbol clones and forwards every spin command to each
 * of them. Init places the reel horizontally by its index around the centre and instantiates one
 * clone per base symbol, stacked by cell height with a shared wrap-around range. FillDatainReel
 * rebinds BaseSymbols by prefix from objects under the reel's parent, so it only affects clones
 * made by a later Init.
 */
using UnityEngine;

public class CReelJuiceFruits : MonoBehaviour
{
    public CSymbolJuiceFruits[] BaseSymbols;
    public string[] PrefixSymbols;

    CSlotMachineJuiceFruits m_SlotMachine;
    /// <summary>
    /// Offset subtracted when a scatter's index on the reel is turned into a spin offset.
    /// </summary>
    int SymbolShiftedOnMove = 44;

    [HideInInspector]
    public CSymbolJuiceFruits[] m_Symbols;

    public void Init(CSlotMachineJuiceFruits _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;
        Vector2 CellSize = m_SlotMachine.GetCellSize();


        int SlotMarhineReelCount = m_SlotMachine.GetReelsCount();
        // Integer division centres the reels: with 5 reels, index 0 sits at -2 cell widths and
        // index 4 at +2.
        transform.position = new Vector3((_ReelIndex - SlotMarhineReelCount/2) * CellSize.x, transform.position.y, transform.position.z);
    
        int SymbolsCount = BaseSymbols.GetLength(0);
        // With 5 symbols, IndexOffset is -2, so clones sit at -2…2 cells and wrap between start
        // 3*cell and finish -2*cell; that range of 5 cells keeps the spacing intact across wraps.
        int IndexOffset = -SymbolsCount / 2;

        m_Symbols = new CSymbolJuiceFruits[SymbolsCount];
        for (int i = 0; i < SymbolsCount; ++i)
        {
            CSymbolJuiceFruits NewSymbol = (CSymbolJuiceFruits)Instantiate(BaseSymbols[i]);
            NewSymbol.Init(m_SlotMachine, _ReelIndex, CellSize.y* (SymbolsCount + IndexOffset), CellSize.y * IndexOffset);
            NewSymbol.SetPosition(new Vector2(transform.position.x, (i + IndexOffset) * CellSize.y));
                
            NewSymbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[i] = NewSymbol;
        }
    }

	//--------------------------- SPIN --------------------------------
    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
	{
        foreach (CSymbolJuiceFruits Symbol in m_Symbols)
        {
            Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }

        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolJuiceFruits Symbol in m_Symbols)
        {
            Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

	public void StopSpin()
	{
        foreach (CSymbolJuiceFruits Symbol in m_Symbols)
        {
            Symbol.StopSpin();
        }
    }


    public void MoveOn(int _Index)
    {
        foreach (CSymbolJuiceFruits Symbol in m_Symbols)
        {
            Symbol.MoveOn(_Index);
        }
    }

    /// <summary>
    /// Returns one more than the first scatter's index minus SymbolShiftedOnMove and the random
    /// offset, if that lies in [0, SymbolsCount). For example, index 50 with offset 3 gives 3, so
    /// it returns 4. If no scatter qualifies, the random offset is returned unchanged.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (CSymbolJuiceFruits Symbol in m_Symbols)
        {
            if(Symbol.GetSymbolType() == ESymbolTypeJuiceFruits.ST_SCATTER)
            {
                int NewOffset = Symbol.GetIndexOnReel() - SymbolShiftedOnMove- _RandomizeMoveIndex;
                if(NewOffset>=0 && NewOffset< CSlotMachineBase.SymbolsCount)
                {
                    return NewOffset+1;
                }
            }
        }
        return _RandomizeMoveIndex;
    }
    public void FillDatainReel()
    {
        // Takes the first symbol under the parent whose Prefix matches. Unmatched entries keep
        // their old BaseSymbols value and log an error. BaseSymbols must be at least as long as
        // PrefixSymbols.
        CSymbolJuiceFruits[] Cashesymbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolJuiceFruits>();
        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolJuiceFruits Symbol = null;
            for (int j = 0; j < Cashesymbols.Length; j++)
            {
                if (Cashesymbols[j].Prefix == PrefixSymbols[i])
                {
                    Symbol = Cashesymbols[j];
                    break;
                }
            }
            if (Symbol != null)
            {
                BaseSymbols[i] = Symbol;
            }
            else
            {
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }
        }

    }
}
