/*
 * Builds one reel by cloning its template symbols into a vertical column centred on the reel's
 * slot, then forwards each spin command to every clone. Init must run before the spin methods
 * because it allocates m_Symbols. FillDatainReel rewrites BaseSymbols from prefix matches, so it
 * only affects the clones if it runs before Init.
 */
using UnityEngine;

public class CReelBookOfMaya : MonoBehaviour
{
	public CSymbolBookOfMaya[] BaseSymbols;
	public string[] PrefixSymbols;

	private CSlotMachineBookOfMaya m_SlotMachine;

	[HideInInspector]
	public CSymbolBookOfMaya[] m_Symbols;
	private int SymbolShiftedOnMove = 44;

	public void Init(CSlotMachineBookOfMaya _SlotMachine, int _ReelIndex)
	{
		m_SlotMachine = _SlotMachine;
		Vector2 CellSize = m_SlotMachine.GetCellSize();
		int ReelCount = m_SlotMachine.GetReelsCount();

		// Integer division centres the reels: with 5 reels, index 0 sits at -2 cells on x and
		// index 4 at +2.
		transform.position = new Vector3((_ReelIndex - ReelCount / 2) * CellSize.x, transform.position.y, transform.position.z);

		int SymbolsCount = BaseSymbols.GetLength(0);
		// With 5 template symbols ZeroOffset is -2, so clones sit at -2..+2 cells on y and Init
		// receives 3 and -2 cells as the two bounds.
		int ZeroOffset = -SymbolsCount / 2;
		m_Symbols = new CSymbolBookOfMaya[SymbolsCount];

		for (int i = 0; i < SymbolsCount; i++)
		{
			CSymbolBookOfMaya NewSymbol = (CSymbolBookOfMaya)Instantiate(BaseSymbols[i]);
			NewSymbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolsCount + ZeroOffset), CellSize.y * ZeroOffset);
			NewSymbol.SetPosition(new Vector2(transform.position.x, (i + ZeroOffset) * CellSize.y));
			NewSymbol.GetComponent<Transform>().SetParent(transform);

			m_Symbols[i] = NewSymbol;
		}
	}

	public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
	{
		foreach (CSymbolBookOfMaya Symbol in m_Symbols)
			Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);

		// The caller gets the number of symbols that were started.
		return m_Symbols.Length;
	}

	public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
	{
		foreach (CSymbolBookOfMaya Symbol in m_Symbols)
			Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
	}

	public void StopSpin()
	{
		foreach (CSymbolBookOfMaya Symbol in m_Symbols)
			Symbol.StopSpin();
	}

	public void MoveOn(int _Index)
	{
		foreach (CSymbolBookOfMaya Symbol in m_Symbols)
			Symbol.MoveOn(_Index);
	}

	public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
	{
		foreach (CSymbolBookOfMaya Symbol in m_Symbols)
			if (Symbol.GetSymbolType() == ESymbolTypeBookOfMaya.ST_WILD)
			{
				// Only the first wild whose shifted index lands in 0..SymbolsCount-1 counts. For
				// example, reel index 50 with _RandomizeMoveIndex 3 gives 3, and 4 is returned; if
				// no wild qualifies, the input comes back unchanged.
				int CurrentIndex = Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;

				if (CurrentIndex >= 0 && CurrentIndex < CSlotMachineBase.SymbolsCount)
					return CurrentIndex + 1;
			}

		return _RandomizeMoveIndex;
	}

	public void FillDatainReel()
	{
		// Searches every symbol under the parent object, not just this reel's children.
		CSymbolBookOfMaya[] S = gameObject.transform.parent.GetComponentsInChildren<CSymbolBookOfMaya>();

		for (int i = 0; i < PrefixSymbols.Length; i++)
		{
			CSymbolBookOfMaya Symbol = null;

			for (int j = 0; j < S.Length; j++)
			{
				if (S[j].Prefix == PrefixSymbols[i])
				{
					Symbol = S[j];
					break;
				}
			}

			if (Symbol != null)
			{
				// PrefixSymbols and BaseSymbols share indexes and the first prefix match wins; an
				// unmatched prefix keeps the old entry and only logs an error.
				BaseSymbols[i] = Symbol;
			}
			else
			{
				Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
			}
		}

	}
}
