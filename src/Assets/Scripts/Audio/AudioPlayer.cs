/*
 * Plays m_audioClip through AudioManager, either once or as a loop keyed to this game object,
 * optionally on Start. StopAudioLoop ends the loop using the same key.
 */
using UnityEngine;

public class AudioPlayer : MonoBehaviour 
{
	public AudioClip m_audioClip;
	public bool m_loopAudio = false;
	public bool m_playAudioOnStart = false;
	
	// Use this for initialization
	void Start () 
	{
		if (m_playAudioOnStart)
		{
			PlayAudio();
		}
	}
	
	public void PlayAudio()
	{
		if (m_loopAudio)
		{
			StartAudioLoop();
		}
		else
		{
			AudioManager.PlaySound(m_audioClip);
		}
	}
	
	public void StartAudioLoop()
	{
		AudioManager.Get().StartLoopingAudio(gameObject, m_audioClip);
	}
	
	public void StopAudioLoop()
	{
		AudioManager.Get().EndLoopingAudio(gameObject, m_audioClip);
	}
}
