/*
 * A collectable chest identified by m_chestId that appears only until that id has been collected.
 * Start removes it if the inventory already records the id or the id is negative. Otherwise it
 * listens for its own death, then adds a chest to the inventory, records the id and sends an
 * analytics event. Optionally it blocks game over while it exists, releasing the block on the
 * global OnDefeated event or on destroy.
 */
using UnityEngine;

public class InGameChests : MonoBehaviour
{
    public int m_chestId;

    public bool m_blockGameOver = true;

	private void Start()
	{
        // Destroy is deferred to the end of the frame, so the blocker and the OnDefeated listener
        // below are still added. OnDestroy then removes both.
        CheckChestID();

        if (m_blockGameOver)
        {
            Game.Get().AddGameBlocker(gameObject);
        }

        GameEventBroadcaster.StartListening(GameEventTrigger.OnDefeated, RemoveBlocker);
	}

    private void OnDestroy()
    {
        GameEventBroadcaster.StopListening(GameEventTrigger.OnDefeated, RemoveBlocker);
        // Can run after an earlier OnDefeated call as well. With m_blockGameOver off it does
        // nothing.
        RemoveBlocker();
    }

    private void RemoveBlocker(GameObject sender = null, GameEventArgs args = null)
    {
        if (m_blockGameOver)
        {
            Game.Get().RemoveGameBlocker(gameObject);
        }
    }

    private void CheckChestID()
    {
        bool caught = false;

        CollectableItem item = InventoryManager.Get().GetItem(CollectableItem.CollectableType.Chest.ToString()) as CollectableItem;
        if (item != null)
        {
            caught = item.HasCollected(m_chestId);
        }

        // Negative ids never spawn, whatever the inventory holds.
        if (caught || m_chestId < 0)
        {
            Destroy(gameObject);
        }
        else
        {
            Debug.Log("StartedListening");
            GetComponent<GameEventResponder>().StartListening(GameEventTrigger.OnDeath, AddChestToInventory);
        }
    }

    private void AddChestToInventory(GameObject sender, GameEventArgs args)
    {
        Debug.Log("AddingChest");
        GetComponent<GameEventResponder>().StopListening(GameEventTrigger.OnDeath, AddChestToInventory);

        InventoryManager inventory = InventoryManager.Get();
        // One chest is added to the count, then this id is recorded, so the chest is removed on
        // later loads.
        inventory.GiveItem(CollectableItem.CollectableType.Chest.ToString(), 1);

        CollectableItem chest = inventory.GetItem(CollectableItem.CollectableType.Chest.ToString()) as CollectableItem;
        chest.CollectItem(m_chestId);

        GameSparksManager sparkManager = GameSparksManager.Get();
        // The event name is ChestID followed by the id, for example ChestID7.
        if (sparkManager != null)
        {
            // Storing Spark Event
            string name = "ChestID" + m_chestId.ToString();
            sparkManager.FireChestRecievedAnalytics(name);
        }
    }
};
