/*
 * Adds a click sound to the Button on this object. Start fetches a named shared clip and
 * subscribes PlayUISound to onClick. Without a manager the clip stays null, and clicks then play
 * nothing.
 */
using UnityEngine;

#pragma warning disable 114

using UnityEngine.UI;

public class GenericUISound : MonoBehaviour 
{
	private AudioClip 			m_audioClip;
	private UnityEngine.UI.Button m_button;
	
	private void Start()
	{
		AudioManager audioManager = AudioManager.Get();
		
		if (audioManager != null)
		{
			m_audioClip = audioManager.GetSharedAudioClip("AudioBooksButtonPressDripTobehEdit");	
		}
		
		m_button = GetComponent<UnityEngine.UI.Button>();
		
		if (m_button == null)
		{
			Debug.LogError("Generic UI Sound component missing Button");
			return;
		}
		
		m_button.onClick.AddListener(PlayUISound);
	}
	
	private void PlayUISound()
	{
		AudioManager.PlaySound(m_audioClip);
	}
}
