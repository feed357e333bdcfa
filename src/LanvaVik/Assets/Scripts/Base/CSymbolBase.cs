/*
 * Base symbol with no pay data that is neither wild nor scatter until overridden.
 */
using UnityEngine;

public class CSymbolBase : MonoBehaviour {
	
	public virtual CPayData[] GetPayData()
	{
		return null;
	}

	public virtual bool IsWild()
	{
	    return false;
	}

	public virtual bool IsScatter()
	{
	    return false;
	}
}
