/*
 * Loads the scene named "Battle" whenever its public Battle method is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartBattle : MonoBehaviour
{
	private void Start()
	{

	}

	private void Update()
	{
		
	}

	public void Battle()
	{
		SceneManager.LoadScene("Battle");
	}
}
