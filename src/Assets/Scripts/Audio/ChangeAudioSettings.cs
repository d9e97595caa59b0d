/*
 * Backs an SFX or music volume slider. Start copies the current AudioManager level into the
 * slider. The setters write a new level to both AudioManager and PlayerInfo, so it takes effect
 * now and is stored there.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeAudioSettings : MonoBehaviour
{
	public enum SliderType
	{
		SFX,
		Music
	}
	
	
	public AudioClip 			m_setVolumeNoise;
	public SliderType 			m_sliderType;

	// Use this for initialization
	public void Start() 
	{
		AudioManager audioManager = AudioManager.Get();
		
		Slider slider = GetComponent<Slider>();
		
		if (slider != null)
		{
			if (m_sliderType == SliderType.SFX)
			{
				slider.value = audioManager.sfxVolume;
			}
			else if (m_sliderType == SliderType.Music)
			{
				slider.value = audioManager.musicVolume;
			}
		}
	}
	
	public void SetSFXVolume(float volume)
	{
		AudioManager.Get().sfxVolume 		= volume;
		PlayerInfo.Get().sfxVolume 			= volume;
	}
	
	public void PlayTestNoise()
	{
		Slider slider = GetComponent<Slider>();
		
		// Plays at the slider's raw value instead of passing it through AudioManager's volume
		// scaling.
		AudioSource.PlayClipAtPoint(m_setVolumeNoise, Camera.main.transform.position, slider.value);
	}
	
	public void SetMusicVolume(float volume)
	{
		AudioManager.Get().musicVolume 		= volume;
		PlayerInfo.Get().musicVolume 		= volume;
	}
}
