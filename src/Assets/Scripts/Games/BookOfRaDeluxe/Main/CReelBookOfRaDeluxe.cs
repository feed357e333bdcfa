/*
 * Builds one Book of Ra Deluxe reel from copies of its base symbols, laid out with the machine's
 * cell size, and passes every spin command on to each symbol on it.
 */
using UnityEngine;

public class CReelBookOfRaDeluxe : MonoBehaviour
{
	public CSymbolBookOfRaDeluxe[] BaseSymbols;
	private CSlotMachineBookOfRaDeluxe m_SlotMachine;

	[HideInInspector]
	public CSymbolBookOfRaDeluxe[] m_Symbols;

	int SymbolShiftedOnMove = 44;

	public void Init(CSlotMachineBookOfRaDeluxe _SlotMachine, int _ReelIndex)
	{
		m_SlotMachine = _SlotMachine;

		Vector2 symbolSize = m_SlotMachine.GetCellSize();

		int reelCount = m_SlotMachine.GetReelsCount();

		// Integer division centers the reels: with 5 reels, reelCount/2 = 2, so reel 0 sits at -2
		// cells and reel 4 at +2.
		transform.position = new Vector3((_ReelIndex - reelCount / 2) * symbolSize.x,
		                                  transform.position.y,
		                                  transform.position.z);

		int totalSymbolCount = BaseSymbols.GetLength(0);
		// With 5 symbols, startIndex is -2: the symbols sit from -2 to +2 cells, and each gets
		// bounds of 3 cells and -2 cells.
		int startIndex = -totalSymbolCount / 2;

		m_Symbols = new CSymbolBookOfRaDeluxe[totalSymbolCount];

		for(int i = 0; i < totalSymbolCount; i++)
		{
			CSymbolBookOfRaDeluxe sbl = Instantiate(BaseSymbols[i]);
			sbl.Init(m_SlotMachine,
			              _ReelIndex,
			              symbolSize.y * (totalSymbolCount + startIndex),
			              symbolSize.y * startIndex);

			sbl.SetPosition(new Vector2(transform.position.x, (i + startIndex) * symbolSize.y));

			sbl.GetComponent<Transform>().SetParent(transform);
			m_Symbols[i] = sbl;
		}
	}

	public int StartSpin(float _MaxSpinTime,
	                      float _ScrollSpeed,
	                      float _SpinDelay,
	                      int _RandomIndex)
	{
		foreach(CSymbolBookOfRaDeluxe item in m_Symbols)
		{
			item.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
		}

		// Returns the number of symbols on the reel.
		return m_Symbols.Length;
	}

	public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
	{
		foreach(CSymbolBookOfRaDeluxe item in m_Symbols)
		{
			item.СontinueSpin(_ScrollTime, _ScrollSpeed);
		}
	}

	public void StopSpin()
	{
		foreach(CSymbolBookOfRaDeluxe item in m_Symbols)
		{
			item.StopSpin();
		}
	}

	public void MoveOn(int _Index)
	{
		foreach(CSymbolBookOfRaDeluxe item in m_Symbols)
		{
			item.MoveOn(_Index);
		}
	}

	public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
	{
		foreach (CSymbolBookOfRaDeluxe item in m_Symbols)
		{
			if(item.IsWild())
			{
				// Example: a wild at index 50 with random index 4 gives 50-44-4 = 2; if that falls
				// within SymbolsCount, the returned offset is 3. Otherwise the loop moves on, and
				// with no match the random index comes back unchanged.
				int scatterIndex = item.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
				if(scatterIndex >= 0 && scatterIndex < CSlotMachineBase.SymbolsCount)
				{
					return scatterIndex + 1;
				}
			}
		}
		return _RandomizeMoveIndex;
	}
}
