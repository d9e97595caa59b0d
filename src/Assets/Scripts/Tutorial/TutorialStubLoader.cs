/*
 * Awake instantiates the tutorial prefab under this object only if every enabled requirement
 * passes, because each failed check returns early. The last check needs unlocked rooms to equal
 * m_requireMaxLevel, or the automatic-run flag while in the Windows editor. After spawning, a
 * story whose start trigger is None begins at once. A named child of the parent is then moved to
 * last sibling, either right away when the focus step is 0 or later from Update once the story
 * reaches that step.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialStubLoader : MonoBehaviour {

	public GameObject m_prefabToReplaceStub;
	public int m_requireMaxLevel;
	public bool m_requiresPyroLevelOne;
	public bool m_requiresFirstChestReadyToOpen;
	public bool m_requiresNoItemsEquipped;
	public bool m_requiresItemsToEquip;
	public bool m_automaticallyRunInEditor;

	public string m_focusName;
	public int m_storyStepToFocus;

	GameObject m_instanceOfTutorial;
	GameObject m_focus;

	void Awake () {

		if( m_prefabToReplaceStub == null ) {
			return;
		}

		if( m_requiresPyroLevelOne ) {
			List<HeroItem> heroItems = InventoryManager.Get().GetAllItemsOfType<HeroItem>();
			// Fails if any hero named PyroMage is not at level 1 or has a positive upgrade
			// timestamp.
			foreach( HeroItem hero in heroItems ) {
				//pyromage items
				if( ( hero.name == "PyroMage" ) &&
					( hero.heroLevel != 1 || hero.m_timeSentToUpgrade > 0 ) )
				{
					return;
				}
			}
		}

		if( m_requiresFirstChestReadyToOpen ) {
			CollectableItem chestItem = InventoryManager.Get().GetItem("Chest") as CollectableItem;
			// The chest must exist, have at least one held, and have none consumed yet.
			if( chestItem == null || chestItem.m_currentAmount <= 0 || chestItem.GetNumberConsumed() != 0  ) {
				return;
			}
		}

		if( m_requiresNoItemsEquipped ) {
			List<HeroItem> heroItems = InventoryManager.Get().GetAllItemsOfType<HeroItem>();
			foreach( HeroItem hero in heroItems ) {
				if( ( hero.equipmentSlot0.CompareTo("None") != 0 ) ||
					( hero.equipmentSlot1.CompareTo("None") != 0 ) ) {
					return;
				}
			}
		}

		if( m_requiresItemsToEquip ) {
			List<EquipmentItem> equipmentItems = InventoryManager.Get().GetAllItemsOfType<EquipmentItem>();
			if( equipmentItems == null ){
				return;
			}

			if( equipmentItems.Count == 0 ) {
				return;
			}
		}

		// This is equality, not a minimum: with m_requireMaxLevel 3 the tutorial spawns only while
		// unlockedRooms is exactly 3.
		if (PlayerInfo.Get().unlockedRooms == m_requireMaxLevel ||
			( m_automaticallyRunInEditor && ( Application.platform == RuntimePlatform.WindowsEditor) ) )
		{
			m_instanceOfTutorial = Instantiate(m_prefabToReplaceStub, this.transform);

			StorySystem story = m_instanceOfTutorial.GetComponent<StorySystem>();

			if(story.m_startTriggerCondition == GameEventTrigger.None)
			{
				story.BeginStory();
			}

			if( m_storyStepToFocus == 0 && m_focusName.Length > 0 ) {

				Utility.GetRequiredChild( transform.parent.gameObject, m_focusName, ref m_focus );

				if( m_focus != null ) {
					m_focus.transform.SetAsLastSibling();
				}
			}
		}
	}

	void Update() {

		// Once a focus is found, or if no tutorial was spawned, there is nothing left to poll.
		if( m_focus != null || m_instanceOfTutorial == null ) {
			return;
		}

		StorySystem story = m_instanceOfTutorial.GetComponent<StorySystem>();
		if( m_storyStepToFocus == story.GetStoryStep() && m_focusName.Length > 0 ) {

			Utility.GetRequiredChild( transform.parent.gameObject, m_focusName, ref m_focus );

			if( m_focus != null ) {
				m_focus.transform.SetAsLastSibling();
			}
		}
	}
}
