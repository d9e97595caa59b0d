/*
 * At startup, shows this object only when the store manager reports no connection, and hides it
 * otherwise.
 */
using UnityEngine;

public class EnableIfDisconnected : MonoBehaviour
{

    // Use this for initialization
    void Start () {
	    if(IAPStoreManager.Get().IsConnected())
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }
}
