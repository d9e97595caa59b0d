/*
 * Offers parameterless methods that hide or destroy either this object or its parent.
 */
using UnityEngine;

public class DestroySelfDelegate : MonoBehaviour
{
    public void DisableSelf()
    {
        gameObject.SetActive(false);
    }

	public	void DisableParent()
	{
		transform.parent.gameObject.SetActive( false );	
	}
    public void DestroySelf()
    {
        Destroy(gameObject);
    }

	public	void DestroyParent()
	{
		Destroy( gameObject.transform.parent.gameObject );
	}
}
