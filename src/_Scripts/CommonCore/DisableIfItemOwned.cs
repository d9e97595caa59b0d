/*
 * Hides or destroys this object once the player owns at least one m_item. It checks in Awake and
 * again after every successful purchase event.
 */
using UnityEngine;

public class DisableIfItemOwned : MonoBehaviour {
    public enum DisableType
    {
        Disable,
        Destroy
    }
    public InventoryItem m_item;
	public DisableType m_disableType;

    void Awake()
    {
        // The handler ignores both arguments, so an immediate check with nulls is valid.
        CheckItemCount(null, null);
        GameEventBroadcaster.StartListening(GameEventTrigger.OnSuccessfulPurchase, CheckItemCount);
    }

    void CheckItemCount(GameObject sender, GameEventArgs args)
    {
        int itemCount = InventoryManager.Get().GetItemCount(m_item.name);
        if (itemCount < 1)
        {
            return;
        }
		if( m_disableType == DisableType.Disable )
        	gameObject.SetActive(false);
		else if( m_disableType == DisableType.Destroy )
			Destroy(gameObject);
    }

}
