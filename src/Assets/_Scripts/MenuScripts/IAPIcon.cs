/*
 * Sets an Image's sprite to IAPStoreManager's picture for one product, once in Start. An empty
 * product id comes from the nearest parent IAPStorePanel, and an unassigned Image comes from this
 * GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class IAPIcon : MonoBehaviour {

	[Header("Leave values blank to auto select (see tooltips)")]
	[Tooltip("Auto pick productId is from the a parent IAPStorePanel")]
	public string m_productId;

	[Tooltip("Auto pick iconImage is from the current object")]
	public Image m_iconImage;

	void Start()
	{
		if ( m_productId.Length == 0 ){
			IAPStorePanel iapStorePanel = GetComponentInParent<IAPStorePanel>();
			if( iapStorePanel == null ){
				Debug.LogError( "Unable to set IAP price because an productId is not set and parent does not have an IAPStorePanel" );
				return;
			}
			m_productId = iapStorePanel.productId;
		}

		if( m_iconImage == null )
		{
			// GetRequiredComponent fills the field through ref; when it returns false the sprite
			// is never set.
			if( !Utility.GetRequiredComponent( gameObject, ref m_iconImage ) )
			{
				Debug.LogError( "Unable to set IAP iconImage because component can't be found" );
				return;
			}
		}

		IAPStoreManager storeManger = IAPStoreManager.Get();
		m_iconImage.sprite = storeManger.GetProductUIImage( m_productId );
	}
}
