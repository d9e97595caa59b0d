/*
 * A selectable tile for one equipment item: it swaps between selected and unselected backgrounds,
 * shows the item's sprite and count, and keeps a reference to its EquipmentItem. Pressing it
 * toggles selection and reports the change to EquipmentManager. Passing false to SelectItem or
 * DeselectItem changes only the visuals and the flag, without calling the manager.
 */
using UnityEngine;

public class EquipmentDisplay : MonoBehaviour
{
	public GameObject m_unselectedBackground;
	public GameObject m_selectedBackground;

	public GameObject m_itemImage;

	public string m_itemName;
	public UnityEngine.UI.Text m_itemCount;

	public EquipmentItem m_inventoryItem;

	/// <summary>
	/// Matches the state shown by the backgrounds; PressItemButton reads it to choose between
	/// selecting and deselecting.
	/// </summary>
	private bool m_currentlySelected = false;

	public void PressItemButton () {

		if (!m_currentlySelected) {
			SelectItem (true);
		}
		else {
			DeselectItem (true);
		}
	}

	public void SelectItem (bool updateEquipmentManager = true) {

		m_unselectedBackground.SetActive (false);
		m_selectedBackground.SetActive (true);

		m_currentlySelected = true;

		if (updateEquipmentManager) {
			EquipmentManager equipmentManager = EquipmentManager.Get ();
			// Hands this tile's GameObject to the manager as the current selection.
			equipmentManager.SelectItem (this.gameObject);
		}
	}

	public void DeselectItem (bool updateEquipmentManager) {

		m_unselectedBackground.SetActive (true);
		m_selectedBackground.SetActive (false);

		m_currentlySelected = false;

		if (updateEquipmentManager) {
			EquipmentManager equipmentManager = EquipmentManager.Get ();
			equipmentManager.DeselectItem ();
		}
	}

	public string GetItemName () {
		return m_itemName;
	}

	public void SetItemName (string itemName) {
		m_itemName = itemName;
	}

    public void SetItemCountValue(int newValue)
    {
        // A count of zero or less removes the tile. Destroy takes effect after the current frame,
        // so the text below is still written.
        if (newValue <= 0)
        {
            DestroyEquipmentDisplay();
        }
		m_itemCount.text = newValue.ToString ();
	}

	public void SetItemVisual (Sprite itemSprite) {

		UnityEngine.UI.Image image = m_itemImage.GetComponent<UnityEngine.UI.Image> ();
		image.sprite = itemSprite;
	}

	public void SetInventoryItem (EquipmentItem inventoryItem) {
		m_inventoryItem = inventoryItem;
	}

	public EquipmentItem GetInventoryItem () {
		return m_inventoryItem;
	}

	public void DestroyEquipmentDisplay () {
		Destroy (gameObject);
	}
}
