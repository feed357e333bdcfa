/*
 * Base slot machine class holding static layout constants and virtual hooks. By default, the hooks
 * return zero, false or do nothing.
 */
using UnityEngine;

public class CSlotMachineBase : MonoBehaviour
{
	public static  float DisplayAspect          = 1.6f;                         // фиксированный аспект экрана кастомер-девелопментального дисплея
	public static  string AntiCheatCryptoKey    = "ANTI_CHEAT_CRYPTO_KEY";

	public static  int DefaultLinesCount        = 15;
	public static  int ReelsCount               = 5;
	/// <summary>
	/// CSymbolKefa sizes its visible band from this value: with 3, symbols stay rendered within two
	/// cells above or below y 0.
	/// </summary>
	public static  int SymbolsCount             = 3;

	/// <summary>
	/// Returns Vector2.zero unless a derived machine overrides it.
	/// </summary>
	public virtual Vector2 CoordToPos(Vector2 _Coord)
	{
	    return Vector2.zero;
	}

	public virtual float GetLeftLabelPositionYOffset(int _SymbolIndex)
	{
		return 0f;
	}

	public virtual float GetRightLabelPositionYOffset(int _SymbolIndex)
	{
		return 0f;
	}

	//------------------------------------------------------------------------------------------------------------------

	public virtual bool IsBonusGameActive()
	{
		// Reports no active bonus game unless a derived machine overrides it.
		return false;
	}

	//------------------------------------------------------------------------------------------------------------------

	public virtual void OnTournamentTimeFinushed()
	{

	}
	
	//------------------------------------------------------------------------------------------------------------------

	public virtual void SavePlayerStates()
	{

	}

	//------------------------------------------------------------------------------------------------------------------

	public virtual void ExitToLobby()
	{
		
	}
	
	//------------------------------------------------------------------------------------------------------------------

	public virtual void ExitToFreeCredits()
	{

	}
	
	//------------------------------------------------------------------------------------------------------------------

	public virtual void ExitToTournaments()
	{

	}

}
