/// <summary>
/// Plain holder pairing a symbol with its reel index and symbol index, set by the constructor.
/// </summary>
public class CSymbolSlot13WithPos
{
    public CSymbolSlot13 Symbol;    
    public int ReelIndex;
    public int SymbolIndex;

    public CSymbolSlot13WithPos(CSymbolSlot13 ASymbol, int AReelIndex, int ASymbolIndex)
    {
        this.Symbol = ASymbol;        
        this.ReelIndex = AReelIndex;
        this.SymbolIndex = ASymbolIndex;
    }
}
