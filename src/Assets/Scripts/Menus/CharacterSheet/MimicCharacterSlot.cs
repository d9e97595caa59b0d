using UnityEngine;

//Actually copies the character from the character list so that changes can't appear across menus
public class MimicCharacterSlot : MonoBehaviour
{
	/// <summary>
	/// Index into m_characterSheets of the CharacterSelectionManager on the object named
	/// "CharacterList", and it must be in range. The hero's data is shown on this slot itself, not
	/// on the list's own slot.
	/// </summary>
	public int m_slotIndex;

	//-------------------------------
	public void Start()
	{
		GameObject characterListManager = GameObject.Find("CharacterList");
		CharacterSelectionManager selectionManager = characterListManager.GetComponent<CharacterSelectionManager>();
		HeroItem heroItem = selectionManager.m_characterSheets[m_slotIndex];

		GameObject slot = gameObject;
		selectionManager.AddHeroInformation(slot, heroItem);

		//Sets the image of the portrait.
		UnityEngine.UI.Image portraitImage = slot.transform.FindChild("Portrait").GetComponent<UnityEngine.UI.Image>();
		portraitImage.sprite = heroItem.m_heroPrefab.GetComponent<Hero>().m_portraitImage;

		//Sets the colour of the card.
		UnityEngine.UI.Image cardGradientImage = slot.transform.FindChild("CardGradient").GetComponent<UnityEngine.UI.Image>();
		// The card takes the hero's colour only when it has a gradient image.
		if(cardGradientImage != null)
		{
			slot.transform.FindChild("CardGradient").GetComponent<UnityEngine.UI.Image>().color = heroItem.m_heroColour;
		}
	}
}
