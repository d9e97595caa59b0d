/*
 * Registers its scene with MenuPreloadManager, so menu scenes loaded together can be switched by
 * toggling their contents. The scene that is Unity's active scene is shown and recorded as the
 * manager's active scene; the others are hidden. Without a manager, GoToScene loads scenes
 * normally.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuPreloadChild : MonoBehaviour {

	public GameObject		m_sceneContents;
	private string			m_sceneName;
	private Scene			m_thisScene;
	private MenuPreloadManager m_menuPreloader;

	void Awake()
	{
		m_menuPreloader = MenuPreloadManager.Get();
		if( m_menuPreloader == null )
		{
			Debug.Log ( "No Preloader present, treating this scene as an independent menu" );
			return;
		}
		m_thisScene = gameObject.scene;
		m_sceneName = m_thisScene.name;
		
		// Dictionary.Add throws if this scene name is already registered.
		m_menuPreloader.RegisterSceneInfo( m_sceneName, this );
		string activeSceneName = SceneManager.GetActiveScene().name;
		if( activeSceneName == m_sceneName )
		{
			SetSceneToActive();
			m_menuPreloader.activeScene = this;
			Debug.Log ( "Loaded Active Scene to Registry" );
		}
		else
		{
			Debug.Log ( "Loaded inactive Scene to Registry" );
			SetSceneToInactive();
		}
	}
	

	public void SetSceneToActive()
	{
		m_sceneContents.SetActive( true );
		SceneManager.SetActiveScene( m_thisScene );
	}
	
	public void SetSceneToInactive()
	{
		m_sceneContents.SetActive( false );
	}
	
	public void GoToScene( string sceneName )
	{
		if( m_menuPreloader != null )
		{
			m_menuPreloader.GoToScene( sceneName );
		}
		else{
			Debug.Log ( "Loading Scene: " + sceneName );
			SceneManager.LoadScene( sceneName );
		}
	}
}
