/*
 * Creates the UI tutorial next to this object when no hero in the inventory has equipment yet, and
 * passes it the scene references it needs. Start scans each inventory child that has a HeroItem;
 * one filled equipment slot on any hero stops the tutorial. Otherwise SpawnTutorial instantiates
 * the prefab and copies in the managers, training slot, level-up buttons, item menu close buttons
 * and equipment manager.
 */
using UnityEngine;

public class UITutorialSpawner : MonoBehaviour {

    public UITutorial m_UITutorial;
    public CharacterSelectionManager m_characterSelectionManager;
    public CharacterSheetManager m_characterSheetManager;
    public TrainingManager m_trainingManager;
    public TrainingSlot m_trainingSlot;
    public GameObject[] m_realLevelUpButtons;

    public GameObject m_itemMenuCloseButton1;
	public GameObject m_itemMenuCloseButton2;
    public EquipmentManager m_equipmentManager;
    private int m_chestOpenLevel;
    private int m_characterUpgradeLevel;

    // Use this for initialization
    void Start () {

        m_chestOpenLevel = m_UITutorial.m_chestOpenLevel;
        m_characterUpgradeLevel = m_UITutorial.m_characterUpgradeLevel;


        InventoryManager inventoryManager = InventoryManager.Get();
        PlayerInfo playerInfo = PlayerInfo.Get();

        int currentRoom = playerInfo.unlockedRooms;

        //Dont spawn the tutorial if we know the player has already opened some chests
        foreach (Transform item in inventoryManager.transform)
        {
            HeroItem hero = item.GetComponent<HeroItem>();
            if (hero == null)
            {
                continue;
            }

            // A slot counts as empty when it is null or holds "None"; either slot filled on any
            // hero ends Start without spawning.
            bool slotZeroUnfilled = hero.equipmentSlot0 == null || hero.equipmentSlot0 == "None";
            bool slotOneUnfilled = hero.equipmentSlot1 == null || hero.equipmentSlot1 == "None";

            if (!slotZeroUnfilled || !slotOneUnfilled)
            {
                return;
            }
        }

        SpawnTutorial();            

    }

    void SpawnTutorial()
    {
        // Parented to this object's parent so the tutorial sits beside the spawner in the UI
        // hierarchy; the references below must be set on the spawner in the inspector.
        UITutorial tutorialObj = Instantiate(m_UITutorial, this.transform.parent);
        tutorialObj.m_characterSelectionManager = m_characterSelectionManager;
        tutorialObj.m_characterSheetManager = m_characterSheetManager;
        tutorialObj.m_trainingManager = m_trainingManager;
        tutorialObj.m_trainingSlot = m_trainingSlot;
        tutorialObj.m_realLevelUpButtons = m_realLevelUpButtons;

        tutorialObj.m_itemMenuCloseButton1 = m_itemMenuCloseButton1;
        tutorialObj.m_itemMenuCloseButton2 = m_itemMenuCloseButton2;
        tutorialObj.m_equipmentManager = m_equipmentManager;
    }
}
