/*
 * Base risk game whose virtual hooks return zero or do nothing until overridden.
 */
using UnityEngine;

public class CRiskGameBase : MonoBehaviour
{
	public virtual float GetOpeningCardTime()
	{
		return 0f;
	}

	public virtual void OnCardOpened(ECardType _SeceldetCardType)
	{
	}

	public virtual void OnCardSelected()
	{
	}
}
