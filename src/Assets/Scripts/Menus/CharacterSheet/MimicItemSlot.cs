/*
 * Copies the item sprite and count text from the child at m_slotIndex of the scene object named
 * ItemList into this slot's matching children. It does this once at Start, so later changes there
 * do not show here.
 */
using UnityEngine;

public class MimicItemSlot : MonoBehaviour
{
	public int m_slotIndex;

	//-------------------------------
	public void Start()
	{
		GameObject itemListManager = GameObject.Find("ItemList");
		EquipmentManager equipmentManager = itemListManager.GetComponent<EquipmentManager>();

		Transform child = itemListManager.transform.GetChild(m_slotIndex);
		transform.Find("ItemImage").GetComponent<UnityEngine.UI.Image>().sprite = child.Find("ItemImage").GetComponent<UnityEngine.UI.Image>().sprite;
		transform.Find("ItemCountBackground/ItemCount").GetComponent<UnityEngine.UI.Text>().text = child.Find("ItemCountBackground/ItemCount").GetComponent<UnityEngine.UI.Text>().text;
	}
}
