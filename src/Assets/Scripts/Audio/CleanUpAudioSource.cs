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
		if (!m_audioSource.isPlaying)
		{
			Destroy(gameObject);
		}
	}
}
