/*
 * Builds one reel column of symbols and passes spin commands on to all of them. Init places the
 * reel by its index, instantiates each prefab from BaseSymbols and gives every symbol the same
 * start and finish heights. StartSpin, СontinueSpin, StopSpin and MoveOn then forward straight to
 * each symbol.
 */
using UnityEngine;
using UnityEngine.UI;

public class CReelFruitsAndStars : MonoBehaviour
{
    public CSymbolFruitsAndStars[] BaseSymbols;
    public string[] PrefixSymbols;

	private CSlotMachineFruitsAndStars m_SlotMachine;
	private CSymbolFruitsAndStars[] m_Symbols;
	private int SymbolShiftedOnMove = 44;

	public void Init(CSlotMachineFruitsAndStars _SlotMachine, int _ReelIndex)
	{
		m_SlotMachine = _SlotMachine;

		Vector2 cellSize = m_SlotMachine.GetCellSize();
		int reelsCount = m_SlotMachine.GetReelsCount();
		// Integer division centres the reels on index reelsCount/2: with 5 reels, indices 0 to 4
		// sit at -2 to 2 cell widths.
		transform.position = new Vector3((_ReelIndex - reelsCount / 2) * cellSize.x, transform.position.y, transform.position.z);
		int symbolsData = BaseSymbols.GetLength(0);
		// With 7 symbols, shift is -3: symbols start at -3 to 3 cells, and each one receives start
		// and finish heights of 4 and -3 cells, which are 7 cells apart.
		int shift = -symbolsData / 2;
		m_Symbols = new CSymbolFruitsAndStars[symbolsData];
		for (int i = 0; i < symbolsData; i++)
		{
			CSymbolFruitsAndStars symbolAsset = Instantiate(BaseSymbols[i]);
			symbolAsset.Init(m_SlotMachine, _ReelIndex, cellSize.y * (symbolsData + shift), cellSize.y * shift);
			symbolAsset.SetPosition(new Vector2(transform.position.x, (i + shift) * cellSize.y));
			symbolAsset.GetComponent<Transform>().SetParent(transform);
			m_Symbols[i] = symbolAsset;
		}
	}
	public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
	{
		foreach (CSymbolFruitsAndStars symbol in m_Symbols)
		{
			symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
		}
		// Returns the number of symbols that were started.
		return m_Symbols.Length;
	}
	public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
	{
		foreach (CSymbolFruitsAndStars symbol in m_Symbols)
		{
			symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
		}
	}
	public void StopSpin()
	{
		foreach (CSymbolFruitsAndStars symbol in m_Symbols)
		{
			symbol.StopSpin();
		}
	}
	public void MoveOn(int _Index)
	{
		foreach (CSymbolFruitsAndStars symbol in m_Symbols)
		{
			symbol.MoveOn(_Index);
		}
	}
	public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
	{
		foreach (CSymbolFruitsAndStars symbol in m_Symbols)
		{
			if (symbol.GetSymbolType() == ESymbolTypeFruitsAndStars.ST_SCATTER)
			{
				// For the first scatter whose row, less SymbolShiftedOnMove and
				// _RandomizeMoveIndex, falls in [0, SymbolsCount), returns that value plus one.
				// For example, with SymbolsCount 3, row 50 and offset 4 give 2, so the result is
				// 3. Otherwise _RandomizeMoveIndex comes back unchanged.
				int middleIndex = symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
				if (middleIndex >= 0 && middleIndex < CSlotMachineFruitsAndStars.SymbolsCount)
				{
					return middleIndex + 1;
				}
			}
		}
		return _RandomizeMoveIndex;
	}

    public void FillDatainReel()
    {

        // Searches every symbol under the reel's parent; the first one with a matching Prefix
        // fills BaseSymbols at the same index, so BaseSymbols must be at least as long as
        // PrefixSymbols. A missing prefix logs an error and leaves that slot as it was.
        CSymbolFruitsAndStars[] objects = gameObject.transform.parent.GetComponentsInChildren<CSymbolFruitsAndStars>();

        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolFruitsAndStars item = null;

            for (int j = 0; j < objects.Length; j++)
            {
                if (objects[j].Prefix == PrefixSymbols[i])
                {
                    item = objects[j];
                    break;
                }
            }

            if (item != null)
            {
                BaseSymbols[i] = item;
            }
            else
            {
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }
        }
    }
}
