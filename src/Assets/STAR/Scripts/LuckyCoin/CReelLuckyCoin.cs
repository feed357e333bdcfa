using UnityEngine;

public class CReelLuckyCoin : MonoBehaviour
{
	public CSymbolLuckyCoin[]		BaseSymbols;		// Список символов из которых комплектуется барабан
	public string[]					PrefixSymbols;		// Префиксы символов используемых в барабане
	private CSlotMachineLuckyCoin			m_SlotMachine;		//  Ссылка на автомат
	[HideInInspector]
	public CSymbolLuckyCoin[]		m_Symbols;			//  Список символов которые сейчас находятся в окне видимости барабана
	private int						SymbolShiftedOnMove = 44;  // На сколько сдвигается символ при запуске
	
	//  Инициализирует барабан
	public	void	Init( CSlotMachineLuckyCoin _SlotMachine, int _ReelIndex )
	{
		// Reels are centred by integer division: with 5 reels, indexes 0..4 sit at -2..2 cell
		// widths.
		m_SlotMachine = _SlotMachine;
		
		Vector2 CellSize = m_SlotMachine.GetCellSize();
		int ReelCount = m_SlotMachine.GetReelsCount();
		transform.position = new Vector3( (_ReelIndex - (ReelCount / 2)) * CellSize.x, transform.position.y, transform.position.z );
		
		int SymbolsCount = BaseSymbols.GetLength(0);
		// Symbols stack upward from -(count/2) cells and wrap within count cells. Example: 10
		// symbols, cell 1: they sit at -5..4 and loop from 5 down to -5.
		int CurrentSymbol = -(SymbolsCount / 2);
		m_Symbols = new CSymbolLuckyCoin[SymbolsCount];
		for( int i = 0; i < SymbolsCount; i++ )
		{
			CSymbolLuckyCoin Symbol = Instantiate( BaseSymbols[i] );
			Symbol.Init( m_SlotMachine, _ReelIndex, CellSize.y * (SymbolsCount + CurrentSymbol), CellSize.y * CurrentSymbol );
			Symbol.SetPosition( new Vector2( transform.position.x, (i + CurrentSymbol) * CellSize.y ));
			// Parented after positioning; SetParent keeps the world position.
			Symbol.GetComponent<Transform>().SetParent( transform );
			m_Symbols[i] = Symbol;
		}
	}

	//  немедленно останавливает барабан в произвольном месте
	public	int	StartSpin( float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex )
	{
		// All symbols get the same parameters so the reel moves as one. Returns how many symbols
		// were started.
		foreach( CSymbolLuckyCoin Symbol in m_Symbols )
		{
			Symbol.StartSpin( _MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex );
		}
		return m_Symbols.Length;
	}
	
	//  Корректирует длительность вращения барабана
	public	void	СontinueSpin( float _ScrollTime, float _ScrollSpeed )
	{
		foreach( CSymbolLuckyCoin Symbol in m_Symbols )
		{
			Symbol.СontinueSpin( _ScrollTime, _ScrollSpeed );
		}
	}
	
	//  Останавливает символы
	public	void	StopSpin()
	{
		foreach( CSymbolLuckyCoin Symbol in m_Symbols )
		{
			Symbol.StopSpin();
		}
	}
	
	//  перемещает каждый символ на новую позицию
	public	void	MoveOn( int _Index )
	{
		foreach( CSymbolLuckyCoin Symbol in m_Symbols )
		{
			Symbol.MoveOn( _Index );
		}
	}
	
	//  проверяет возможно ли рандомизировать смещение в барабане без разрушения выигрыша (в случае с рассыпухой этого сделать нельзя)
	public	int		GetSpinOffsetWithoutScatter( int _RandomizeMoveIndex )
	{
		foreach( CSymbolLuckyCoin Symbol in m_Symbols )
		{
			if( Symbol.GetSymbolType() == ESymbolTypeLuckyCoin.ST_SCATTER )
			{
				// The first scatter whose index, shifted by SymbolShiftedOnMove and the random
				// offset, lands inside the window sets the offset, returned 1-based. Example:
				// index 47, offset 2 gives 1, returned as 2.
				int NewIndex = Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
				//  если нашли рассыпуху и не запрещается рандомизации в другое место на барабане возвращем её смещение
				if( (NewIndex >= 0) && (NewIndex < CSlotMachineBase.SymbolsCount) )
				{
					return NewIndex + 1;
				}
			}
		}
		// With no usable scatter, the requested offset is kept.
		return _RandomizeMoveIndex;
	}
	
	//  Заполняет барабан символами
	public	void	FillDatainReel()
	{
		// Searches every symbol under the reel's parent, not only this reel.
		CSymbolLuckyCoin[] Symbols = this.gameObject.transform.parent.GetComponentsInChildren<CSymbolLuckyCoin>();
		for( int i = 0; i < PrefixSymbols.Length; i++ )
		{
			CSymbolLuckyCoin FindSymbol = null;
			for( int j = 0; j < Symbols.Length; j++ )
			{
				if( Symbols[j].Prefix == PrefixSymbols[i] )
				{
					FindSymbol = Symbols[j];
					break;
				}
			}
			
			if( FindSymbol != null )
			{
				// BaseSymbols must be at least as long as PrefixSymbols. An unmatched prefix
				// leaves its slot unchanged.
				BaseSymbols[i] = FindSymbol;
			}
			else
			{
				Debug.LogError( "Не найден символ с префиксом " + PrefixSymbols[i] );
			}
		}
	}
}
