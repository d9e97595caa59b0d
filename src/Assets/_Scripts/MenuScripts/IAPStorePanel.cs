/*
 * Holds the product id that child IAPIcon and IAPPriceLabel components read when their own id is
 * empty, and runs a purchase. Buy shows the wait overlay if one exists and asks IAPStoreManager to
 * buy; OnPurchaseComplete is the callback that hides the overlay again.
 */
using UnityEngine;

public class IAPStorePanel : MonoBehaviour {

	public string m_productId;

	public string productId
	{
		get{ return m_productId; }
		set{ m_productId = value; }
	}

	// Use this for initialization
	void Start () {
		if ( m_productId.Length == 0 ){
 			Debug.LogError ( "IAPStorePanel does not have a productId set" );
 			return;
		}
	}

	public void Buy()
	{
		Debug.Log( "IAPStorePanel attempting purchase" );
		WaitForActionOverlay waitOnAction = WaitForActionOverlay.Get();
		if( waitOnAction != null )
		{
			Debug.Log( "IAPStorePanel WaitForActionOverlay showing" );
			waitOnAction.ShowWaitOverlay();
		}
		IAPStoreManager.Get().BuyProduct( m_productId, OnPurchaseComplete );
	}

	/// <summary>
	/// The overlay is hidden whatever the result, so a failed purchase clears it too.
	/// </summary>
	public void OnPurchaseComplete( bool result )
	{
		Debug.Log( "IAPStorePanel OnPurchaseComplete result: " + result );
		WaitForActionOverlay waitOnAction = WaitForActionOverlay.Get();
		if( waitOnAction != null )
		{
			Debug.Log( "IAPStorePanel WaitForActionOverlay hiding" );
			waitOnAction.HideWaitOverlay();
		}
	}
}
