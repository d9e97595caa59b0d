/*
 * Keeps a single persistent screen transition. TransitionToScene records the target scene and
 * plays the fade-in; EndTransition then loads that scene, unloads unused assets and plays the
 * fade-out.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TransitionManager : MonoBehaviour {
	
	private Animator m_animator;
	
	private string m_sceneToLoad;
	
	private static TransitionManager s_instance;
	
	public static TransitionManager Get() { return s_instance; }
	
	void Start()
	{
		// A second copy is destroyed, so only the first one survives scene loads.
		if (s_instance != null)
		{
			Destroy(this.gameObject);
			return;
		}
		s_instance = this;
		DontDestroyOnLoad(gameObject);
		
		m_animator = GetComponentInChildren<Animator>();
	}
	
	public void TransitionToScene(string sceneToLoad)
	{
		m_sceneToLoad = sceneToLoad;
		m_animator.Play("TransitionFadeIn");
	}
	
	/// <summary>
	/// TransitionToScene must run first so that m_sceneToLoad is set.
	/// </summary>
	public void EndTransition()
	{
		Debug.Log("Loading Scene: " + m_sceneToLoad);
		SceneManager.LoadScene(m_sceneToLoad);
		
		// Unload resources
		Resources.UnloadUnusedAssets();
		
		m_animator.Play("TransitionFadeOut");
	}
}
