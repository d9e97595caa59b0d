/*
 * Card shown for one chest item: it holds the item's image and text, can spawn a glow effect at a
 * world position, and forwards its item number to the chest manager when tapped. The chest manager
 * and item number must be set before ShowItemInfo is used.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class ChestOpenCard : MonoBehaviour
{
	public Image m_itemImage;
	public SuperTextMesh m_itemDescription;
	public GameObject m_glowEffectPrefab;

	private GameObject m_glowEffectInstance;

	private int m_itemNumber;

	private ChestGeneration m_chestManager;
	public ChestGeneration chestManager { get { return m_chestManager; } set { m_chestManager = value;} }

	public int itemNumber { get { return m_itemNumber; } set { m_itemNumber = value; } }
	public Image itemImage { get { return m_itemImage; } set { m_itemImage = value; } }
	public SuperTextMesh itemDescription { get { return m_itemDescription; } set { m_itemDescription = value; } }


	public void SetImage(Sprite newSprite)
	{
		m_itemImage.sprite = newSprite;
	}

	public void SetText(string newString)
	{
		m_itemDescription.Text = newString;
	}

	public void ShowEffect(Vector3 position)
	{
		if(m_glowEffectPrefab == null)
			return;
		
		// The glow prefab's own local position is applied as an offset from the given point. Only
		// the latest instance is kept, so calling this again replaces the reference that
		// HideEffect destroys.
		m_glowEffectInstance = Instantiate(m_glowEffectPrefab,position + m_glowEffectPrefab.transform.localPosition, m_glowEffectPrefab.transform.rotation);
	}

	public void HideEffect()
	{
		Destroy(m_glowEffectInstance);
	}

	public void ShowItemInfo()
	{
		m_chestManager.ViewChestItemInfo(m_itemNumber);
	}
}
