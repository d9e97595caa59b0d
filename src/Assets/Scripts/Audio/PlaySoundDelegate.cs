/*
 * Exposes a parameterless method that plays m_audioClip at m_volume through AudioManager.
 */
using UnityEngine;

public class PlaySoundDelegate : MonoBehaviour 
{
	public AudioClip m_audioClip;
	public float m_volume = 1f;
	
	public void PlaySound()
	{
		AudioManager.PlaySound(m_audioClip, m_volume);
	}
}
