/*
 * Symbol ids: ST_1 is 0, so ST_WILD is 11 and ST_SCATTER is 12.
 */
using UnityEngine;

public enum ESymbolTypeDragonsDeep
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
	ST_10, 
	ST_11,
	ST_WILD,
	ST_SCATTER,
}
