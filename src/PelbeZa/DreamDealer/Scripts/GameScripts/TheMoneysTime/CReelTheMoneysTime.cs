/*
 * Builds one reel column from the BaseSymbols templates and passes spin commands on to every
 * symbol in it. Init places the reel horizontally, centred on the middle reel, then instantiates
 * one symbol per template and stacks the symbols one cell apart, starting at the bottom bound,
 * under the reel. FillDatainReel can refill BaseSymbols by matching PrefixSymbols against symbols
 * under the reel's parent.
 */
using UnityEngine;

public class CReelTheMoneysTime : MonoBehaviour
{
	public CSymbolTheMoneysTime[]		BaseSymbols;
	
	public string[]						PrefixSymbols;
	
	private CSlotMachineTheMoneysTime	m_SlotMachine;
	[HideInInspector]
	public CSymbolTheMoneysTime[]		m_Symbols;

	private int							SymbolShiftedOnMove = 44;

	public void Init(CSlotMachineTheMoneysTime _SlotMachine, int _ReelIndex)
	{
		m_SlotMachine = _SlotMachine;
		Vector2 cellSize = m_SlotMachine.GetCellSize();
		int reelsCount = m_SlotMachine.GetReelsCount();
		// Uses integer division: with 5 reels, index 0 sits at (0 - 2) × width and index 2 at the
		// centre.
		transform.position = new Vector3((_ReelIndex - reelsCount / 2) * cellSize.x, transform.position.y,	transform.position.z);
		
		int symbolCount = BaseSymbols.GetLength(0);
		// For example, 7 symbols give bottom = -3. The symbols then sit at -3 to 3 cells, with
		// wrap bounds at 4 cells and -3 cells.
		int bottom = -symbolCount / 2;
		m_Symbols = new CSymbolTheMoneysTime[symbolCount];
		
		for (int i = 0; i < symbolCount; i++)
		{
			CSymbolTheMoneysTime symbol = Instantiate(BaseSymbols[i]) as CSymbolTheMoneysTime;
			symbol.Init(m_SlotMachine, _ReelIndex, cellSize.y * (symbolCount + bottom), cellSize.y * bottom);
			symbol.SetPosition(new Vector2(transform.position.x, (i + bottom) * cellSize.y));
			symbol.GetComponent<Transform>().SetParent(transform);
			m_Symbols[i] = symbol;
		}
	}

	public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
	{
		foreach (CSymbolTheMoneysTime symbol in m_Symbols)
		symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
		
		// Returns how many symbols were started.
		return m_Symbols.Length;
	}
	
	public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
	{
		foreach (CSymbolTheMoneysTime symbol in m_Symbols)
		symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
	}

	public void StopSpin() {
		foreach (CSymbolTheMoneysTime symbol in m_Symbols)
		symbol.StopSpin();
	}

	public void MoveOn(int _Index) {
		foreach (CSymbolTheMoneysTime symbol in m_Symbols) {
			symbol.MoveOn(_Index);
		}
	}

	public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
	{
		foreach (CSymbolTheMoneysTime symbol in m_Symbols)
		{
			if (symbol.GetSymbolType() == ESymbolTypeTheMoneysTime.ST_SCATTER)
			{
				// Subtracts the fixed shift of 44 and the given index from the scatter's reel
				// index. The first scatter whose result falls in 0 to SymbolsCount-1 returns that
				// result + 1. Otherwise the given index comes back unchanged.
				int newOffset = symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
				
				if (newOffset >= 0 && newOffset < CSlotMachineBase.SymbolsCount)
					return newOffset + 1;
			}
		}
		
		return _RandomizeMoveIndex;
	}

	public void FillDatainReel() {

		CSymbolTheMoneysTime[] allSymbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolTheMoneysTime>();
		for (int i = 0; i < PrefixSymbols.Length; i++) {
			CSymbolTheMoneysTime reelSymbol = null;

			for (int y = 0; y < allSymbols.Length; y++) {
				if (allSymbols[y].Prefix == PrefixSymbols[i]) {
					reelSymbol = allSymbols[y];
					break;
				}
			}


			if (reelSymbol != null) {
				// Writes BaseSymbols in prefix order, so BaseSymbols needs at least as many
				// entries as PrefixSymbols. An unmatched prefix keeps the old entry and logs an
				// error.
				BaseSymbols[i] = reelSymbol;
			} else {
				Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
			}
		}
	}
}
