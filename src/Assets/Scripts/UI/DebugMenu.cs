/*
 * Button handlers for a debug menu that change player progress, inventory and input settings
 * through the game's singleton managers. Each method stands alone and takes effect when it is
 * called.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class DebugMenu : MonoBehaviour {

    public void SkipCurrentLevel()
    {
        PlayerInfo playerInfo = PlayerInfo.Get();
        int currentMaxRoomUnlocked = playerInfo.m_maxRoomUnlocked;
        // Unlocks the room one past the highest one unlocked so far.
        playerInfo.UnlockRoom(currentMaxRoomUnlocked + 1);
    }

    public void UnlockAllLevels()
    {
        // The total room count is what gets passed to UnlockRoom.
        int numOfRooms = RoomLoader.Get().m_rooms.Count;

        PlayerInfo playerInfo = PlayerInfo.Get();
        playerInfo.UnlockRoom(numOfRooms);
    }

    public void ResetAllPlayerData()
    {
        PlayerInfo playerInfo = PlayerInfo.Get();
        playerInfo.ResetData();
    }

    public void Give1000000gold()
    {
        InventoryManager inventory = InventoryManager.Get();
        inventory._AddItemAmount("Gold", 1000000);

    }

    public void RemoveAllGold()
    {
        InventoryManager inventory = InventoryManager.Get();
        // Removes a fixed amount of two billion rather than reading the current count first.
        inventory.RemoveItemAmount("Gold", 2000000000);
    }

    public void UnlockAllHeroes()
    {
        InventoryManager inventoryManager = InventoryManager.Get();
        inventoryManager.DebugGiveHeroes();
    }

    public void GiveAllItems()
    {
        InventoryManager inventoryManager = InventoryManager.Get();
        inventoryManager.DebugGiveItems();
    }

    public void GiveChests()
    {
        InventoryManager inventoryManager = InventoryManager.Get();
        inventoryManager._AddItemAmount("Chest", 10);
    }

    public void AddTrainingSlot()
    {
        InventoryManager inventory = InventoryManager.Get();
        // Cycles the slot count: at 4 it drops back to 1 by removing 3, otherwise it adds one.
        // Repeated presses starting from 1 go 2, 3, 4, 1.
        if (inventory.GetItemCount("TrainingSlots") == 4)
        {
            inventory.RemoveItemAmount("TrainingSlots", 3);
        }
        else{
            inventory._AddItemAmount("TrainingSlots", 1);
        }
    }

    public void ToggleFrezeType(SuperTextMesh text)
    {
        Game.ToggleFreezeMethod();
        // Refreshes the button label after toggling so it shows the new mode.
        text.Text = "Freeze Type: " + Game.GetFreezeMethodString().ToUpper();
    }

    public void TogglePickType(SuperTextMesh text)
    {
        TouchSceneQuery.TogglePickMethod();
        text.Text = "Pick Type: " + TouchSceneQuery.GetPickMethodString().ToUpper();
    }

    public void ExitDebugMenu()
    {
        AppController.Get().RestartRoom();
    }

    /// <summary>
    /// Logs the enemy stat multiplier for rooms 1 to 199 by setting the current room index before
    /// each ScaleEnemyStat call. The index is left at 199 afterwards.
    /// </summary>
    public void TestRoomBalanceValues()
    {
        int start = 1;
        int end = 200;

        RoomBalanceController roomBalance = RoomBalanceController.Get();
        for (int i = start; i < end; ++i)
        {
            PlayerInfo.Get().SetCurrentRoomIndex(i);
            float multiplier = roomBalance.ScaleEnemyStat(1.0f);
            Debug.Log("Room " + i + " has multiplier: " + multiplier);
        }
    }

    public void LevelUpAllHeroes()
    {
        // Each hero gets one LevelUpHero call per press.
        InventoryManager inventoy = InventoryManager.Get();
        List<HeroItem> heroes = inventoy.GetAllItemsOfType<HeroItem>();
        foreach (HeroItem h in heroes)
        {
            h.LevelUpHero();
        }
    }

    public void LevelUpAllAbilities()
    {
        InventoryManager inventory = InventoryManager.Get();
        List<HeroItem> heroes = inventory.GetAllItemsOfType<HeroItem>();
        foreach (HeroItem h in heroes)
        {
            // Heroes already at ability level 6 or above are skipped, and each press raises each
            // ability by at most one call.
            if(h.activeAbilityLevel < 6)
            {
                h.LevelUpActiveAbility();
            }
            if(h.passiveAbilityLevel < 6)
            {
                h.LevelUpPassiveAbility();
            }
        }
    }
}
