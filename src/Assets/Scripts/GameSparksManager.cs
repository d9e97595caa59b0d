/*
 * Connects the game to the GameSparks backend. On Awake the single kept instance signs in through
 * Google Play Games and falls back to device authentication if that fails. Once a player id
 * arrives, it pulls saved progress, party slots, account currencies and virtual goods into
 * PlayerInfo, HeroParty and InventoryManager. Cloud save and load go out as LogEventRequest events
 * with fixed keys, and results are read back from ScriptData; every reply arrives later through a
 * callback. The Fire...Analytics methods build a GSRequestData payload from shared
 * Add...Information helpers and pass it to Analytics. Level start time and starting enemy count
 * are kept in fields between the level-start and level-end events.
 */
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using System;
using System.Collections.Generic;
using SimpleJSON;
using GooglePlayGames;

/// <summary>
/// Scene singleton reached through Get(). Most work is asynchronous: public methods send a request
/// and return at once, and results arrive through callbacks.
/// </summary>
public class GameSparksManager : MonoBehaviour {

    /// <summary>
    /// Set by the first instance to run Awake. Any later instance destroys its own GameObject
    /// instead of replacing this.
    /// </summary>
    static GameSparksManager s_instance;

    /// <summary>
    /// Maps GameSparks currency slots to inventory item names by position: element 0 receives
    /// Currency1, element 1 receives Currency2, and so on. Slots beyond the array's length are
    /// ignored by SetCurrency.
    /// </summary>
    public string[] m_currencyItemNames;

    /// <summary>
    /// Stays null until an authentication response succeeds. IsAuthenticated tests only this field,
    /// so it is what gates the cloud save and load methods.
    /// </summary>
    private string m_playerId = null;
    private string m_authToken;
    private string m_displayName;
    private string m_userId;
    /// <summary>
    /// Null until authentication answers. newPlayer reports false in that case rather than
    /// throwing.
    /// </summary>
    private bool? m_newPlayer = null;
    public string displayName { get { return m_displayName; } }
    public string userId { get { return m_userId; } }
    public bool newPlayer { get { if (m_newPlayer == null) return false; return m_newPlayer.Value; } }

    /// <summary>
    /// Written by FireStartLevelAnalytics and read by GetLevelEndData to measure how long the level
    /// took.
    /// </summary>
    private DateTime m_levelStartTime;
    /// <summary>
    /// Recorded by AddRoomInformation at level start. AddEnemyRoomInformation later subtracts the
    /// remaining enemies from it to get a kill count.
    /// </summary>
    private int m_levelStartEnemyCount;

    public void PrintJSONToFile(GSRequestData jsonData, string fileName)
    {
    }

    /// <summary>
    /// Can return null. The error is logged only outside the editor, but callers receive null in
    /// both cases and must handle it.
    /// </summary>
    public static GameSparksManager Get()
    {
        if (s_instance == null && !Application.isEditor)
        {
            Debug.LogError("Error: GameSparksManager not in scene");
        }
        return s_instance;
    }

    /// <summary>
    /// Keeps the first instance and starts authentication exactly once for it.
    /// </summary>
    void Awake()
    {
        if (s_instance != null)
        {
            // Destroys the whole duplicate GameObject. The return stops the duplicate from
            // overwriting s_instance or starting a second sign-in.
            Destroy(this.gameObject);
            return;
        }

        s_instance = this;

        Authenticate();
    }

    public bool IsAuthenticated()
    {
        // An empty id counts as not signed in, the same as null.
        return !string.IsNullOrEmpty(m_playerId);
    }

    /// <summary>
    /// Does not check IsAuthenticated itself. SyncVirtualGoods inside it does, so currencies can
    /// still be applied while virtual goods are skipped.
    /// </summary>
    public void GetAccountDetails(Action<bool> onComplete = null)
    {
        new AccountDetailsRequest().Send((response) =>
        {
            // Success means only that the response carries no errors. The same flag is handed to
            // onComplete.
            bool success = !response.HasErrors;
            if (success)
            {
                Debug.Log("GameSparks account details recieved");
                // Each of the six currency slots is routed through SetCurrency, which drops null
                // amounts and slots with no configured item name.
                SetCurrency(1, response.Currency1);
                SetCurrency(2, response.Currency2);
                SetCurrency(3, response.Currency3);
                SetCurrency(4, response.Currency4);
                SetCurrency(5, response.Currency5);
                SetCurrency(6, response.Currency6);
                var gsLocation = response.Location;
                SyncVirtualGoods(response.VirtualGoods);
            }
            else
            {
                Debug.LogError("GameSparks Error getting account details from cloud");
            }

            // Runs on both success and failure, after any inventory updates have been applied.
            if (onComplete != null) onComplete(success);            
        });
    }

    /// <summary>
    /// Turns a 1-based currency slot into an array index. For example, with four names configured,
    /// slot 4 uses index 3, while slot 5 returns early because 4 &lt; 5. A null amount, meaning the
    /// account has no value for that slot, also returns early.
    /// </summary>
    void SetCurrency(int currencyNumber, long? amount)
    {
        if (amount == null || m_currencyItemNames.Length < currencyNumber) return;

        int i = currencyNumber - 1;
        string itemName = m_currencyItemNames[i];
        SetItemAmountFromCloud(itemName, (int)amount.Value);
    }

    /// <summary>
    /// Finds the inventory item by name and creates it if it is missing. It then lets the item
    /// reconcile the cloud amount and sends any positive remainder back to the cloud.
    /// </summary>
    void SetItemAmountFromCloud(string itemName, int amount)
    {
        var inventoryManager = InventoryManager.Get();
        var item = inventoryManager.GetItem(itemName);
        if (item == null)
        {
            // If creation also returns null, the sync for this name stops after logging an error;
            // nothing is sent to the cloud.
            item = inventoryManager.CreateInventoryItem(itemName);
            if (item == null)
            {
                Debug.LogError("GameSparks could not set item amount '" + itemName + "'");
                return;
            }
        }
        Debug.Log("GameSparks synced item '" + itemName + "' from cloud");

        // SetAmountFromHighestValue returns a leftover count. When that count is positive, the
        // same number of the item is granted on the cloud through GiveCloudItem.
        int overflow = item.SetAmountFromHighestValue(amount);
        if (overflow > 0)
        {
            Debug.Log("GameSparks sync for item '" + itemName + "' has unresolved amount " + overflow);
            GiveCloudItem(itemName, overflow);
        }
    }

    /// <summary>
    /// Grants the item on the server as a durable purchase of virtual goods using currency type 1,
    /// with the item name as the short code. There is no authentication check and no callback; the
    /// outcome is only logged.
    /// </summary>
    public void GiveCloudItem(string itemName, int amount)
    {
        new BuyVirtualGoodsRequest()
            .SetCurrencyType(1)
            .SetDurable(true)
            .SetQuantity(amount)
            .SetShortCode(itemName)
            .Send((response) =>
            {
                bool success = !response.HasErrors;
                if (success)
                {
                    Debug.Log("GameSparks: item '" + itemName + "' successfully give on cloud");
                }
                else
                {
                    // The error JSON is included in the log so the server's reason can be seen.
                    Debug.Log("GameSparks: failed to give item on cloud '" + itemName + "': " + response.Errors.JSON.ToString());
                }
            });
    }

    /// <summary>
    /// Server-side counterpart to GiveCloudItem: consumes the given quantity of the durable good.
    /// The result is only logged and not reported to the caller.
    /// </summary>
    public void ConsumeCloudItem(string itemName, int amount)
    {
        new ConsumeVirtualGoodRequest()
            .SetDurable(true)
            .SetShortCode(itemName)
            .SetQuantity(amount)
            .Send((response) =>
            {
                bool success = !response.HasErrors;
                if (success)
                {
                    Debug.Log("GameSparks: item '" + itemName + "' successfully consumed on cloud");
                }
                else
                {
                    Debug.Log("GameSparks: failed to consumed item on cloud '" + itemName + "'");
                }
            });
    }

    /// <summary>
    /// Converts the GameSparks virtual goods data to SimpleJSON and treats each key as an item name
    /// and each value as its count. For example, {"Sword":2} becomes
    /// SetItemAmountFromCloud("Sword", 2).
    /// </summary>
    void SyncVirtualGoods(GSData virtualGoodData)
    {
        // Returns silently before authentication, so a call made too early applies no goods at
        // all.
        if (!IsAuthenticated()) return;

        if (virtualGoodData == null) return;

        Debug.Log("GameSparks: Syncing  Virtual goods...");
        JSONObject json = JSONNode.Parse(virtualGoodData.JSON).AsObject;
        foreach (KeyValuePair<string, JSONNode> pair in json)
        {
            // Each entry is wrapped on its own, so an exception for one item is logged and the
            // remaining items still sync.
            try
            {
                string itemName = pair.Key;
                int amount = pair.Value.AsInt;
                Debug.Log("GameSparks: recieved virtual goods data for '" + itemName + "' with amount " + amount);
                SetItemAmountFromCloud(itemName, amount);
            }
            catch (Exception e) { Debug.LogError(e); }
        }
    }

    /// <summary>
    /// Sends the player's progress as attributes on the SAVE_PLAYER event. The attribute names must
    /// match what the backend event expects. Returns without sending when not authenticated or when
    /// PlayerInfo is missing.
    /// </summary>
    public void SavePlayerDataToCloud()
    {
        if (!IsAuthenticated()) return;

        var playerInfo = PlayerInfo.Get();
        if(playerInfo == null)
        {
            Debug.LogError("Player info is null, can't SavePlayerDataToCloud");
            return;
        }
        var playerData = playerInfo.GetPlayerData();

        new LogEventRequest()
            .SetEventKey("SAVE_PLAYER")
            .SetEventAttribute("CURRENT_ROOM", playerData.currentRoom)
            .SetEventAttribute("CURRENT_DIFFICULTY", playerData.currentRoomLevel)
            .SetEventAttribute("MAX_ROOM_UNLOCKED", playerData.maxRoomUnlocked)
            .SetEventAttribute("NEXT_ROOM", playerData.nextRoom)
            .SetEventAttribute("OPENED_ROOM_CHESTS", playerData.openedRoomChests)
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    Debug.Log("GameSparks player data saved to cloud");
                }
                else
                {
                    Debug.LogError("GameSparks Error saving player data to cloud");
                }
            });
    }

    /// <summary>
    /// Asks the backend for saved progress with LOAD_PLAYER and applies it to PlayerInfo. If not
    /// authenticated or PlayerInfo is missing, it returns before sending, and the callback is never
    /// invoked in that case.
    /// </summary>
    public void LoadPlayerDataFromCloud(Action<bool> onLoadRequestFinished = null)
    {
        if (!IsAuthenticated()) return;

        var playerInfo = PlayerInfo.Get();
        if (playerInfo == null)
        {
            Debug.LogError("Player info is null, can't LoadPlayerDataFromCloud");
            return;
        }

        new LogEventRequest()
            .SetEventKey("LOAD_PLAYER")
            .Send((response) =>
            {
                bool success = !response.HasErrors;
                if (success)
                {
                    // The backend's reply is read from ScriptData under the key playerData. A null
                    // here means no record exists, which is logged and not treated as an error.
                    var data = response.ScriptData.GetGSData("playerData");
                    if (data != null)
                    {
                        // Any required key that is absent is logged by GetRequiredInt or
                        // GetRequiredLong and applied as 0.
                        playerInfo.currentRoomLevel = GetRequiredInt("currentDifficulty", data);
                        playerInfo.UnlockRoom(GetRequiredInt("maxRoomUnlocked", data));
                        playerInfo.openedRoomChests = GetRequiredLong("openedRoomChests", data);
                        Debug.Log("GameSparks player data loaded from cloud with :" + data.JSON);
                    }
                    else
                    {
                        Debug.Log("Player doesn't have any party data to load");
                    }
                }
                else
                {
                    Debug.LogError("GameSparks Error loading player data from cloud");
                }

                // Reports true whenever the request had no errors, including when no saved data
                // existed.
                if (onLoadRequestFinished != null) onLoadRequestFinished.Invoke(success);
            });
    }

    /// <summary>
    /// Sends the four hero slots as HERO_0 to HERO_3 on the PARTY_CHANGED event. Skips sending when
    /// not authenticated or PlayerInfo is missing.
    /// </summary>
    public void SavePartyDataToCloud()
    {
        if (!IsAuthenticated()) return;

        var playerInfo = PlayerInfo.Get();
        if (playerInfo == null)
        {
            Debug.LogError("Player info is null, can't SavePlayerDataToCloud");
            return;
        }
        var partyData = playerInfo.GetPartyData();

        new LogEventRequest()
            .SetEventKey("PARTY_CHANGED")
            .SetEventAttribute("HERO_0", partyData.heroSlot0)
            .SetEventAttribute("HERO_1", partyData.heroSlot1)
            .SetEventAttribute("HERO_2", partyData.heroSlot2)
            .SetEventAttribute("HERO_3", partyData.heroSlot3)
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    Debug.Log("GameSparks party data saved to cloud");
                }
                else
                {
                    Debug.LogError("GameSparks Error saving party data to cloud");
                }
            });
    }

    /// <summary>
    /// Loads the four party slots from LOAD_PARTY and writes them into the HeroParty on the
    /// PlayerInfo object, in slot order 0 to 3. As with player data, an early return skips the
    /// callback.
    /// </summary>
    public void LoadPartyDataFromCloud(Action<bool> onLoadRequestFinished = null)
    {
        if (!IsAuthenticated()) return;

        var playerInfo = PlayerInfo.Get();
        if (playerInfo == null)
        {
            Debug.LogError("Player info is null, can't LoadPartyDataFromCloud");
            return;
        }

        new LogEventRequest()
            .SetEventKey("LOAD_PARTY")
            .Send((response) =>
            {
                bool success = !response.HasErrors;
                if (success)
                {
                    // The party record comes back under ScriptData key heroParty. Each slot is
                    // read with GetString and passed straight to SetHeroAtIndex.
                    var data = response.ScriptData.GetGSData("heroParty");
                    if (data != null)
                    {
                        HeroParty party = playerInfo.GetComponent<HeroParty>();
                        party.SetHeroAtIndex(data.GetString("heroSlot0"), 0);
                        party.SetHeroAtIndex(data.GetString("heroSlot1"), 1);
                        party.SetHeroAtIndex(data.GetString("heroSlot2"), 2);
                        party.SetHeroAtIndex(data.GetString("heroSlot3"), 3);
                        Debug.Log("GameSparks party data loaded from cloud with :" + data.JSON);
                    }
                    else
                    {
                        Debug.Log("Player doesn't have any party data to load");
                    }
                }
                else
                {
                    Debug.LogError("GameSparks Error loading party data from cloud");
                }

                if (onLoadRequestFinished != null) onLoadRequestFinished.Invoke(success);
            });
    }

    /// <summary>
    /// Stores one item's metadata on the backend with SAVE_ITEM_METADATA. Unlike the player and
    /// party saves, it reports false to the callback immediately when not authenticated.
    /// </summary>
    public void SaveItemMetadataToCloud(string itemName, string itemMetadataString, Action<bool> onSaveResult = null)
    {
        if (!IsAuthenticated())
        {
            if (onSaveResult != null)
            {
                onSaveResult.Invoke(false);
            }
            return;        
        }

        var request = new LogEventRequest();
        request.SetEventKey("SAVE_ITEM_METADATA");

        // The metadata string is turned into GSRequestData, so it must be JSON text that
        // GSRequestData can parse.
        var itemMetadata = new GSRequestData(itemMetadataString);
        request.SetEventAttribute("ITEM_NAME", itemName);
        request.SetEventAttribute("ITEM_METADATA", itemMetadata);

        request.Send((response) =>
        {
            bool success = !response.HasErrors;
            if (success)
            {
                Debug.Log("GameSparks: item " + itemName + " saved to cloud");
                
            }
            else
            {
                Debug.LogError("GameSparks: Error saving item " + itemName + " to cloud");
            }

            // The callback fires once with the response's success flag, after the result has been
            // logged.
            if (onSaveResult != null)
            {
                onSaveResult.Invoke(success);
            }
        });
    }

    /// <summary>
    /// Fetches metadata for one item, checks that the reply is for the requested item, and loads it
    /// into the local inventory item. When not authenticated, it reports false at once.
    /// </summary>
    public void LoadItemMetadataFromCloud(string itemName, Action<bool> onLoadRequestFinished = null)
    {
        if (!IsAuthenticated())
        {
            if (onLoadRequestFinished != null) onLoadRequestFinished.Invoke(false);
            return;
        }

        new LogEventRequest()
            .SetEventKey("LOAD_ITEM_METADATA")
            .SetEventAttribute("ITEM_NAME", itemName)
            .Send((response) =>
            {
                bool success = !response.HasErrors;
                if (success)
                {
                    var data = response.ScriptData.GetGSData("itemData");
                    if (data != null)
                    {
                        string returnedItemName = data.GetString("itemName");
                        // On a name mismatch it reports false and returns, so the callback at the
                        // end is not reached a second time. For example, asking for "Sword" and
                        // receiving "Shield" gives one false result.
                        if (returnedItemName != itemName)
                        {
                            Debug.LogError("GameSparks: item data did not match the item returned from colud data expecting: " + itemName + " got: " + returnedItemName);
                            if (onLoadRequestFinished != null) onLoadRequestFinished.Invoke(false);
                            return;
                        }

                        var item = InventoryManager.Get().GetItem(returnedItemName);
                        var itemData = data.GetGSData("metaData");
                        // If the item is not in the inventory or the reply has no metaData,
                        // nothing is loaded, yet the callback below still reports true.
                        if (item != null && itemData != null)
                        {
                            // The cloud data is applied first and then the item is flagged for
                            // saving, so the flagged state includes the loaded values.
                            item.LoadDataIntoItem(itemData.JSON);
                            item.FlagDataForSave();
                            Debug.Log("GameSparks item data for '" + itemName + "' loaded from cloud with :" + data.JSON);
                        }
                    }
                    else
                    {
                        Debug.Log("Player doesn't have any item data for '" + itemName + "' to load");
                    }
                }
                else
                {
                    Debug.LogError("GameSparks Error loading item data for '" + itemName + "' from cloud");
                }
                

                if (onLoadRequestFinished != null) onLoadRequestFinished.Invoke(success);
            });
    }

    /// <summary>
    /// Reads heroLevel from the HeroItem component on the inventory's item info for that name.
    /// There are no null checks, so an unknown name throws.
    /// </summary>
    int GetHeroLevel(string heroName)
    {
        var inventory = InventoryManager.Get();
        var heroItem = inventory.GetItemInfo(heroName);
        var heroSpecifics = heroItem.GetComponent<HeroItem>();

        return heroSpecifics.heroLevel;
    }

    /// <summary>
    /// Common player fields added to almost every analytics payload: levelNumber from
    /// m_currentRoom, currentGold from the inventory count of "Gold", and maxLevelReached from
    /// m_maxRoomUnlocked.
    /// </summary>
    void AddPlayerInformation(GSRequestData jsonData)
    {
        var playerInfo = PlayerInfo.Get();
        int roomLevel = playerInfo.m_currentRoom;
        int goldOnHand = InventoryManager.Get().GetItemCount("Gold");
        int roomsUnlocked = playerInfo.m_maxRoomUnlocked;

        jsonData.Add("levelNumber", roomLevel);
        jsonData.Add("currentGold", goldOnHand);
        jsonData.Add("maxLevelReached", roomsUnlocked);        
    }

    /// <summary>
    /// Builds a map from each filled party slot's hero m_name to that hero's level. Empty slots are
    /// skipped, so an empty party sends an empty heroStats map. Two heroes with the same m_name
    /// keep only the later slot's level.
    /// </summary>
    void AddHeroInformation(GSRequestData jsonData)
    {
        var playerInfo = PlayerInfo.Get();
        var heroParty = playerInfo.GetComponent<HeroParty>();
        
        Dictionary<string, int> heroStats = new Dictionary<string, int>();
        // The map key uses m_name, while the level lookup passes the object's name to
        // GetHeroLevel.
        if (heroParty.m_hero0 != null) heroStats[heroParty.m_hero0.m_name] = GetHeroLevel(heroParty.m_hero0.name);
        if (heroParty.m_hero1 != null) heroStats[heroParty.m_hero1.m_name] = GetHeroLevel(heroParty.m_hero1.name);
        if (heroParty.m_hero2 != null) heroStats[heroParty.m_hero2.m_name] = GetHeroLevel(heroParty.m_hero2.name);
        if (heroParty.m_hero3 != null) heroStats[heroParty.m_hero3.m_name] = GetHeroLevel(heroParty.m_hero3.name);

        jsonData.Add("heroStats", heroStats);
    }

    void AddGameInformation(GSRequestData jsonData)
    {
        var game = Game.Get();
        jsonData.Add("numberOfTurns", game.numberOfTurns);
    }

    /// <summary>
    /// Survivors are all Hero components currently under the room, listed by m_name. Each filled
    /// party slot whose hero's name is not in that list is added to deadHeroes.
    /// </summary>
    void AddHeroRoomInformation(GSRequestData jsonData)
    {
        var room = Room.Get();        
        Hero[] roomHeroes = room.GetComponentsInChildren<Hero>();
        List<string> survivers = new List<string>();
        foreach (Hero h in roomHeroes)
        {
            survivers.Add(h.m_name);
        }

        var playerInfo = PlayerInfo.Get();
        var heroParty = playerInfo.GetComponent<HeroParty>();
        var deadHeros = new List<string>();
        // The upper bound includes PARTY_SLOT_3, so slots 0 through 3 are checked.
        for (int i = 0; i <= (int)HeroParty.PartySlot.PARTY_SLOT_3; ++i)
        {
            var hero = heroParty.GetHeroDirect(i);
            if (hero == null) continue;

            string heroName = hero.name;
            if (!survivers.Contains(heroName))
            {
                deadHeros.Add(heroName);
            }
        }

        jsonData.Add("survivingHeroes", survivers);
        jsonData.Add("deadHeroes", deadHeros);
    }

    /// <summary>
    /// Kills are the starting enemy count minus the Enemy components still under the room. For
    /// example, 8 at start with 3 remaining reports 5 killed. The result depends on
    /// AddRoomInformation(false) having stored the starting count for this level.
    /// </summary>
    void AddEnemyRoomInformation(GSRequestData jsonData)
    {
        var room = Room.Get();
        Enemy[] roomEnemies = room.GetComponentsInChildren<Enemy>();
        int enemiesInLevel = m_levelStartEnemyCount;
        int enemiesKilled = (enemiesInLevel - roomEnemies.Length);
        jsonData.Add("enemiesInLevel", m_levelStartEnemyCount);
        jsonData.Add("enemiesKilled", enemiesKilled);
    }

    /// <summary>
    /// Always adds roomDifficulty. At level start (endGame false) it only records the enemy count.
    /// At level end it adds hero and enemy outcomes and the amount of the first reward whose id is
    /// "Gold".
    /// </summary>
    void AddRoomInformation(GSRequestData jsonData,bool endGame)
    {
        var room = Room.Get();
        float roomDifficulty = room.m_baseDifficulty;
        jsonData.Add("roomDifficulty", roomDifficulty);
        
        if (endGame)
        {
            AddHeroRoomInformation(jsonData);
            AddEnemyRoomInformation(jsonData);
            foreach (var reward in room.m_rewards)
            {
                if(reward.rewardId == "Gold")
                {
                    jsonData.Add("goldEarned", reward.amount);
                    // The loop stops at the first match, so only one goldEarned value is ever
                    // added even if several Gold rewards exist.
                    break;
                }
            }
        }
        else
        {
            // This stored count is the baseline later used for enemiesInLevel and enemiesKilled.
            m_levelStartEnemyCount = room.numberOfEnemies;
        }

    }

    /// <summary>
    /// Builds the LevelEnd payload. Any game result other than Victorious is reported as "Lose".
    /// </summary>
    GSRequestData GetLevelEndData()
    {
        var jsonData = new GSRequestData();

        // Elapsed time is floored to whole seconds since FireStartLevelAnalytics ran. For example,
        // 95.7 seconds is sent as 95.
        float timeToComplete = Mathf.FloorToInt((float)(DateTime.Now - m_levelStartTime).TotalSeconds);
        jsonData.Add("timeToFinishLevel", timeToComplete);
        if (Game.Get().result == Game.Result.Victorious)
        {
            jsonData.Add("gameState", "Win");

        }
        else
        {
            jsonData.Add("gameState", "Lose");

        }

        AddPlayerInformation(jsonData);
        AddHeroInformation(jsonData);        
        // Passing true adds the end-of-level hero, enemy and gold details.
        AddRoomInformation(jsonData,true);

        return jsonData;
    }

    /// <summary>
    /// Must run at level start, because AddRoomInformation(false) sets the enemy baseline that
    /// end-of-level and end-of-turn kill counts subtract from.
    /// </summary>
    GSRequestData GetLevelStartData()
    {
        var jsonData = new GSRequestData();

        AddPlayerInformation(jsonData);
        AddHeroInformation(jsonData);
        AddRoomInformation(jsonData,false);

        return jsonData;
    }

    /// <summary>
    /// End-of-turn snapshot: turn count, player info, surviving and dead heroes, and enemies killed
    /// so far against the level-start baseline.
    /// </summary>
    GSRequestData GetEndTurnData()
    {
        var jsonData = new GSRequestData();

        AddGameInformation(jsonData);
        AddPlayerInformation(jsonData);
        AddHeroRoomInformation(jsonData);
        AddEnemyRoomInformation(jsonData);
              
        return jsonData;
    }

    GSRequestData GetCoinSpendData(string purchaseName, int purchaseLevel, int coinsSpent)
    {
        var jsonData = new GSRequestData();

        AddPlayerInformation(jsonData);
        jsonData.Add("purchaseName", purchaseName);
        jsonData.Add("purchaseLevel", purchaseLevel);
        jsonData.Add("coinsSpent", coinsSpent);

        return jsonData;
    }

    /// <summary>
    /// Shared by the attempt, success and failure consumable events. consumableCount is the
    /// inventory count at the moment the event is built.
    /// </summary>
    GSRequestData GetUseConsumableData(string consumableName)
    {
        var jsonData = new GSRequestData();

        AddGameInformation(jsonData);
        AddPlayerInformation(jsonData);
        AddHeroRoomInformation(jsonData);
        AddEnemyRoomInformation(jsonData);
        
        //consumable count
        jsonData.Add("consumableName", consumableName);
        var inventory = InventoryManager.Get();
        int ownedCount = inventory.GetItemCount(consumableName);
        jsonData.Add("consumableCount", ownedCount);
               
        return jsonData;
    }

    GSRequestData GetChestOpenData()
    {
        var jsonData = new GSRequestData();

        AddPlayerInformation(jsonData);
        return jsonData;
    }

    GSRequestData GetMenuOpenData(string menuName,string menuInfo)
    {
        var jsonData = new GSRequestData();

        AddPlayerInformation(jsonData);
        jsonData.Add("MenuName", menuName);
        jsonData.Add("MenuInfo", menuInfo);


        return jsonData;
    }

    GSRequestData GetChestRecieved(string chestSource)
    {
        var jsonData = new GSRequestData();

        AddPlayerInformation(jsonData);
        jsonData.Add("ChestSource", chestSource);

        return jsonData;
    }

    GSRequestData GetIAPPurchase(string IAPName)
    {
        var jsonData = new GSRequestData();

        AddPlayerInformation(jsonData);
        jsonData.Add("IAPName", IAPName);

        return jsonData;
    }

    /// <summary>
    /// ItemPrice is sent as a string. The inventory must hold item info of type EquipmentItem under
    /// this name, or reading goldValue throws.
    /// </summary>
    GSRequestData GetSellItem(string itemName)
    {
        var jsonData = new GSRequestData();

        AddPlayerInformation(jsonData);
        jsonData.Add("ItemName", itemName);

        var inventory = InventoryManager.Get();
        int itemValue = inventory.GetItemInfo<EquipmentItem>(itemName).goldValue;
        jsonData.Add("ItemPrice", itemValue.ToString());

        return jsonData;
    }

    GSRequestData GetSendToTrainingAnalytics(string heroName,string upgradeType,string upgradeLevel)
    {
        var jsonData = new GSRequestData();

        AddPlayerInformation(jsonData);
        jsonData.Add("heroName", heroName);
        jsonData.Add("upgradeType", upgradeType);
        jsonData.Add("upgradeLevel", upgradeLevel);

        return jsonData;

    }

    /// <summary>
    /// Reports the equip or unequip target together with the hero's level and the item in the other
    /// equipment slot.
    /// </summary>
    GSRequestData GetEquipHeroAnalytics(string heroName,string itemName,int itemSlot)
    {
        var jsonData = new GSRequestData();

        AddPlayerInformation(jsonData);
        //addequipment
        jsonData.Add("EquippedItem", itemName);

        var inventory = InventoryManager.Get();

        //addHeroLevel
        //addItemSlot
        var heroInfo = inventory.GetItemInfo<HeroItem>(heroName);
        jsonData.Add("ItemSlot", itemSlot.ToString());
        jsonData.Add("HeroLevel", heroInfo.heroLevel);

        //addItemInOtherSlot
        if(itemSlot==0)
            jsonData.Add("OtherItem", heroInfo.equipmentSlot1);
        else
            jsonData.Add("OtherItem", heroInfo.equipmentSlot0);

        return jsonData;
    }

    /// <summary>
    /// Player info only; shared by the three FirstLevel tutorial events.
    /// </summary>
    GSRequestData GetFirstFlickAnalytics()
    {
        var jsonData = new GSRequestData();

        AddPlayerInformation(jsonData);
        return jsonData;
    }

    GSRequestData GetWatchAdAnalytics(string placementName)
    {
        var jsonData = new GSRequestData();

        AddPlayerInformation(jsonData);
        jsonData.Add("AdPlacementName", placementName);
        
        return jsonData;
    }

    /// <summary>
    /// The start time is taken after the event is sent, so the end-of-level duration is measured
    /// from this call.
    /// </summary>
    public void FireStartLevelAnalytics()
    {
        var jsonData = GetLevelStartData();
        PrintJSONToFile(jsonData, "StartLevel");
        Analytics("LevelStart", jsonData);
        m_levelStartTime = DateTime.Now;
    }

    public void FireFirstLevelAnalytics()
    {
        var jsonData = GetFirstFlickAnalytics();
        Analytics("FirstLevelStart", jsonData);
        Debug.Log("FirstLevelStart");
    }

    public void FireFirstLevelPullBack()
    {
        var jsonData = GetFirstFlickAnalytics();
        Analytics("FirstLevelPulledBack", jsonData);
        Debug.Log("FirstLevelPulledBack");
    }

    public void FireFirstLevelFlickHarder()
    {
        var jsonData = GetFirstFlickAnalytics();
        Analytics("FirstLevelFlickHarder", jsonData);
        Debug.Log("FirstLevelFlickHarder");
    }

    public void FireEndLevelAnalytics(string levelEndCondition)
    {
        var jsonData = GetLevelEndData();
        // The end condition is added after GetLevelEndData, so it travels alongside the win/lose
        // gameState.
        jsonData.Add("levelEndCondition", levelEndCondition);

        PrintJSONToFile(jsonData, "EndLevel");
        Analytics("LevelEnd", jsonData);
    }

    public void FireEndTurnAnalytics()
    {
        var jsonData = GetEndTurnData();
        PrintJSONToFile(jsonData, "EndTurn");
        Analytics("EndTurn", jsonData);
    }

    public void FireUseConsumableSuccessAnalytics(string consumableName)
    {
        var jsonData = GetUseConsumableData(consumableName);
        PrintJSONToFile(jsonData, "UseConsumableSuccess");
        Analytics("UseConsumableSuccess", jsonData);
    }

    public void FireUseConsumableFailedAnalytics(string consumableName,string failureName)
    {
        var jsonData = GetUseConsumableData(consumableName);
        jsonData.Add("FailureReason", failureName);

        PrintJSONToFile(jsonData, "UseConsumableFailure");
        Analytics("UseConsumableFailure", jsonData);
    }

    public void FireUseConsumableAttemptAnalytics(string consumableName)
    {
        var jsonData = GetUseConsumableData(consumableName);
        PrintJSONToFile(jsonData, "UseConsumableAttempt");
        Analytics("UseConsumableAttempt", jsonData);
    }

    /// <summary>
    /// The list of chest contents is added to the payload as given.
    /// </summary>
    public void FireChestOpenedAnalytics(List<string> chestContents)
    {
        var jsonData = GetChestOpenData();
        jsonData.Add("chestContents", chestContents);
        PrintJSONToFile(jsonData, "ChestOpened");
        Analytics("chestContents", jsonData);
    }

    public void FireCoinSpendAnalytics(string purchaseName, int purchaseLevel, int goldCost)
    {
        var jsonData = GetCoinSpendData(purchaseName, purchaseLevel, goldCost);
        PrintJSONToFile(jsonData, "CoinSpend");
        Analytics("CoinSpend", jsonData);
    }

    public void FireMenuOpenedAnalytics(string menuName, string menuInfo)
    {
        var jsonData = GetMenuOpenData(menuName, menuInfo);
        PrintJSONToFile(jsonData, "MenuOpened");
        Analytics("MenuOpened", jsonData);
    }

    public void FireChestRecievedAnalytics(string chestSource)
    {
        var jsonData = GetChestRecieved(chestSource);
        PrintJSONToFile(jsonData, "ChestRecieved");
        Analytics("ChestRecieved", jsonData);
    }

    public void FireIAPAttemptAnalytics(string IAPName)
    {
        var jsonData = GetIAPPurchase(IAPName);
        PrintJSONToFile(jsonData, "IAPAttempt");
        Analytics("IAPAttempt", jsonData);
    }

    public void FireIAPSuccessAnalytics(string IAPName)
    {
        var jsonData = GetIAPPurchase(IAPName);
        PrintJSONToFile(jsonData, "IAPSuccess");
        Analytics("IAPSuccess", jsonData);
    }

    public void FireIAPFailedAnalytics(string IAPName, string failReason)
    {
        var jsonData = GetIAPPurchase(IAPName);
        jsonData.Add("FailureReason", failReason);
        PrintJSONToFile(jsonData, "IAPFailed");
        Analytics("IAPFailed", jsonData);
    }

    public void FireSellItemAnalytics(string itemName)
    {
        var jsonData = GetSellItem(itemName);
        PrintJSONToFile(jsonData, "SellItem");
        Analytics("SellItem", jsonData);
    }

    /// <summary>
    /// Builds the same payload for both cases; finishTraining only chooses which event key is sent.
    /// </summary>
    public void FireTrainingAnalytics(string heroName,string upgradeType,string upgradeLevel, bool finishTraining)
    {
        var jsonData = GetSendToTrainingAnalytics(heroName, upgradeType,upgradeLevel);
        if (!finishTraining)
        {
            PrintJSONToFile(jsonData, "SendToTraining");
            Analytics("SendToTraining", jsonData);
        }
        else
        {
            PrintJSONToFile(jsonData, "FinishTraining");
            Analytics("FinishTraining", jsonData);
        }
    }

    /// <summary>
    /// Same payload for equip and unequip; the unequip flag selects the event key.
    /// </summary>
    public void FireEquipHeroAnalytics(string heroName,string itemName,int itemSlot, bool unequip)
    {
        var jsonData = GetEquipHeroAnalytics(heroName,itemName, itemSlot);
        if (!unequip)
        {
            PrintJSONToFile(jsonData, "EquipHero");
            Analytics("EquipHero", jsonData);
        }
        else
        {
            PrintJSONToFile(jsonData, "UnequipHero");
            Analytics("UnequipHero", jsonData);
        }
    }

    public void FireWatchAdOfferAnalytics(string placementName)
    {
        var jsonData = GetWatchAdAnalytics(placementName);
        PrintJSONToFile(jsonData, "WatchAdOffer");
        Analytics("WatchAdOffer", jsonData);
    }

    public void FireWatchAdAttemptAnalytics(string placementName)
    {
        var jsonData = GetWatchAdAnalytics(placementName);
        PrintJSONToFile(jsonData, "WatchAdAttempt");
        Analytics("WatchAdAttempt", jsonData);
    }

    public void FireWatchAdSuccessAnalytics(string placementName)
    {
        var jsonData = GetWatchAdAnalytics(placementName);
        PrintJSONToFile(jsonData, "WatchAdSuccess");
        Analytics("WatchAdSuccess", jsonData);
    }

    /// <summary>
    /// The failure reason is added on top of the shared ad payload.
    /// </summary>
    public void FireWatchAdFailAnalytics(string placementName, string failureReason)
    {
        var jsonData = GetWatchAdAnalytics(placementName);
        jsonData.Add("FailureReason", failureReason);
        PrintJSONToFile(jsonData, "WatchAdFail");
        Analytics("WatchAdFailure", jsonData);
    }
    
    /// <summary>
    /// Sends one analytics event with token as its key and jsonData as its data when not null. It
    /// does not check authentication. The request is marked durable.
    /// </summary>
    public void Analytics(string token, GSRequestData jsonData)
    {
        try
        {
            var request = new AnalyticsRequest();
            request.SetKey(token);
            if (jsonData != null)
            {
                request.SetData(jsonData);
            }
            // The response callback only logs; errors in the response are warnings and are not
            // passed back to the Fire methods.
            request.SetDurable(true).Send((response) =>
            {

                if (response.HasErrors)
                {
                    Debug.LogWarning("Analytics : [" + token + "]: error(s) in response");
                }
                else
                {
                    Debug.Log("Analytics : [" + token + "] sent successfully");
                }
            
            });
        }
        catch (Exception e)
        {
            Debug.LogError("Error while sending analytics request: " + e);
        }
    }

    /// <summary>
    /// Called only after the id fields have been set, so the IsAuthenticated checks inside these
    /// loads pass. The three requests run independently and may finish in any order.
    /// </summary>
    void OnAuthenticated()
    {        
        LoadPlayerDataFromCloud();
        LoadPartyDataFromCloud();
        GetAccountDetails();
    }

    /// <summary>
    /// On the Windows and macOS editors no sign-in is attempted. The player id stays null there,
    /// and every method gated by IsAuthenticated returns early.
    /// </summary>
    void Authenticate()
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            return;
        }

        AuthenticateWithGooglePlay();
    }

    /// <summary>
    /// Play Games must be activated before Social.localUser.Authenticate so the sign-in goes
    /// through it. If that sign-in fails, device authentication is tried. If the later
    /// GooglePlayConnectRequest fails, only an error is logged and no fallback is tried.
    /// </summary>
    void AuthenticateWithGooglePlay()
    {
        GooglePlayGames.PlayGamesPlatform.Activate();
        Social.localUser.Authenticate((bool success) =>
        {
            if (success)
            {
                Debug.Log("Successfully Logged in to google play games platform!");
                // The server auth code obtained after sign-in is exchanged with GameSparks through
                // GooglePlayConnectRequest, together with the local user's name as display name.
                PlayGamesPlatform.Instance.GetServerAuthCode((status, authCode) =>
                {
                    // The status is only logged; the connect request is sent whatever the status
                    // was.
                    Debug.Log("GetServerAuthCode Status: " + status);
                    var request = new GooglePlayConnectRequest();
                    request.SetCode(authCode);
                    request.SetDisplayName(Social.localUser.userName);
                    request.SetRedirectUri("http://www.gamesparks.com/oauth2callback");
                    Debug.Log("GooglePlayConnectRequest Attempting connection with access code");
                    request.Send((response)=>
                    {
                        if (!response.HasErrors)
                        {
                            Debug.Log(response.DisplayName + " Logged In with player id " + response.UserId);
                            // The same UserId fills both m_playerId and m_userId. m_playerId must
                            // be set before OnAuthenticated so its loads are allowed to run.
                            m_playerId = response.UserId;
                            m_authToken = response.AuthToken;
                            m_displayName = response.DisplayName;
                            m_newPlayer = response.NewPlayer;
                            m_userId = response.UserId;

                            OnAuthenticated();
                        }
                        else
                        {
                            Debug.LogError("GooglePlayConnectRequest Error connecting");
                        }
                    });

                });
            }
            else
            {
                Debug.LogError("Google play Login Failed!");
                Debug.Log("Attempting device Authentication fallback");
                AuthenticateWithDeviceID();
            }
        });
    }

    /// <summary>
    /// Device-based sign-in with GameSparks. A non-empty displayNameOveride replaces the display
    /// name returned by the server; a null or empty one keeps the server's name.
    /// </summary>
    void AuthenticateWithDeviceID(string displayNameOveride = null)
    {
        var request = new DeviceAuthenticationRequest();
        request.Send((response) =>
        {
            if (!response.HasErrors)
            {
                Debug.Log("Got player id: " + response.UserId);
                m_playerId = response.UserId;
                m_authToken = response.AuthToken;
                m_displayName = string.IsNullOrEmpty(displayNameOveride) ? response.DisplayName : displayNameOveride;
                m_newPlayer = response.NewPlayer;
                m_userId = response.UserId;
                Debug.Log("Device authenticated");

                OnAuthenticated();
            }
            else
            {
                // A failure here is only logged, so the player stays unauthenticated for the rest
                // of the session.
                Debug.LogError("Error authenticating device");
            }
        });
    }

    /// <summary>
    /// Reads a long that the caller treats as required. When the key is missing or null it logs the
    /// key and returns 0 instead of throwing.
    /// </summary>
    long GetRequiredLong(string key, GSData dataSet)
    {
        var val = dataSet.GetLong(key);
        if (val == null)
        {
            Debug.LogError("Error getting long value from GSData set using required key " + key);
            return 0;
        }

        return (long)val;
    }

    /// <summary>
    /// Int version of the same rule: a missing key is logged and 0 is returned.
    /// </summary>
    int GetRequiredInt(string key, GSData dataSet)
    {
        var val = dataSet.GetInt(key);
        if (val == null)
        {
            Debug.LogError("Error getting int value from GSData set using required key " + key);
            return 0;
        }

        return (int)val;
    }

    /// <summary>
    /// String version: a missing key is logged and an empty string is returned rather than null.
    /// </summary>
    string GetRequiredString(string key, GSData dataSet)
    {
        var val = dataSet.GetString(key);
        if (val == null)
        {
            Debug.LogError("Error getting int value from GSData set using required key " + key);
            return string.Empty;
        }

        return val;
    }

}
