/*
 * Serializable pairing of a card type with its sprite, for Inspector editing.
 */
using UnityEngine;

[System.Serializable]
public class CCardData
{
	public ECardType m_Type;
	public Sprite m_Sprite;
}
