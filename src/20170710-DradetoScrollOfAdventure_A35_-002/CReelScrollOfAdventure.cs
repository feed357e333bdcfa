/*
 * Builds one reel column. Init places the reel by its index and instantiates its symbol prefabs
 * one cell apart around the reel origin, and the spin methods pass each call on to every symbol.
 * FillDatainReel fills BaseSymbols by matching prefixes, and GetSpinOffsetWithoutScatter turns a
 * random stop into one aligned on a wild.
 */
using System;
using UnityEngine;

public class CReelScrollOfAdventure : MonoBehaviour
{
    public CSymbolScrollOfAdventure[] BaseSymbols;
    public String[] PrefixSymbols;

    [HideInInspector]
    public CSymbolScrollOfAdventure[] m_Symbols;
    /// <summary>
    /// A fixed amount subtracted from a wild's reel index in GetSpinOffsetWithoutScatter.
    /// </summary>
    private int SymbolShiftedOnMove = 44;

    private

    CSlotMachineScrollOfAdventure m_SlotMachine;

    public void Init(CSlotMachineScrollOfAdventure _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;

        //Set current Position
        Vector2 reelSize = m_SlotMachine.GetCellSize();
        int reelCountolumns = m_SlotMachine.GetReelsCount();

        // Integer division centres the reels: with 5 reels, indices 0 to 4 sit at -2 to 2 cell
        // widths.
        transform.position =  new Vector3( (_ReelIndex - reelCountolumns / 2) * reelSize.x, transform.position.y, transform.position.z);

        //Create Symbols

        int baseSymbolsCount = BaseSymbols.GetLength(0);
        // Symbols stack upward from -n/2 cells. With 10 symbols they occupy -5 to 4 cell heights,
        // and the bounds passed to Init are 5 and -5 cell heights.
        int startSlotIndex =  - baseSymbolsCount / 2;

        m_Symbols = new CSymbolScrollOfAdventure[baseSymbolsCount];

        for (int i = 0; i < baseSymbolsCount; i++)
        {
            // Each prefab is instantiated, so m_Symbols holds new instances while BaseSymbols
            // keeps the prefabs.
            CSymbolScrollOfAdventure symbol = Instantiate(BaseSymbols[i]);
            symbol.Init(m_SlotMachine, _ReelIndex, reelSize.y * (baseSymbolsCount + startSlotIndex), reelSize.y * startSlotIndex);
            symbol.SetPosition(new Vector2(transform.position.x, (i + startSlotIndex) * reelSize.y));
            symbol.transform.SetParent(transform);
            m_Symbols[i] = symbol;
        }
    }

    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (CSymbolScrollOfAdventure symbol in m_Symbols)
        {
            symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }
        // Returns how many symbols were started.
        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolScrollOfAdventure symbol in m_Symbols)
        {
            symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin()
    {
        foreach (CSymbolScrollOfAdventure symbol in m_Symbols)
        {
            symbol.StopSpin();
        }
    }

    public void MoveOn(int _Index)
    {
        foreach (CSymbolScrollOfAdventure symbol in m_Symbols)
        {
            symbol.MoveOn(_Index);
        }
    }

    /// <summary>
    /// Uses the first wild whose shifted index falls in 0..SymbolsCount-1 and returns that index
    /// one-based; otherwise it returns the random index unchanged. Example: a wild at index 50 with
    /// random index 3 gives 3, returned as 4 if SymbolsCount is above 3.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (CSymbolScrollOfAdventure symbol in m_Symbols)
        {
            if (symbol.GetSymbolType() == ESymbolTypeScrollOfAdventure.ST_WILD)
            {
                int indexInSpin = symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;

                if (indexInSpin >= 0 && indexInSpin < CSlotMachineBase.SymbolsCount)
                {
                    return indexInSpin + 1; //+1 Because reel start from 1
                }
            }
        }

        return _RandomizeMoveIndex;
    }

    /// <summary>
    /// Searches every symbol under the reel's parent, takes the first prefix match and writes it to
    /// the same index in BaseSymbols. A missing prefix logs an error and leaves that slot
    /// unchanged. BaseSymbols must be at least as long as PrefixSymbols.
    /// </summary>
    public void FillDatainReel()
    {
        CSymbolScrollOfAdventure[] TmpSymbols = this.gameObject.transform.parent.GetComponentsInChildren<CSymbolScrollOfAdventure>();

        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolScrollOfAdventure TmpSymbol = null;
            for (int j = 0; j < TmpSymbols.Length; j++)
            {
                if (TmpSymbols[j].Prefix == PrefixSymbols[i])
                {
                    TmpSymbol = TmpSymbols[j];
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

        return;
    }
}
