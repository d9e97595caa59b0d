/*
 * Lets the player undo item sales in reverse order. ItemSold pushes each sold item name onto a
 * list. The undo button, shown only while the list has entries, takes the latest name off: the
 * item goes back into the inventory and its sell price is taken out of Gold.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UndoItemPurchase : MonoBehaviour {

    public GameObject m_undoItemPurchaseButton;
    public EquipmentManager m_equipmentManager;
    private List<string> m_itemsSold;

	// Use this for initialization
	void Start () {
        FlushList();
        Button button = m_undoItemPurchaseButton.GetComponent<Button>();
        button.onClick.AddListener(delegate { UndoItemSold(); });
	}

    public void FlushList()
    {
        // A new list drops all undo history and hides the button.
        m_itemsSold = new List<string>();
        SetButtonVisibility();
    }
	
    public void ItemSold(string itemName)
    {
        m_itemsSold.Add(itemName);
        SetButtonVisibility();
    }

    public void UndoItemSold()
    {
        // Needs at least one entry; the button that calls this is hidden when the list is empty.
        string itemName = m_itemsSold[m_itemsSold.Count - 1];

        InventoryManager inventoryManager = InventoryManager.Get();
        inventoryManager.GiveItem(itemName);

        EquipmentItem item = inventoryManager.GetItemInfo<EquipmentItem>(itemName);
        int itemValue = item.m_value;

        // The sell price is 50 times the item value, so an item of value 3 takes 150 Gold back.
        int itemSellValue = itemValue * 50;

        inventoryManager.RemoveItemAmount("Gold", itemSellValue);

        m_itemsSold.RemoveAt(m_itemsSold.Count - 1);

        SetButtonVisibility();
        m_equipmentManager.UpdateItemVisualCount(itemName);
    }

    private void SetButtonVisibility()
    {
        if (m_itemsSold.Count >= 1)
        {
            m_undoItemPurchaseButton.SetActive(true);
        }
        else
        {
            m_undoItemPurchaseButton.SetActive(false);
        }
    }

}
