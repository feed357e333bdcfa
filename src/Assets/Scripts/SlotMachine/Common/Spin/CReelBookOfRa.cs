/*
 * Lays out one reel column and forwards spin commands to each of its symbols, which then move
 * themselves. Init places the column and clones BaseSymbols into a vertical stack, and
 * FillDatainReel can first replace BaseSymbols entries by looking symbols up by prefix.
 */
using UnityEngine;

public class CReelBookOfRa : MonoBehaviour 
{
	public CSymbolBookOfRa[] BaseSymbols;
	public string[] PrefixSymbols;
	private CSlotMachineBookOfRa m_SlotMachine;

	[HideInInspector]
	public CSymbolBookOfRa[] m_Symbols;
	
	int SymbolShiftedOnMove = 44;

	public void Init(CSlotMachineBookOfRa _SlotMachine, int _ReelIndex)
	{
		m_SlotMachine = _SlotMachine;

		Vector2 symbolSize = m_SlotMachine.GetCellSize();

		int reelCount = m_SlotMachine.GetReelsCount();

		// Centres the columns around x = 0 using integer division: with 5 reels, indices 0 to 4
		// map to -2 to 2 cell widths.
		transform.position = new Vector3((_ReelIndex - reelCount / 2) * symbolSize.x, 
		                                  transform.position.y, 
		                                  transform.position.z);

		// Symbols are stacked from startIndex upward, one cell apart, and the wrap bounds span
		// exactly totalSymbolCount cells. For 10 symbols the positions run from -5h to 4h, and the
		// wrap goes from 5h down to -5h.
		int totalSymbolCount = BaseSymbols.GetLength(0);
		int startIndex = -totalSymbolCount / 2;

		m_Symbols = new CSymbolBookOfRa[totalSymbolCount];

		for(int i = 0; i < totalSymbolCount; i++)
		{
			CSymbolBookOfRa sbl = Instantiate(BaseSymbols[i]);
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
		foreach(CSymbolBookOfRa item in m_Symbols)
		{
			item.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
		}

		return m_Symbols.Length;
	}

	public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
	{
		foreach(CSymbolBookOfRa item in m_Symbols)
		{
			item.СontinueSpin(_ScrollTime, _ScrollSpeed);
		}
	}

	public void StopSpin()
	{
		foreach(CSymbolBookOfRa item in m_Symbols)
		{
			item.StopSpin();
		}
	}
	
	public void MoveOn(int _Index)
	{
		foreach(CSymbolBookOfRa item in m_Symbols)
		{
			item.MoveOn(_Index);
		}
	}
	
	/// <summary>
	/// Looks for a wild symbol whose reel index, less the fixed shift and the requested move, falls
	/// within 0 to SymbolsCount - 1. The first such symbol in array order yields that index plus
	/// one; otherwise the request is returned unchanged.
	/// </summary>
	public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
	{
		foreach (CSymbolBookOfRa item in m_Symbols)
		{
			if(item.IsWild())
			{
				int scatterIndex = item.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
				if(scatterIndex >= 0 && scatterIndex < CSlotMachineBase.SymbolsCount)
				{
					return scatterIndex + 1;
				}
			}
		}
		return _RandomizeMoveIndex;
	}

	/// <summary>
	/// Resolves each prefix against all symbols under the reel's parent, and the first match wins.
	/// BaseSymbols needs at least as many entries as PrefixSymbols; an unmatched entry keeps its
	/// previous value after an error is logged.
	/// </summary>
	public void FillDatainReel()
	{
		CSymbolBookOfRa[] sechedSymbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolBookOfRa>();
		for(int i =0; i<PrefixSymbols.Length; i++)
		{
			CSymbolBookOfRa foundedSymbol = null;
			for(int j = 0; j < sechedSymbols.Length; j++)
			{
				if(sechedSymbols[j].Prefix == PrefixSymbols[i])
				{
					foundedSymbol = sechedSymbols[j];
					break;
				}
			}

			if(foundedSymbol !=  null)
			{
				BaseSymbols[i] = foundedSymbol;
			}
			else
			{
				Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
			}
		}
	}
}
