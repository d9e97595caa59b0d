/*
 * Offers parameterless tutorial steps that drive the character and equipment menus. Each step
 * finds a scene object by name (CharacterList, CharacterSheet or ItemList) and calls its manager.
 * GameObject.Find only returns active objects, so that object must exist and be active when the
 * step runs.
 */
using UnityEngine;

public class TutorialFunctionHelper : MonoBehaviour
{
	//-------------------------------
	public void EnterPyroCharacterSheet()
	{
		GameObject characterSheetList = GameObject.Find("CharacterList");
		CharacterSelectionManager characterSelection = characterSheetList.GetComponent<CharacterSelectionManager>();
		characterSelection.LoadCharacterSheetTutorial("PyroMage");

	}
	//-------------------------------
	public void LevelUpPyroStats()
	{
		GameObject characterSheet = GameObject.Find("CharacterSheet");
		CharacterSheetManager characterSheetManager = characterSheet.GetComponent <CharacterSheetManager>();
		characterSheetManager.UpgradeCharacter(HeroItem.UpgradeType.CharacterLevel);
	}
	//-------------------------------
	public void EnterGenieCharacterSheet()
	{
		GameObject characterSheetList = GameObject.Find("CharacterList");
		CharacterSelectionManager characterSelection = characterSheetList.GetComponent<CharacterSelectionManager>();
		// Picks the third character sheet in the list by position, not by name.
		HeroItem item = characterSelection.m_characterSheets[2];
		characterSelection.LoadCharacterSheet(item.name);
	}
	//-------------------------------
	public void OpenEquipmentTab0()
	{
		GameObject itemList = GameObject.Find("ItemList");
		EquipmentManager equipmentManager = itemList.GetComponent<EquipmentManager>();
		equipmentManager.SetItemSlot(0);
		// The same index is passed as both the item slot and the menu to open; the selection is
		// then cleared.
		equipmentManager.OpenEquipmentMenu(0);
		equipmentManager.DeselectItem();
	}
	//-------------------------------
	public void OpenEquipmentTab1()
	{
		GameObject itemList = GameObject.Find("ItemList");
		EquipmentManager equipmentManager = itemList.GetComponent<EquipmentManager>();
		equipmentManager.SetItemSlot(1);
		equipmentManager.OpenEquipmentMenu(1);
		equipmentManager.DeselectItem();
	}
	//-------------------------------
	public void UnexhaustAllHeroes()
	{
		Game game = Game.Get();
		foreach(Character c in game.humanPlayer.characters)
		{
			c.Unexhaust();
		}
	}
	//-------------------------------
	public void SelectFirstItem()
	{
		GameObject itemList = GameObject.Find("ItemList");
		EquipmentManager equipmentManager = itemList.GetComponent<EquipmentManager>();
		equipmentManager.SelectFirstItem();

		//Disable the equipment item so that the user cannot select it
		Transform equipmentItem = transform.FindChild("EquipmentItem");
		if (equipmentItem != null)
		{
			equipmentItem.gameObject.SetActive(false);
		}
	}
	//-------------------------------
	public void EquipFirstItem()
	{
		GameObject itemList = GameObject.Find("ItemList");
		EquipmentManager equipmentManager = itemList.GetComponent<EquipmentManager>();
		equipmentManager.EquipHero();
		
	}
}
