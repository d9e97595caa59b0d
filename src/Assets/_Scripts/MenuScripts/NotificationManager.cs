using UnityEngine;

public class NotificationManager : MonoBehaviour
{
	public bool m_destroyOnExit;

	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	/// <summary>
	/// Hides the menu for reuse, or destroys it when m_destroyOnExit is set.
	/// </summary>
	public void DisableMenu(){
		if( !m_destroyOnExit ){
			gameObject.SetActive(false);
		}
		else{
			Destroy(gameObject);
		}
	}

}
