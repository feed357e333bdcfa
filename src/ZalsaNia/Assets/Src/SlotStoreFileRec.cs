/*
 * Serializable record of one slot's names, spin range and line settings.
 */
using System;

[Serializable]
public class SlotStoreFileRec {
	public string Name;
	public string SceneName;	
	public int SpinRandMin = 0;
	public int SpinRandMax = 0;	public int ChanceScatterInBonus = 0;
	public int MaxLines;
}
