/*
 * Destroys its game object once its AudioSource stops playing, but never while Time.timeScale is
 * 0.
 */
using UnityEngine;

public class CleanUpAudioSource : MonoBehaviour 
{
	private AudioSource m_audioSource;
	
	private void Start()
	{
		m_audioSource = GetComponent<AudioSource>();	
	}

	// Update is called once per frame
	void Update () 
	{
		if (!m_audioSource.isPlaying && Time.timeScale > 0f)
		{
			Destroy(gameObject);
		}
	}
}
