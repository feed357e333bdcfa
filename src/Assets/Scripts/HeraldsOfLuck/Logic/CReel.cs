/*
 * Builds one reel column from symbol prefabs and passes spin commands to each of its symbols. Init
 * places the reel horizontally by its index and stacks the instances vertically around zero,
 * giving each symbol the wrap bounds it scrolls between. FillDatainReel replaces BaseSymbols
 * entries by matching prefixes, so it affects what is built only if called before Init.
 */
using UnityEngine;

public class CReelHeraldsOfLuck : MonoBehaviour
{
	public CSymbolHeraldsOfLuck [] BaseSymbols;
	public string [] PrefixSymbols;

	// Index of symbol which has shifted on one cell height while spinning.
	private int SymbolShiftedOnMove = 44;
	[HideInInspector]
	public CSymbolHeraldsOfLuck [] m_Symbols;

	private CSlotMachineHeraldsOfLuck m_SlotMachine;
	
	public void Init(CSlotMachineHeraldsOfLuck _SlotMachine, int _ReelIndex)
	{
		m_SlotMachine = _SlotMachine;

		Vector2 CellSize = m_SlotMachine.GetCellSize();
	
		int ReelsCount = m_SlotMachine.GetReelsCount();
		// Integer division centres the reels; with 5 reels, 5/2 is 2, so index 0 sits at -2 cells
		// and index 4 at +2.
		transform.position = new Vector3((_ReelIndex - ReelsCount / 2) * CellSize.x, transform.position.y, transform.position.z);

		int SymbolsCount = BaseSymbols.GetLength(0);
		// With 10 symbols the first cell is -5, so symbols fill cells -5 to 4, with the wrap start
		// at 5 cells and the finish at -5 cells.
		int ReelFirstCellY = -SymbolsCount / 2;
		m_Symbols = new CSymbolHeraldsOfLuck[SymbolsCount];

		for (int i = 0; i < SymbolsCount; ++i)
		{
			CSymbolHeraldsOfLuck Symbol = Instantiate(BaseSymbols[i]);
			Symbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolsCount + ReelFirstCellY), CellSize.y * ReelFirstCellY);
			Symbol.SetPosition(new Vector2(transform.position.x, (i + ReelFirstCellY) * CellSize.y));
			Symbol.GetComponent<Transform>().SetParent(transform);
			m_Symbols[i] = Symbol;
		}
	}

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

	// If the reel has scatter symbol on the generated position, we must decrease the order on one position because as soon as the scatter symbol is on the board, the reel will be stoped and scatter won't be shown.
	public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
	{
		foreach (var Symbol in m_Symbols)
		{
			if (Symbol.GetSymbolType() == ESymbolTypeHeraldsOfLuck.ST_SCATTER)
			{
				int offset = Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
				if (offset >= 0 && offset < CSlotMachineBase.SymbolsCount)
				{
					return offset + 1;
				}
			}
		}
		return _RandomizeMoveIndex;
	}

	public void FillDatainReel()
	{
		// Searches every symbol under the reel's parent, and the first one with a matching prefix
		// fills slot i; an unmatched prefix leaves that slot as it was and logs an error.
		CSymbolHeraldsOfLuck[] BaseInReelSymbol = gameObject.transform.parent.GetComponentsInChildren<CSymbolHeraldsOfLuck>();

		for (int i = 0; i < PrefixSymbols.Length; i++)
		{
			CSymbolHeraldsOfLuck SymbolInReel = null;
			for (int j = 0; j < BaseInReelSymbol.Length; j++)
			{
				if (BaseInReelSymbol[j].Prefix == PrefixSymbols[i])
				{
					SymbolInReel = BaseInReelSymbol[j];
					break;
				}
			}

			if (SymbolInReel != null)
			{
				BaseSymbols[i] = SymbolInReel;
			}
			else
			{
				Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
			}
		}
	}
}
