/*
 * Plays the Spining clip each time a 2D collision starts on this object. PlayOneShot lets rapid
 * hits overlap.
 */
using UnityEngine;

//========================================================================
public class CFortuneWheelArrow : MonoBehaviour 
{
	public AudioClip Spining;
	private AudioSource m_Audio;

	//------------------------------------------------------------------------
	void Start () 
	{
		m_Audio = GetComponent<AudioSource>();
	}

	//------------------------------------------------------------------------
	void OnCollisionEnter2D(Collision2D collision)
	{
		m_Audio.PlayOneShot(Spining);
	}
}
