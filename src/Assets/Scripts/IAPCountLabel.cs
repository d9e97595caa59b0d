/*
 * Fills a text label in Start with the item-count label of an IAP product. Blank inspector fields
 * fall back to the productId of the nearest parent IAPStorePanel and to a SuperTextMesh on this
 * object. If either cannot be found, it logs an error and leaves the text unchanged.
 */
using UnityEngine;

public class IAPCountLabel : MonoBehaviour
{
    [Header("Leave values blank to auto select (see tooltips)")]
    [Tooltip("Auto pick productId is from the a parent IAPStorePanel")]
    public string m_productId;

    [Tooltip("Auto pick text is from the current object")]
    public SuperTextMesh m_labelText;

    void Start()
    {
        if (m_productId.Length == 0)
        {
            IAPStorePanel parent = GetComponentInParent<IAPStorePanel>();
            if (parent == null)
            {
                Debug.LogError("Unable to set IAPCountLabel because an productId is not set and parent does not have an IAPStorePanel");
                return;
            }
            m_productId = parent.productId;
        }

        if (m_labelText == null &&
            !Utility.GetRequiredComponent<SuperTextMesh>(gameObject, ref m_labelText))
        {
            Debug.LogError("Unable to set IAPCountLabel because a m_priceText object can't be found");
            return;
        }

        var storeManager = IAPStoreManager.Get();
        m_labelText.Text = storeManager.GetProductItemCountLabel(m_productId);
    }
}
