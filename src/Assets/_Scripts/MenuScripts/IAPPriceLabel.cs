/*
 * Writes a product's price string from IAPStoreManager into a SuperTextMesh once in Start. An
 * empty product id comes from the nearest parent IAPStorePanel, and an unassigned text comes from
 * this GameObject. If either lookup fails, an error is logged and the text is left as it was.
 */
using UnityEngine;

public class IAPPriceLabel : MonoBehaviour {

	[Tooltip("Auto pick productId is from the a parent IAPStorePanel")]
	[Header("Leave values blank to auto select (see tooltips)")]
	public string m_productId;
	[Tooltip("Auto pick text is from the current object")]
	public SuperTextMesh m_priceText;

	// Use this for initialization
	void Start () {
		if ( m_productId.Length == 0 ){
			IAPStorePanel iapStorePanel = GetComponentInParent<IAPStorePanel>();
			if( iapStorePanel == null ){
				Debug.LogError( "Unable to set IAP price because an productId is not set and parent does not have an IAPStorePanel" );
				return;
			}
			m_productId = iapStorePanel.productId;
		}

		if( m_priceText == null )
		{
			if( !Utility.GetRequiredComponent( gameObject, ref m_priceText ) )
			{
				Debug.LogError( "Unable to set IAP price because a m_priceText object can't be found" );
				return;
			}
		}

		IAPStoreManager storeManger = IAPStoreManager.Get();
		// This runs only in Start, so the label keeps the price it read at that moment.
		m_priceText.Text = storeManger.GetPriceString( m_productId );
	}
}
