/*
 * When purchased, and only if auto-open is set, grants each listed item in its listed count
 * through the inventory manager. It can then remove one copy of itself, so a bundle can be
 * consumed on opening.
 */
using UnityEngine;
using System.Collections.Generic;

public class BundleItem : InventoryItem
{
    [System.Serializable]
    public struct BundleContents
    {
        public InventoryItem bundleItem;
        public int itemCountToAdd;
    }

    public List<BundleContents> m_bundleContents;
    public bool m_oneShotConsume;
    public bool m_autoOpenOnPurchase = true;

    public override void OnPurchased()
    {
        base.OnPurchased();

        if (m_autoOpenOnPurchase)
        {
            OpenBundle();
        }
    }

    void OpenBundle()
    {
        InventoryManager inventory = InventoryManager.Get();

        foreach (BundleContents item in m_bundleContents)
        {
            // Items are given by the referenced asset's name, so each entry needs its bundleItem
            // set.
            var itemName = item.bundleItem.name;
            inventory.GiveItem(itemName, item.itemCountToAdd);
        }

        if (m_oneShotConsume)
        {
            // Removes by this bundle's own name, taking one copy out after its contents have been
            // granted.
            inventory.RemoveItemAmount(name, 1);
        }
    }
}
