/*
 * Logs the name in m_sceneName, then loads that scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoadDelegate : MonoBehaviour
{
	public string m_sceneName;

	public void LoadScene()
	{
		Debug.Log("Loading Scene: " + m_sceneName);
		SceneManager.LoadScene(m_sceneName);
	}
}
