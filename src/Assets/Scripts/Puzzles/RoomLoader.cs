using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RoomLoader : MonoBehaviour {

    public enum DoorType
    {
        None,
        Normal,
        Boss,
        Locked,
        Last
    }

    public bool m_mainMenu = false;

    public TransitionDelegate m_roomTransition;

    [Header("Add Scenes here")]
    public List<Object> m_roomScenes = new List<Object>();
    public int m_numberOfTutorialLevels = 5;
    public List<Object> m_otherScenes = new List<Object>();

    [Header("DO NOT EDIT String versions for scene loader")]
    public List<string> m_rooms = new List<string>();
    public List<string> m_others = new List<string>();

    private static RoomLoader s_instance;
    public static RoomLoader Get()
    {
        return s_instance;
    }

    public int numberOfTutorialLevels
    {
        get { return m_numberOfTutorialLevels; }
    }

    void Start () {
        if (s_instance != null)
        {
            Debug.LogError("You can only have 1 RoomLoader in the scene, you are attempting to create another one, please fix this");
        }

        s_instance = this;
    }

    public DoorType GetDoorType(int roomIndex)
    {
        if(roomIndex > m_rooms.Count || roomIndex < 0)
        {
            return DoorType.None;
        }
 
        if(roomIndex == m_rooms.Count)
        {
            return DoorType.Last;
        }

        if(roomIndex > PlayerInfo.Get().unlockedRooms)
        {
            return DoorType.Locked;
        }

        string sceneName = m_rooms[roomIndex];

        if(sceneName != null && sceneName.StartsWith("BL", System.StringComparison.Ordinal))
        {
            return DoorType.Boss;
        }

        return DoorType.Normal;
    }

    public void TransitionToRoom()
    {
        m_roomTransition.StartTransition(LoadCurrentRoom);
    }

    //Public function used for buttons
    public void LoadCurrentRoom()
    {
        int currentRoom = PlayerInfo.Get().currentRoom;
        InventoryManager inventoryManager = InventoryManager.Get();
        List<HeroItem> heroCharacters = inventoryManager.GetAllItemsOfType<HeroItem>();
        int inventoryCount = 0;

        //Count the number of heroes
        foreach (var hero in heroCharacters)
        {
            inventoryCount += hero.currentAmount;
        }

        // Load the party select menu if 5 or more characters
        if(currentRoom+1 < numberOfTutorialLevels || inventoryCount <= 4)
        {
            if (currentRoom+1 < numberOfTutorialLevels)
            {
                SetPartyToDefault();
            }

            LoadRoom(currentRoom);
        }
        else
        {
            Debug.Log("Loading Scene: PartySelect");
            UnityEngine.SceneManagement.SceneManager.LoadScene("PartySelect");
        }
    }

    private void SetPartyToDefault()
    {
        var prefParty = PlayerInfo.Get().GetComponent<HeroParty>();
        var certainParty = GetComponent<HeroParty>();

        prefParty.SetHero(0, certainParty.m_hero0);
        prefParty.SetHero(1, certainParty.m_hero1);
        prefParty.SetHero(2, certainParty.m_hero2);
        prefParty.SetHero(3, certainParty.m_hero3);
    }

    //Load a room, indexed into the list of rooms
    //If no room index is set, load the current room
    public void LoadRoom(int roomNumber = -1)
    {
        if(roomNumber < 0)
        {
            roomNumber = PlayerInfo.Get().currentRoom;
        }

        string roomScene = m_rooms[roomNumber];
        
        if (string.IsNullOrEmpty(roomScene)) {
			Debug.LogError("No Scene to load at index " + roomNumber);
			return;
        }

        MainMenuMusic.StopPlaying();

        // Attempt to load the scene through the TransitionManager
        TransitionManager transMan = TransitionManager.Get();
        if (transMan != null)
        {
            transMan.TransitionToScene(roomScene);
        }
        else
        {
            // If we can't fade load directly
            Debug.Log("Loading Scene: " + roomScene);
		    SceneManager.LoadScene(roomScene);
        }
    }

    //Reload the current Scene
    public void RestartRoom()
    {
        Debug.Log("Loading Scene: " + SceneManager.GetActiveScene().name);
        SceneManager.LoadScene( SceneManager.GetActiveScene().name);
    }

    //Load the level select menu
    public void ReturnToLevelSelect()
    {
        Debug.Log("Loading Scene: LevelSelect");
        SceneManager.LoadScene("LevelSelect");
    }

    // Editor only function - called when the inspector is changed
    // If the list has changed, record all the scene names locally
    // Can't reference object scenes during runtime
    void OnValidate()
    {
        m_rooms.Clear();

        foreach (Object scene in m_roomScenes)
        {
            if (scene == null)
                m_rooms.Add(string.Empty);
            else
                m_rooms.Add(scene.name);
        }


        m_others.Clear();

        foreach (Object scene in m_otherScenes)
        {
            if (scene == null)
                m_others.Add(string.Empty);
            else
                m_others.Add(scene.name);
        }
    }
}
