using UnityEngine;
using UnityEngine.SceneManagement; // for scene management

public class AppController : MonoBehaviour {

    [Header("Scene Control")]
    public string m_mainMenuScene;
    // Private variables

	bool m_paused = false;
	
    /**
    *  One-instance access function.
    * 
    *  @param {None}
    *  @return {AppController} one and only instance of the class
    *  
    */
    private static AppController s_instance;
    public static AppController Get( )
    {
        return s_instance;
    }

    private void Awake()
    {
        if (s_instance == null)
        {
            // The first instance survives scene loads; any later copy destroys its own object, so
            // Get() keeps returning the first one.
            DontDestroyOnLoad(gameObject);
            s_instance = this;
        }
        else if (s_instance != this)
        {
            Destroy(gameObject);
        }
        SceneManager.sceneLoaded += UnpauseGame;
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    // Return to the main menu
    public void ReturnToMainMenu()
    {
        TransitionManager tma = TransitionManager.Get();
        // Without a TransitionManager, the menu scene loads at once with no transition.
        if (tma != null)
        {
            tma.TransitionToScene(m_mainMenuScene);
        }
        else
        {
            Debug.Log("Loading Scene: " + m_mainMenuScene);
            SceneManager.LoadScene(m_mainMenuScene);
        }
    }

	// Fully restart the current room
	public void RestartRoom()
	{
        Debug.Log("Loading Scene: " + SceneManager.GetActiveScene().name);
        // Time.timeScale is global and this object survives the reload, so a paused game stays
        // paused after restarting.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name); // reload the current scene
    }

    // Tie this to when the victory or defeat screen transitions out
    public void UnpauseGame(Scene scene, LoadSceneMode sceneMode)
    {
        // Only loading LevelSelect clears the pause; any other scene keeps the current time scale.
        if (scene.name == "LevelSelect")
        {
            SetPaused(false);
        }
    }

    public void SetPaused(bool pause)
    {
        m_paused = pause;
        if (pause)
        {
            // A scale of 0 stops deltaTime-driven movement and physics until it is set back to 1.
            Time.timeScale = 0.0f;
        }
        else
        {
            Time.timeScale = 1.0f;
        }
    }

    public bool IsPaused()
    {
        return m_paused;
    }

}
