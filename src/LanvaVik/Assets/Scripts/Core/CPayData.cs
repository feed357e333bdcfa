/*
 * One pay-table entry: Cost is paid for Count matching symbols.
 */
using UnityEngine;

[System.Serializable]
public class CPayData
{
	public int Count;
	public int Cost;
}
