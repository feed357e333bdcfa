/*
 * Builds one reel column from symbol prefabs, positions it by reel index and passes each spin
 * command on to every symbol it owns. Init must run before the spin methods, because it creates
 * m_Symbols. FillDatainReel can fill BaseSymbols by matching prefix strings among the symbols
 * under the reel's parent.
 */
using UnityEngine;

public class CReelBookOfEgypt : MonoBehaviour
{
	public CSymbolBookOfEgypt[] BaseSymbols;
	public string[] PrefixSymbols;
	CSlotMachineBookOfEgypt m_SlotMachine;
	[HideInInspector]
	public CSymbolBookOfEgypt[] m_Symbols;

	/// <summary>
	/// Cell shift subtracted in GetSpinOffsetWithoutScatter before a wild's reel index is tested.
	/// </summary>
	int SymbolShiftedOnMove = 44;

	public void Init (CSlotMachineBookOfEgypt _SlotMachine, int _ReelIndex)
	{
		m_SlotMachine = _SlotMachine;
		Vector2 cellSize = m_SlotMachine.GetCellSize();
		int reelsCount = m_SlotMachine.GetReelsCount();
		// Centres the reels around the middle one: with 5 reels, index 0 sits 2 cells left of
		// centre and index 4 sits 2 cells right, because of integer division.
		transform.position = new Vector3((_ReelIndex - reelsCount / 2) * cellSize.x, transform.position.y, transform.position.z);

		int cells = BaseSymbols.GetLength(0);
		// With 6 symbols, top is -3, so the symbols start at cells -3 to 2, and each gets a wrap
		// range from 3 cells (start) down to -3 cells (finish).
		int top = -cells / 2;

		m_Symbols = new CSymbolBookOfEgypt[cells];
		for (int i = 0; i < cells; i++)
		{
			CSymbolBookOfEgypt symbol = Instantiate(BaseSymbols[i]);
			symbol.Init(m_SlotMachine, _ReelIndex, cellSize.y * (cells + top), cellSize.y * top);
			symbol.SetPosition(new Vector2(transform.position.x, (i + top) * cellSize.y));
			symbol.GetComponent<Transform>().SetParent(transform);
			m_Symbols[i] = symbol;
		}
	}

	/// <summary>
	/// Starts every symbol with the same parameters and returns how many symbols were started.
	/// </summary>
	public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
	{
		foreach (var symbol in m_Symbols)
		{
			symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
		}

		return m_Symbols.Length;
	}

	public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
	{
		foreach (var symbol in m_Symbols)
			symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
	}

	public void StopSpin()
	{
		foreach (var symbol in m_Symbols)
		{
			symbol.StopSpin();
		}
	}

	public void MoveOn(int _Index)
	{
		foreach (var symbol in m_Symbols)
		{
            symbol.MoveOn(_Index);
		}
	}
    
	/// <summary>
	/// Returns one more than the first wild's offset that falls inside 0 to SymbolsCount - 1. If no
	/// wild qualifies, the given random index is returned unchanged.
	/// </summary>
	public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
	{
		foreach(var symbol in m_Symbols)
		{
            if(symbol.GetSymbolType() == ESymbolTypeBookOfEgypt.ST_WILD)
            {
				
				var offset = symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
				if (offset >= 0 && offset < CSlotMachineBase.SymbolsCount)
				{
                    return offset + 1;
				}
            }
		}

        return _RandomizeMoveIndex;
	}

    
    /// <summary>
    /// For each prefix, takes the first symbol under the parent with an equal Prefix; a prefix with
    /// no match is logged and leaves that BaseSymbols slot as it was.
    /// </summary>
    public void FillDatainReel()
    {
        var gobs = gameObject.transform.parent.GetComponentsInChildren<CSymbolBookOfEgypt>();

        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolBookOfEgypt symbol = null;
            for (int j = 0; j < gobs.Length; j++)
            {
                if (gobs[j].Prefix == PrefixSymbols[i])
                {
                    symbol = gobs[j];
                    break;
                }
            }

            if (symbol != null)
            {
                BaseSymbols[i] = symbol;
            }
            else
            {
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i] );
            }

        }


    }
}
