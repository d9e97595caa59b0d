using UnityEngine;

public class IAPPurchasable : MonoBehaviour
{
    /// <summary>
    /// Read-only view of m_storeId, which stays public for the inspector.
    /// </summary>
    public string m_storeId; // key for the purchasable managed by IAPStoreManager

    public string storeId { get { return m_storeId;} }
}
