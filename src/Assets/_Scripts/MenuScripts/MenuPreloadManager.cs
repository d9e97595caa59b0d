/*
 * A single instance loads the listed menu scenes additively in Start, then switches between them
 * by name through the MenuPreloadChild that each scene registers. A second instance destroys its
 * own GameObject in Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuPreloadManager : MonoBehaviour {

	public Object [] 			m_menuScenes;
	private Dictionary< string, MenuPreloadChild > m_menuPreloadChildren;
	private static MenuPreloadManager s_instance;
	private MenuPreloadChild	m_activeScene;

	public List<string>			m_menuScenesStrings;
	
	public MenuPreloadChild		activeScene
	{
		get{ return m_activeScene; }
		set{ m_activeScene = value; }
	}
	
	void Awake()
	{
		if( s_instance == null )
		{
			s_instance = this;
		}
		else
		{
			Destroy( this.gameObject );
		}
	}

	public static MenuPreloadManager Get()
	{
		return s_instance;
	}

	void Start()
	{
		CommenceMenuPreload();
	}

	void CommenceMenuPreload()
	{
		foreach( string sceneName in m_menuScenesStrings )
		{
			SceneManager.LoadScene( sceneName, LoadSceneMode.Additive );
		}
	}

	public void RegisterSceneInfo( string sceneName, MenuPreloadChild scenePreloader )
	{
		if( m_menuPreloadChildren == null ){
			m_menuPreloadChildren = new Dictionary<string, MenuPreloadChild>();
		}
		m_menuPreloadChildren.Add( sceneName, scenePreloader );
	}

	public void GoToScene( string sceneName )
	{
		MenuPreloadChild targetMenu;
		m_menuPreloadChildren.TryGetValue( sceneName, out targetMenu );
		// A name that was never registered leaves the shown scene unchanged.
		if( targetMenu == null )
		{
			return;
		}
		
		// This needs m_activeScene to have been set by the child of the first active scene. Going
		// to the current scene hides it and shows it again.
		m_activeScene.SetSceneToInactive();
		targetMenu.SetSceneToActive();
		m_activeScene = targetMenu;
	}
	
	void OnValidate(){		
		// Rebuilds the name list from m_menuScenes. Null entries become empty strings so that
		// positions stay aligned.
		m_menuScenesStrings.Clear();
		foreach( Object sceneObject in m_menuScenes )
		{
			if( sceneObject == null )
			{
				m_menuScenesStrings.Add( string.Empty );
			}
			else
			{
				m_menuScenesStrings.Add( sceneObject.name );
			}
		}
	}
}
