/*
 * Keeps one main-menu music player alive across scene loads. The first instance marks itself
 * DontDestroyOnLoad and becomes s_instance, and later instances destroy themselves in Awake. Start
 * sets the AudioSource to AudioManager's music volume, so a manager must exist, and then plays it.
 * BeginPlaying and StopPlaying do nothing when there is no instance. StopPlaying destroys the
 * object rather than pausing it.
 */
using UnityEngine;

public class MainMenuMusic : MonoBehaviour 
{
	private static MainMenuMusic 	s_instance;
	
	private AudioManager 			m_audioManager;
	private AudioSource 			m_audioSource;
	
	
	// Use this for initialization
	private void Awake() 
	{
		if (s_instance == null)
		{
			DontDestroyOnLoad(gameObject);
			s_instance = this;
		}
		else
		{
			Destroy(gameObject);
		}
    }
	
	private void Start()
	{
		m_audioManager = AudioManager.Get();
		
		m_audioSource = GetComponent<AudioSource>();
		m_audioSource.volume = m_audioManager.musicVolume;
		BeginPlaying();
	}

    public static MainMenuMusic Get()
    {
        return s_instance;
    }
	
	private void _BeginPlaying()
	{
		gameObject.GetComponent<AudioSource>().Play();
	}
	
	private void _StopPlaying()
	{
		Destroy(gameObject);
	}

	public static void BeginPlaying()
	{
		MainMenuMusic instance = MainMenuMusic.Get();
		
		if (instance == null)
		{
			return;
		}
		Debug.Log("Start Playing Main Menu Music");
		instance._BeginPlaying();
	}
	
	public static void StopPlaying()
	{
		MainMenuMusic instance = MainMenuMusic.Get();
		
		if (instance == null)
		{
			return;
		}
		
		instance._StopPlaying();
	}
}
