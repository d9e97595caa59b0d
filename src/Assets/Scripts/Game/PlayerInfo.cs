/*
 * Keeps one instance alive across scenes that holds progression, training slots and audio
 * settings, and saves them as two binary files under Application.persistentDataPath. Awake keeps
 * the first instance, loads player data and then party data, and destroys any later copy. Player
 * data is written in one of two ways: FlagPlayerDataForSave marks it dirty so Update calls
 * SavePlayerData once the retry interval has passed, up to m_maxSaveAttempts failed tries, while
 * SetTrainingSlot writes party data immediately. Loading reads both files through SaveDataBinder.
 * It then hands hero names to the HeroParty component and replays room unlocks, volumes and opened
 * chests into the other systems.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;

public class PlayerInfo : MonoBehaviour {
    /// <summary>
    /// Hero slots hold the party heroes' object names. LoadPartyData passes them back to
    /// HeroParty.SetHeroAtIndex using indices 0 to 3.
    /// </summary>
    [Serializable]
    public struct PartyData {
        public string heroSlot0;
        public string heroSlot1;
        public string heroSlot2;
        public string heroSlot3;
        public string trainingSlot0;
        public string trainingSlot1;
        public string trainingSlot2;
        public string trainingSlot3;
    }

    /// <summary>
    /// The binder matches this struct by its full type name, so renaming or moving it makes
    /// existing save files fail to load.
    /// </summary>
    [Serializable]
    public struct PlayerData {
        public int maxRoomUnlocked;
        public int currentRoom;
        public int nextRoom;
        public int currentRoomLevel;
        public long openedRoomChests;
        public float sfxVolume;
        public float musicVolume;
    }

    /// <summary>
    /// Lets deserialization create only the two save structs. Any other type name throws
    /// SerializationException, which both load methods catch and turn into a false return.
    /// </summary>
    private sealed class SaveDataBinder : SerializationBinder {
        public override Type BindToType (string assemblyName, string typeName) {
            if (typeName == typeof(PlayerData).FullName)
                return typeof(PlayerData);
            if (typeName == typeof(PartyData).FullName)
                return typeof(PartyData);
            throw new SerializationException("Unexpected type in save data: " + typeName);
        }
    }

    [Header("File")]
    public string m_playerDataFilename = "playerData.dat";
    public string m_partyDataFilename = "partyData.dat";

    /// <summary>
    /// Seconds between save attempts. Both timers start at 5, so with the default value a flagged
    /// save can run on the very next Update.
    /// </summary>
    public float m_saveRetryFrequency = 5.0f;
    /// <summary>
    /// After this many failed attempts in a row, Update stops retrying until FlagPlayerDataForSave
    /// resets the count.
    /// </summary>
    public int m_maxSaveAttempts = 3;

    [Header("Progression")]
    public int m_maxRoomUnlocked;
    public int m_currentRoom;
    public int m_currentDifficulty;

    [Header("Inventory")]
    public int m_currentGold;

    [Header("Training Slots")]
    public string m_trainingSlot0;
    public string m_trainingSlot1;
    public string m_trainingSlot2;
    public string m_trainingSlot3;

    private static PlayerInfo s_instance;
    private int m_nextRoom = -1;
    /// <summary>
    /// Bit mask of opened chests. The public setter can only add bits to it.
    /// </summary>
    private long m_openedRoomChests = 0;

    private bool m_playerDataNeedSave;
    private int m_playerSaveAttempts;
    private float m_timeSinceLastPlayerSave = 5.0f;

    private bool m_partyDataNeedSave;
    private int m_partySaveAttempts;
    private float m_timeSinceLastPartySave = 5.0f;

    private float m_sfxVolume = 0.8f;
    private float m_musicVolume = 0.8f;

    private HeroParty m_heroParty;

    public int unlockedRooms {
        get { return m_maxRoomUnlocked; }
    }

    public int currentRoom {
        get { return m_currentRoom; }
    }

    public int nextRoom {
        get { return m_nextRoom; }
        set { m_nextRoom = value; }
    }

    public int currentRoomLevel {
        get { return m_currentDifficulty; }
        // Keeps the highest level seen: setting 3 when the level is already 5 leaves 5.
        set { m_currentDifficulty = Math.Max(value, m_currentDifficulty); }
    }

    public int currentGold {
        get { return m_currentGold; }
    }

    public long openedRoomChests {
        get { return m_openedRoomChests; }
        // Uses OR instead of assignment, so bits are never cleared: setting 0b0101 and then 0b0010
        // gives 0b0111.
        set { m_openedRoomChests |= value; }
    }

    public float sfxVolume {
        get { return m_sfxVolume; }
        set {
            // The value is stored even when no AudioManager exists yet; it is only passed on when
            // one is found.
            m_sfxVolume = value;
            AudioManager audioManager = AudioManager.Get();
            if(audioManager != null) {
                audioManager.sfxVolume = value;
            }
        }
    }

    public float musicVolume {
        get { return m_musicVolume; }
        set {
            m_musicVolume = value;
            AudioManager audioManager = AudioManager.Get();
            if (audioManager != null) {
                audioManager.musicVolume = value;
            }
        }
    }

    public string playerDataSaveFilePath {
        get { return Application.persistentDataPath + "/" + m_playerDataFilename; }
    }

    public string partyDataSaveFilePath {
        get { return Application.persistentDataPath + "/" + m_partyDataFilename; }
    }

    public string TrainingSlotGet (int slotNumber) {
        // Slots outside 0 to 3 return null.
        if (slotNumber == 0)
            return m_trainingSlot0;
        else if (slotNumber == 1)
            return m_trainingSlot1;
        else if (slotNumber == 2)
            return m_trainingSlot2;
        else if (slotNumber == 3)
            return m_trainingSlot3;
        return null;
    }

    /// <summary>
    /// Uses the same slot mapping as SetTrainingSlot but does not save. Indices outside 0 to 3 are
    /// ignored.
    /// </summary>
    public void TrainingSlotSet (int slotNumber, string heroName) {
        // Add to new slot value occupied
        if (slotNumber == 0)
            m_trainingSlot0 = heroName;
        else if (slotNumber == 1)
            m_trainingSlot1 = heroName;
        else if (slotNumber == 2)
            m_trainingSlot2 = heroName;
        else if (slotNumber == 3)
            m_trainingSlot3 = heroName;
    }

    /// <summary>
    /// The first matching slot wins and -1 means no match. A null name matches a null slot.
    /// </summary>
    public int HeroInTraining (string heroName) {
        if (m_trainingSlot0 == heroName) return 0;
        if (m_trainingSlot1 == heroName) return 1;
        if (m_trainingSlot2 == heroName) return 2;
        if (m_trainingSlot3 == heroName) return 3;

        return -1;
    }

    private void Awake () {
        // Runs before the single-instance check, so even a duplicate about to be destroyed looks
        // up its HeroParty.
        Utility.GetRequiredComponent(gameObject, ref m_heroParty);

        if (s_instance == null) {
            DontDestroyOnLoad(gameObject);
            s_instance = this;
            // Player data loads before party data.
            LoadPlayerData();
            LoadPartyData();
        }
        else if (s_instance != this) {
            Destroy(gameObject);
        }
    }

    public static PlayerInfo Get () {
        return s_instance;
    }

    private void Update () {
        // Both timers advance every frame. A retry happens only when its data is flagged, the
        // interval has passed, and the attempt count is below the limit.
        m_timeSinceLastPlayerSave += Time.deltaTime;
        if (m_playerDataNeedSave &&
            m_timeSinceLastPlayerSave >= m_saveRetryFrequency &&
            m_playerSaveAttempts < m_maxSaveAttempts) {
            // Retry to save the data since the request failed
            SavePlayerData();
        }

        m_timeSinceLastPartySave += Time.deltaTime;
        if (m_partyDataNeedSave &&
            m_timeSinceLastPartySave >= m_saveRetryFrequency &&
            m_partySaveAttempts < m_maxSaveAttempts) {
            // Retry to save the data since the request failed
            SavePartyData();
        }
    }

    public PlayerData GetPlayerData () {
        // Reads through the properties, which here just return the backing fields.
        PlayerData data = new PlayerData() {
            currentRoom = m_currentRoom,
            currentRoomLevel = currentRoomLevel,
            maxRoomUnlocked = unlockedRooms,
            nextRoom = nextRoom,
            openedRoomChests = openedRoomChests,
            sfxVolume = sfxVolume,
            musicVolume = musicVolume
        };
        return data;
    }

    public PartyData GetPartyData () {
        PartyData partyData = new PartyData();
        // Only filled slots are written; empty ones stay null in the saved struct.
        if (m_heroParty.m_hero0 != null)
            partyData.heroSlot0 = m_heroParty.m_hero0.name;
        if (m_heroParty.m_hero1 != null)
            partyData.heroSlot1 = m_heroParty.m_hero1.name;
        if (m_heroParty.m_hero2 != null)
            partyData.heroSlot2 = m_heroParty.m_hero2.name;
        if (m_heroParty.m_hero3 != null)
            partyData.heroSlot3 = m_heroParty.m_hero3.name;

        // Traning slots start out empty
        if (m_trainingSlot0 != null)
            partyData.trainingSlot0 = m_trainingSlot0;
        if (m_trainingSlot1 != null)
            partyData.trainingSlot1 = m_trainingSlot1;
        if (m_trainingSlot2 != null)
            partyData.trainingSlot2 = m_trainingSlot2;
        if (m_trainingSlot3 != null)
            partyData.trainingSlot3 = m_trainingSlot3;

        return partyData;
    }

    public string GetPlayerDataAsJson () {
        PlayerData data = GetPlayerData();
        return JsonUtility.ToJson(data);
    }

    public void RemoveTrainingSlot (int trainingSlot) {
        SetTrainingSlot(trainingSlot, string.Empty);
    }

    /// <summary>
    /// Saves party data immediately, so each slot change is written without waiting for Update.
    /// </summary>
    public void SetTrainingSlot (int trainingSlot, string heroName) {
        // Add to new slot value
        if (trainingSlot == 0)
            m_trainingSlot0 = heroName;
        else if (trainingSlot == 1)
            m_trainingSlot1 = heroName;
        else if (trainingSlot == 2)
            m_trainingSlot2 = heroName;
        else if (trainingSlot == 3)
            m_trainingSlot3 = heroName;

        SavePartyData();
    }

    public void ResetData () {
        // Writes a fresh player save and resets inventory heroes and items, then reloads the file
        // so the in-memory state matches it.
        BinaryFormatter bf = new BinaryFormatter();

        try {
            FileStream file = File.Create(playerDataSaveFilePath);
            PlayerData playerData = new PlayerData ();
            // The new save has room 1, level 1 and no unlocked rooms, and keeps the current
            // volumes.
            playerData.currentRoom = 1;
            playerData.currentRoomLevel = 1;
            playerData.maxRoomUnlocked = 0;
            playerData.sfxVolume = sfxVolume;
            playerData.musicVolume = musicVolume;

            InventoryManager invManager = InventoryManager.Get();
            InventoryItem[] invItems = invManager.GetComponentsInChildren<InventoryItem>();
            // Every inventory child is reset. Heroes are handled below; any other item is drained
            // with RemoveItemAmount, using a larger amount for Gold.
            for (int i = 0; i < invItems.Length; ++i) {
                InventoryItem invItem = invItems[i];

                HeroItem hero = invItem.GetComponent<HeroItem>();
                if(hero != null) {
                    // The four named heroes keep one copy each and every other hero drops to zero.
                    // All heroes return to level 1 with both equipment slots set to "None".
                    if(hero.name == "HamKnight" ||
                       hero.name == "Genie" ||
                       hero.name == "PyroMage" ||
                       hero.name == "Shaman") {
                        hero.m_currentAmount = 1;
                    } else {
                        hero.m_currentAmount = 0;
                    }
                    hero._SetActiveAbilityLevel(1);
                    hero._SetPassiveAbiliyLevel(1);
                    hero._SetHeroLevel(1);
                    hero.m_equipmentSlot0 = "None";
                    hero.m_equipmentSlot1 = "None";
                } else {
                    // Give bad amount of remove gold
                    if (invItem.name == "Gold")
                        invManager.RemoveItemAmount(invItem.name, 2000000000);
                    else
                        invManager.RemoveItemAmount(invItem.name, 9999);
                }
            }

            // Use this one to trigger learn about training slots tutorial on new game
            invManager.GiveItem("TrainingSlots", 1);
            // The inventory save is only flagged here; it is written elsewhere.
            invManager.FlagDataForSave();

            bf.Serialize (file, playerData);
            m_playerDataNeedSave = false;
            m_playerSaveAttempts = 0;

            Debug.Log (playerDataSaveFilePath + " saved successfully");

            file.Close ();

            // The reload goes through LoadPlayerData. With max room 0, the saved current room 1 is
            // clamped to 0, unless m_currentRoom was already 1, in which case the early return
            // keeps it at 1.
            LoadPlayerData();
        }
        catch (IOException e) {
            Debug.LogError ("Failed to write player data to file " + playerDataSaveFilePath + " : " + e.Message);
        }
    }

    public bool UnlockRoom (int roomNumber) {
        // Only a higher room has any effect. It raises the maximum, flags a save, broadcasts
        // OnRoomUnlocked with the room number, checks achievements, and points m_nextRoom at the
        // new room. A lower or equal room returns false and changes nothing.
        if (roomNumber > m_maxRoomUnlocked) {
            m_maxRoomUnlocked = roomNumber;
            FlagPlayerDataForSave ();

            GameEventArgs eventArgs = new GameEventArgs();
            eventArgs.Add("roomNumber", m_maxRoomUnlocked);
            GameEventBroadcaster.Broadcast(GameEventTrigger.OnRoomUnlocked, gameObject, eventArgs);

            ProgressAchievement();
            
            m_nextRoom = m_maxRoomUnlocked;

            return true;
        }
        return false;
    }
    
    public void ProgressAchievement() {
        // Nothing is reported unless the local user is authenticated. Only the exact maxima 7, 20,
        // 50, 100 and 150 are reported, so a value skipped past by UnlockRoom is never reported,
        // and each report's result is ignored.
        if (!UnityEngine.Social.localUser.authenticated)
            return;
        if (m_maxRoomUnlocked == 7) {
            UnityEngine.Social.ReportProgress("ACHIEVEMENT_ID_ROOM_7", 100.0,
                (bool result) => { return; });
        } else if (m_maxRoomUnlocked == 20) {
            UnityEngine.Social.ReportProgress("ACHIEVEMENT_ID_ROOM_20", 100.0,
                (bool result) => { return; });
        } else if (m_maxRoomUnlocked == 50) {
            UnityEngine.Social.ReportProgress("ACHIEVEMENT_ID_ROOM_50", 100.0,
                (bool result) => { return; });
        } else if (m_maxRoomUnlocked == 100) {
            UnityEngine.Social.ReportProgress("ACHIEVEMENT_ID_ROOM_100", 100.0,
                (bool result) => { return; });
        } else if (m_maxRoomUnlocked == 150) {
            UnityEngine.Social.ReportProgress("ACHIEVEMENT_ID_ROOM_150", 100.0,
                (bool result) => { return; });
        }
    }

    public int SetCurrentRoomIndex (int index) {
        // The equality check runs before clamping, so a current room above the maximum stays
        // unchanged when the same index is passed again.
        if (index == m_currentRoom) //No Change
            return m_currentRoom; 

        // Example: with m_maxRoomUnlocked at 5, an index of 8 becomes 5 and -2 becomes 0.
        index = Mathf.Clamp(index, 0, m_maxRoomUnlocked); //Validate the index is within bounds

        m_currentRoom = index; 
        FlagPlayerDataForSave(); //Flag for save since we made a new unlock

        return m_currentRoom;
    }

    public void UnlockNextRoom () {
        // Unlike UnlockRoom, this does not flag a save, broadcast, or move m_nextRoom.
        m_maxRoomUnlocked++;
    }

    public void FlagPlayerDataForSave () {
        m_playerDataNeedSave = true;
        // Resetting the attempt count lets Update retry even after earlier failures reached the
        // limit.
        m_playerSaveAttempts = 0;
    }

    public void SavePlayerData () {
        // The timer resets before writing, so after a failed write Update waits
        // m_saveRetryFrequency before trying again.
        m_playerSaveAttempts++;
        m_timeSinceLastPlayerSave = 0f;

        BinaryFormatter bf = new BinaryFormatter ();
        try {
            FileStream file = File.Create(playerDataSaveFilePath);
            PlayerData playerData = GetPlayerData();
            bf.Serialize (file, playerData);
            // On success the flag and the attempt count are cleared. If an IOException is thrown,
            // both stay as they were for Update to act on.
            m_playerDataNeedSave = false;
            m_playerSaveAttempts = 0;

            Debug.Log (playerDataSaveFilePath + " saved successfully");

            file.Close ();
        }
        catch (IOException e) {
            Debug.LogError ("Failed to write player data to file " + playerDataSaveFilePath + " : " + e.Message);
        }
    }

    public void SavePartyData () {
        m_partySaveAttempts++;
        m_timeSinceLastPartySave = 0f;

        BinaryFormatter bf = new BinaryFormatter();

        try {
            FileStream file = File.Create(partyDataSaveFilePath);
            PartyData partyData = GetPartyData ();
            bf.Serialize(file, partyData);
            m_partyDataNeedSave = false;
            m_partySaveAttempts = 0;

            Debug.Log(partyDataSaveFilePath + " saved successfully");

            file.Close();
        }
        catch (IOException e) {
            Debug.LogError("Failed to write party data to file " + partyDataSaveFilePath + " : " + e.Message);
        }
    }

    public bool LoadPlayerData () {
        // Load from Saved data
        if (File.Exists (playerDataSaveFilePath)) {
            BinaryFormatter bf = new BinaryFormatter ();
            // The binder limits what Deserialize may create. A stream holding any other type ends
            // in the catch below and returns false.
            bf.Binder = new SaveDataBinder ();
            FileStream file = File.Open(playerDataSaveFilePath, FileMode.Open);
            PlayerData data;
            try {
                data = ( PlayerData ) bf.Deserialize (file);
            }
            catch (SerializationException e) {
                Debug.LogError ("Failed to read player data from file " + playerDataSaveFilePath + " : " + e.Message);
                return false;
            }
            finally {
                file.Close ();
            }
            
            // Lowers the maximum to the saved value, then UnlockRoom raises it back to that value.
            // As a result, the unlock broadcast and achievement check replay only when the
            // in-memory maximum was lower than the saved one.
            m_maxRoomUnlocked = Math.Min(m_maxRoomUnlocked, data.maxRoomUnlocked);
            UnlockRoom(data.maxRoomUnlocked);
            SetCurrentRoomIndex( data.currentRoom );
            // These fields are assigned directly, skipping the setters that would only raise the
            // level or add chest bits, so loading can lower both.
            m_currentDifficulty = data.currentRoomLevel;
            m_openedRoomChests = data.openedRoomChests;
            // Overwrites the m_nextRoom value that UnlockRoom may have just set.
            m_nextRoom = data.nextRoom;

            // Assigned through the properties so an existing AudioManager receives the loaded
            // volumes.
            sfxVolume = data.sfxVolume;
            musicVolume = data.musicVolume;

            CollectableItem invItem = InventoryManager.Get().GetItem("Chest") as CollectableItem;
            if(invItem != null) {
                // Passes the loaded chest mask to the inventory's Chest collection.
                invItem.CombineCollection(m_openedRoomChests);
            }

            // UnlockRoom and SetCurrentRoomIndex can flag a save during loading. Clearing the flag
            // stops Update from writing back what was just read.
            m_playerDataNeedSave = false;

            Debug.Log (playerDataSaveFilePath + " loaded successfully");

            return true;
        }
        // A missing file returns false and leaves every value unchanged.
        return false;
    }

    public bool LoadPartyData () {
        // Load from Saved data
        if (File.Exists (partyDataSaveFilePath)) {
            BinaryFormatter bf = new BinaryFormatter ();
            bf.Binder = new SaveDataBinder ();
            FileStream file = File.Open(partyDataSaveFilePath, FileMode.Open);
            PartyData data;
            try {
                data = ( PartyData ) bf.Deserialize (file);
            }
            catch (SerializationException e) {
                Debug.LogError ("Failed to read party data from file " + partyDataSaveFilePath + " : " + e.Message);
                return false;
            }
            finally {
                file.Close ();
            }

            // Hero names are handed to HeroParty by slot index.
            m_heroParty.SetHeroAtIndex(data.heroSlot0, 0);
            m_heroParty.SetHeroAtIndex(data.heroSlot1, 1);
            m_heroParty.SetHeroAtIndex(data.heroSlot2, 2);
            m_heroParty.SetHeroAtIndex(data.heroSlot3, 3);

            m_trainingSlot0 = data.trainingSlot0;
            m_trainingSlot1 = data.trainingSlot1;
            m_trainingSlot2 = data.trainingSlot2;
            m_trainingSlot3 = data.trainingSlot3;

            Debug.Log (partyDataSaveFilePath + " loaded successfully");

            return true;
        }
        return false;
    }
}
