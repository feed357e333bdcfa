/*
 * Symbol ids, where ST_WILD is 9, plus enums for bonus steps, card values, risk results, win
 * kinds, pay-line direction and effect modes.
 */
using UnityEngine;

public enum ESymbolTypeBookOfRaDeluxe
{
	ST_INVALID = -1,
	ST_1,
	ST_2,
	ST_3,
	ST_4,
	ST_5,
	ST_6,
	ST_7,
	ST_8,
	ST_9,
	ST_WILD,
}

public enum EBonusGameType
{
	BGT_StartBonu	 = 0,
	BGT_MoreBonus	 = 1,
	BGT_FinishBonus	 = 2,
	BGT_StartRisk	 = 3
};

/// <summary>
/// Values climb from CT_2 at 0 to CT_A at 12, then CT_Joker at 13.
/// </summary>
public enum ECardType
{
	CT_2	= 0,
	CT_3	= 1,
	CT_4	= 2,
	CT_5	= 3,
	CT_6	= 4,
	CT_7	= 5,
	CT_8	= 6,
	CT_9	= 7,
	CT_10	= 8,
	CT_J	= 9,
	CT_Q	= 10,
	CT_K	= 11,
	CT_A	= 12,
	CT_Joker= 13
};

public enum ERiskResult
{
    RR_Won      = 0,
    RR_Lost     = 1,
    RR_DeadHeat = 2
};

public enum EWonType
{
    WT_BASE     		= 0,
   	WT_EXTRA    		= 1,
   	WT_SCATTER  		= 2,
   	WT_BONUS   			= 3,
};

public enum ECheckPayLinesType
{
	LeftToRight 		= 0,
	RightToLeft 		= 1,
};

public enum EEffectType
{
    ET_Normal   = 0,
    ET_WithoutDark = 1,
    ET_Grayscale = 2,
    ET_Max      = 3,
};
