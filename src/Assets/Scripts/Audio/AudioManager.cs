/*
 * A central sound service reached through the static Get. The first live instance claims
 * s_instance in Start, and any later instance destroys its game object while that first one is
 * alive. It holds a name-to-clip lookup, SFX and music levels loaded from PlayerInfo, one music
 * AudioSource, and looping sounds keyed by the game object that started them. One-shot sounds play
 * at the main camera scaled by the SFX volume. Looping and pitch-shifted sounds get temporary
 * objects that CleanUpAudioSource destroys once they stop. The static helpers call Get, so Start
 * must have run first.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;
 
public class AudioManager : MonoBehaviour
{
	public AudioClip[] 														m_sharedAudioClips;
	public AudioClip 														m_musicTrack;
	
	public float 															m_sfxVolume = 1f;
	public float 															m_musicVolume = 1f;
	
	private Dictionary<string, AudioClip> 									m_audioClipLookup = new Dictionary<string, AudioClip>();
	
	/// <summary>
	/// Holds only sources started with uniqueAudio set, one per owner object, so a second unique
	/// start for the same owner is ignored.
	/// </summary>
	private Dictionary<GameObject, AudioSource> 							m_currentlyPlayingAudio;
	/// <summary>
	/// Filled by PauseCurrentlyPlaying and emptied by ResumePausedAudio.
	/// </summary>
	private List<AudioSource> 												m_pausedAudio = new List<AudioSource>();
	private AudioSource 													m_musicAudioSource;

	private static AudioManager 											s_instance;

    public static AudioManager Get()
    {
        return s_instance;
    }

	public float musicVolume
	{
		set
		{
			 m_musicVolume = value;

			// The music source may not exist yet. The stored value is then used when EnableMusic
			// creates it.
			if (m_musicAudioSource != null)
			{
				m_musicAudioSource.volume = value;
			}
		}
		get
		{
			return m_musicVolume;
		}
	}
	
	public float sfxVolume
	{
		set
		{
			// Only stored here. Each sound reads it when it starts, so sources already playing
			// keep their old volume.
			m_sfxVolume  = value;	
		}
		get
		{
			return m_sfxVolume;
		}
	}
	
    // Use this for initialization
    private void Start()
    {
        // Unity's bool conversion is false for a destroyed instance, so a new manager can take
        // over after the old one is gone.
        if (s_instance)
        {
			Object.Destroy(gameObject);
			return;
        }
        s_instance = this;
		
		// load up the audio clips & make a quick lookup dictionary
		
		foreach (AudioClip audioClip in m_sharedAudioClips)
		{
			if (audioClip == null)
			{
				continue;
			}
			// Dictionary.Add throws on a duplicate name, so two shared clips with the same name
			// abort the rest of Start.
			m_audioClipLookup.Add(audioClip.name, audioClip);
		}
		
		MainMenuMusic mainMenuMusic = MainMenuMusic.Get();
		
		if (mainMenuMusic != null)
		{
			// Reuses the main-menu music source when one exists, so EnableMusic fades it in
			// instead of creating a new source.
			m_musicAudioSource = mainMenuMusic.GetComponent<AudioSource>();	
		}
		
		m_currentlyPlayingAudio = new Dictionary<GameObject, AudioSource>();
		
		
		if (m_musicTrack != null)
		{
			EnableMusic();	
		}
		
		// Runs last, so PlayerInfo's levels replace the inspector defaults and reach the music
		// source through the property setter.
		GetVolumeFromPlayerInfo();
    }
	
	public void GetVolumeFromPlayerInfo()
	{
		PlayerInfo playerInfo = PlayerInfo.Get();
		
		if (playerInfo != null)
		{
			sfxVolume = playerInfo.sfxVolume;
			musicVolume = playerInfo.musicVolume;
		}
	}
	
	public static void PlaySoundDelayed(AudioClip audioClip, float delay, float volume = 1f)
	{
		// use the AudioManager so we don't have to worry about this game object getting destroyed
		AudioManager audioManager = AudioManager.Get();
		
		// The coroutine runs on the manager, so it continues even if the caller's object is
		// destroyed. It needs a live manager.
		audioManager.StartCoroutine(audioManager.PlaySoundDelayedCoroutine(audioClip, delay, volume));
	}
	
	
	public IEnumerator PlaySoundDelayedCoroutine(AudioClip audioClip, float delay, float volume = 1f)
	{
		yield return new WaitForSeconds(delay);
		
		PlaySound(audioClip, volume);
	}
	
	public static void PlaySound(string clipName, float volume = 1f)
	{
		AudioClip audioClip = Get().GetSharedAudioClip(clipName);
		
		PlaySound(audioClip, volume);
	}
	
	public static void PlaySound(AudioClip audioClip, float volume = 1f)
	{
		if (audioClip == null)
		{
			return;
		}
		
		// For example, sfxVolume 0.8 times volume 1.5 gives 1.2, which is clamped to 1.
		float finalVolume = Get().sfxVolume * volume;
		finalVolume = Mathf.Clamp01(finalVolume);
		AudioSource.PlayClipAtPoint(audioClip, Camera.main.transform.position, finalVolume);
	}
	
	public static void PlaySoundOnMusicChannel(AudioClip audioClip, float volume = 1f, bool takeHighestVolumeOfBoth = true)
	{
		if (audioClip == null)
		{
			return;
		}
		
		float finalVolume;
		
		if (takeHighestVolumeOfBoth)
		{
			float musicVolume 	= Get().musicVolume * volume;
			float sfxVolume 	= Get().sfxVolume 	* volume;
			
			// With music at 0.3, SFX at 0.9 and volume 1, the sound plays at 0.9.
			finalVolume = Mathf.Max(musicVolume, sfxVolume);
		}
		else
		{
			finalVolume = Get().musicVolume * volume;
		}
		
		finalVolume = Mathf.Clamp01(finalVolume);
		AudioSource.PlayClipAtPoint(audioClip, Camera.main.transform.position, finalVolume);
	}
	
	public static void PlaySoundWithPitchShift(AudioClip audioClip, float volume = 1f, float pitch = 1f)
	{
		if (audioClip == null)
		{
			return;
		}
		
		float finalVolume = Get().sfxVolume * volume;
		finalVolume = Mathf.Clamp01(finalVolume);
		
		// create a new object because we need to make a new audio source to make this work properly
		
		GameObject tempObject = new GameObject();
		// PlayClipAtPoint takes no pitch, so a dedicated source is built for this sound.
		AudioSource audioSource = tempObject.AddComponent<AudioSource>();
		audioSource.transform.position = Camera.main.transform.position;
		audioSource.volume = finalVolume;
		audioSource.clip = audioClip;
		audioSource.pitch = pitch;
		
		audioSource.Play();
		
		tempObject.AddComponent<CleanUpAudioSource>();
	}
	
	
	public void StartLoopingAudio(GameObject sourceObject, AudioClip audioClip, float volume = 1f, bool uniqueAudio=true)
	{
		AudioSource audioSource;	
		
		bool hasClip = m_currentlyPlayingAudio.TryGetValue(sourceObject, out audioSource);
		
		// A source is created when the owner has none, and always when uniqueAudio is false.
		// Non-unique sources are never tracked, so EndLoopingAudio cannot find them.
		if (!hasClip || !uniqueAudio)
		{
			GameObject tempObject = new GameObject();
			audioSource = tempObject.AddComponent<AudioSource>();
			audioSource.transform.position = Camera.main.transform.position;
			audioSource.volume = Get().sfxVolume;
			audioSource.clip = audioClip;
			audioSource.loop = true;
			audioSource.Play();
			
			tempObject.AddComponent<CleanUpAudioSource>();
			
			if (uniqueAudio)
			{
				m_currentlyPlayingAudio.Add(sourceObject, audioSource);
			}
		}
	}
	
	public void EndLoopingAudio(GameObject sourceObject, AudioClip audioClip, bool immediatelyKillAudio = false, float fadeOutTime = 0f)
	{
		AudioSource audioSource;	
		
		// A missing key leaves audioSource null, so ending an unknown owner does nothing.
		m_currentlyPlayingAudio.TryGetValue(sourceObject, out audioSource);
		
		if (audioSource != null)
		{
			if (immediatelyKillAudio)
			{
				Destroy(audioSource.gameObject);
			}
			else
			{
				audioSource.loop = false;
				
				// Turning looping off lets the current pass finish. With fadeOutTime 0,
				// FadeOutAudio waits for the clip to stop and then destroys its object.
				StartCoroutine(FadeOutAudio(audioSource, fadeOutTime, 0));
			}
			m_currentlyPlayingAudio.Remove(sourceObject);
		}
	}
	
	public void PauseCurrentlyPlaying()
	{
		foreach (KeyValuePair<GameObject,AudioSource> entry in m_currentlyPlayingAudio)
		{
			AudioSource audioSource = entry.Value;
		
			if (audioSource != null && audioSource.isPlaying)
			{
				audioSource.Pause();
				// Only sources playing at this moment are recorded, so ResumePausedAudio never
				// restarts ones that had already stopped.
				m_pausedAudio.Add(audioSource);
			}
		}	
	}
	
	public void ResumePausedAudio()
	{
		foreach (AudioSource audioSource in m_pausedAudio)
		{
			if (audioSource != null)
			{
				audioSource.UnPause();
			}
		}
		
		m_pausedAudio.Clear();
	}
	
	private IEnumerator FadeOutAudio(AudioSource audioFile, float fadeOutTime, float targetVolume = 0)
	{
		if (audioFile == null)
			yield break;
		
		// A zero fade time means the source is left to finish at full volume and is destroyed once
		// it stops.
		if (fadeOutTime == 0)
		{
			// no fade out, just set it to be destroyed this frame
			
			if (audioFile == null)
				yield break;
			
			while (audioFile.isPlaying)
			{
				yield return new WaitForEndOfFrame();
			}
			
			if (audioFile != null)
			{
				Destroy(audioFile.gameObject);
			}
			
			yield break;
		}
		
		float elapsedTime = 0f;
		float startVolume = audioFile.volume;
		
		while (elapsedTime < fadeOutTime)
		{
			// For example, fading from volume 1 over 0.5 s gives 0.5 after 0.25 s. Each step waits
			// for the next fixed update.
			audioFile.volume = Mathf.Lerp(startVolume, targetVolume, elapsedTime / fadeOutTime);
			elapsedTime += Time.deltaTime;
			yield return new WaitForFixedUpdate();
		}
		
		audioFile.volume = targetVolume;
		// A non-zero target, as passed by QuietMusic, keeps the source alive.
		if (targetVolume == 0)
			Destroy(audioFile.gameObject);
	}
	
	private IEnumerator FadeInAudio(AudioSource audioFile, float fadeInTime)
	{
		float elapsedTime = 0f;
		float startVolume = audioFile.volume;
		
		while (elapsedTime < fadeInTime)
		{
			// Fades toward the current music level, so a volume change made during the fade is
			// picked up.
			audioFile.volume = Mathf.Lerp(startVolume, m_musicVolume, elapsedTime / fadeInTime);
			elapsedTime += Time.deltaTime;
			yield return new WaitForFixedUpdate();
		}

		audioFile.volume = m_musicVolume;
	}

	public AudioClip GetSharedAudioClip(string clipName, bool optional=false)
	{
		AudioClip outClip = null;
		
		// Returns null when the name is unknown. optional only suppresses the error log.
		if (m_audioClipLookup.TryGetValue(clipName, out outClip) == false)
		{
			if (!optional)
			{
				Debug.LogError("Can't get audio clip '" +clipName+ "' because it is not part of this manager's shared audio bundle, please add it first or check your name");
			}
		}
		
		return outClip;
	}
	
	public void QuietMusic(float musicVolume)
	{
		// Reuses the fade-out so the music is lowered over 0.5 s. It is destroyed only if the
		// target is 0.
		StartCoroutine(FadeOutAudio(m_musicAudioSource, .5f, musicVolume));
	}
	
	public void EnableMusic()
	{
		if (m_musicAudioSource == null)
		{
			GameObject musicObj = new GameObject();
			m_musicAudioSource = musicObj.AddComponent<AudioSource>();
			musicObj.transform.position = Camera.main.transform.position;
			m_musicAudioSource.clip = m_musicTrack;
			m_musicAudioSource.loop = true;
			m_musicAudioSource.volume = m_musicVolume;
			m_musicAudioSource.Play();
		}
		else
		{
			StartCoroutine(FadeInAudio(m_musicAudioSource, .5f));
		}
	}
	
	// only use this when switching levels / navigating around menus
	public void KillAllSounds()
	{
		// Destroys each looping source's whole object, then empties the map.
		foreach (KeyValuePair<GameObject,AudioSource> entry in m_currentlyPlayingAudio)
		{
			if (entry.Value != null)
				Destroy(entry.Value.gameObject);
		}
		m_currentlyPlayingAudio.Clear();
		
		foreach (AudioSource audioSource in m_pausedAudio)
		{
			// This destroys only the AudioSource component, not its object.
			Destroy(audioSource);	
		}
		
		Destroy(m_musicAudioSource);
	}
}
