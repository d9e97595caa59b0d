/*
 * Drives the equipment tab of the character sheet. It builds one list entry per owned equipment
 * item as a child of this object, shows the stats of the selected or equipped item, and equips,
 * unequips and sells items for the hero the character sheet currently shows.
 * m_equipmentInInventory maps item names to their list entries; UpdateItemVisualCount creates
 * missing entries and drops names whose visible count falls to zero. m_itemSlot picks which of the
 * hero's two equipment slots these actions use, and m_itemSelected holds the highlighted entry or
 * null. Most methods first refresh m_activeCharacter from the character sheet so they act on the
 * hero shown at that moment.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EquipmentManager : MonoBehaviour
{
    /// <summary>
    /// Maps each item name to its list entry. UpdateItemList rebuilds it, only
    /// InstantiateInventoryItem adds to it, and UpdateItemVisualCount removes names whose count
    /// runs out.
    /// </summary>
    private Dictionary<string, GameObject> m_equipmentInInventory;
    /// <summary>
    /// The highlighted list entry, or null when nothing is selected; DeselectItem sets it back to
    /// null.
    /// </summary>
    private GameObject m_itemSelected;
    private HeroItem m_activeCharacter;

    public CharacterSheetManager m_characterSheet;
    public CharacterSelectionManager m_characterSelection;

    public GameObject m_itemPrefab;

    public SuperTextMesh m_itemDescription;

    public GameObject m_itemSlot0;
    public GameObject m_itemSlot1;

    public GameObject m_itemSlot0OnVisual;
    public GameObject m_itemSlot1OnVisual;

    public GameObject m_equipButton;
    public GameObject m_sellButton;

    public UndoItemPurchase m_undoSaleButton;

    public GameObject m_itemMenu;
    /// <summary>
    /// Set while the item menu is open, so OpenEquipmentMenu plays the in animation and broadcasts
    /// the analytics event only once per opening.
    /// </summary>
    private bool m_itemMenuOpen;
    /// <summary>
    /// The hero equipment slot being edited, 0 or 1. SetItemSlot also stores any other number, and
    /// the slot-based methods then skip their slot work or show no equipped item.
    /// </summary>
    private int m_itemSlot;

    public SuperTextMesh m_itemSellPrice;

    public SuperTextMesh m_bonusStrength;
    public SuperTextMesh m_bonusHealth;

    public SuperTextMesh m_itemFlavourName;

    public GameObject m_1Star;
    public GameObject m_2Star;

    /// <summary>
    /// Colours that SetColor applies to stat numbers above zero, below zero and at zero.
    /// </summary>
    public Color32 m_positiveColor;
    public Color32 m_negativeColor;
    public Color32 m_zeroColor;

    private static EquipmentManager s_instance;
    public static EquipmentManager Get()
    {
        return s_instance;
    }

    /// <summary>
    /// With nothing selected and nothing equipped in the requested slot, the first list entry is
    /// auto-selected; a slot number other than 0 or 1 counts as empty.
    /// </summary>
    public void OpenEquipmentMenu(int itemSlot)
    {
        m_characterSheet.SilencePurchaseBarAnimations(true);
        string itemName = string.Empty;
        if (itemSlot == 0)
        {
            itemName = m_activeCharacter.equipmentSlot0;
        }
        else if (itemSlot == 1)
        {
            itemName = m_activeCharacter.equipmentSlot1;
        }

        if (m_itemSelected == null)
        {
            if (itemName == string.Empty || itemName == "None")
            {
                SelectFirstItem();
            }
        }

        UpdateHealthAndStrengthOfEquippedItem();

        // Further calls while the menu is open only refresh the stat display.
        if (m_itemMenuOpen == true)
        {
            return;
        }

        m_itemMenuOpen = true;

        m_itemMenu.SetActive(true);
        Animator itemMenuAnimation = m_itemMenu.GetComponent<Animator>();
        itemMenuAnimation.Play("ItemMenuIn");

        // Broadcast analytics event:
        GameEventBroadcaster.Broadcast(GameEventTrigger.OnOpenItemTab, gameObject);
    }

    public void CloseEquipmentMenu()
    {
        m_itemMenuOpen = false;
        Animator itemMenuAnimation = m_itemMenu.GetComponent<Animator>();
        m_characterSheet.SilencePurchaseBarAnimations(false);
        itemMenuAnimation.Play("ItemMenuOut");
        m_undoSaleButton.FlushList();
    }

    // Use this for initialization
    void Start()
    {
        // Only the first EquipmentManager registers and builds the list; a later one logs and
        // returns without registering, but it is not destroyed.
        if (s_instance)
        {
            Debug.LogError("You can't have 2 EquipmentManagers active, please remove one");
            return;
        }
        s_instance = this;

        UpdateItemList();
    }

    /// <summary>
    /// Resets the detail panel to its "select item" state and keeps the equip button only when the
    /// current slot holds an item. It then hands off to UpdateHealthAndStrengthOfEquippedItem,
    /// which fills in that equipped item's stats because nothing is selected any more.
    /// </summary>
    public void DeselectItem()
    {
        GetActiveHero();

        if (m_itemSelected != null)
        {
            EquipmentDisplay previousItem = m_itemSelected.GetComponent<EquipmentDisplay>();
            previousItem.DeselectItem(false);
        }
        m_itemSelected = null;

        m_itemDescription.Text = string.Empty;
        m_itemFlavourName.Text = GetLocalization.GetString("SELECT_ITEM");
        m_itemSellPrice.Text = "0";

        m_bonusHealth.Text = string.Empty;
        m_bonusStrength.Text = string.Empty;

        DisableStars();

        string equippedItem = string.Empty;
        if (m_itemSlot == 0)
        {
            equippedItem = m_activeCharacter.equipmentSlot0;
        }
        else if (m_itemSlot == 1)
        {
            equippedItem = m_activeCharacter.equipmentSlot1;
        }

        if (equippedItem == "None" || equippedItem == string.Empty)
        {
            m_equipButton.SetActive(false);
        }
        else
        {
            //Enable Equip button with unequip
            m_equipButton.SetActive(true);
        }
        m_sellButton.SetActive(false);

        UpdateHealthAndStrengthOfEquippedItem();
    }

    /// <summary>
    /// With a selection, this only relabels the equip button Equip or Unequip by comparing the
    /// selected name with the slot's item. With no selection, it shows the equipped item's stats,
    /// stars and colours, or it blanks the panel and hides both buttons when the slot is empty (""
    /// or "None").
    /// </summary>
    public void UpdateHealthAndStrengthOfEquippedItem()
    {
        GetActiveHero();

        string equippedItem;
        if (m_itemSlot == 0)
        {
            equippedItem = m_activeCharacter.equipmentSlot0;
        }
        else if (m_itemSlot == 1)
        {
            equippedItem = m_activeCharacter.equipmentSlot1;
        }
        else
        {
            equippedItem = string.Empty;
        }

        // The equip button's label is its first child.
        SuperTextMesh buttonLabel = m_equipButton.transform.GetChild(0).GetComponent<SuperTextMesh>();

        if (m_itemSelected != null)
        {
            EquipmentDisplay selectedItem = m_itemSelected.GetComponent<EquipmentDisplay>();
            if (selectedItem.GetItemName() == equippedItem)
            {
                buttonLabel.Text = GetLocalization.GetString("UNEQUIP");
            }
            else
            {
                buttonLabel.Text = GetLocalization.GetString("EQUIP");
            }
        }
        else
        {
            if (equippedItem == string.Empty || equippedItem == "None")
            {
                m_equipButton.SetActive(false);
                m_sellButton.SetActive(false);

                buttonLabel.Text = string.Empty;
                m_bonusStrength.Text = string.Empty;
                m_bonusHealth.Text = string.Empty;
                m_itemDescription.Text = "-";
            }
            else
            {
                m_equipButton.SetActive(true);
                buttonLabel.Text = GetLocalization.GetString("UNEQUIP");
                m_sellButton.SetActive(false);

                InventoryManager inventory = InventoryManager.Get();
                InventoryItem item = inventory.GetItemInfo(equippedItem);
                EquipmentItem equippedItemEquipment = item.GetComponent<EquipmentItem>();

                m_bonusHealth.Text = equippedItemEquipment.itemHealth.ToString();
                m_bonusStrength.Text = equippedItemEquipment.itemDamage.ToString();
                m_itemDescription.Text = equippedItemEquipment.itemDescription;
                m_itemFlavourName.Text = equippedItemEquipment.itemFlavorName;

                SetStars(equippedItemEquipment.rarity);

                SetColor(m_bonusStrength, equippedItemEquipment.itemDamage);
                SetColor(m_bonusHealth, equippedItemEquipment.itemHealth);
            }
        }
    }

    public void SelectFirstItem()
    {
        Debug.Log("SelectingFirstItem");
        if (transform.childCount == 0)
        {
            return;
        }
        // The first child is the top entry of the list built under this transform.
        SelectItem(transform.GetChild(0).gameObject);
    }

    public void SelectItem(GameObject selectedItem)
    {
        GetActiveHero();

        // DeselectItem runs first so the previous entry loses its highlight and the panel resets
        // before the new item fills it.
        DeselectItem();

        SuperTextMesh buttonLabel = m_equipButton.transform.GetChild(0).GetComponent<SuperTextMesh>();

        m_equipButton.SetActive(true);
        m_sellButton.SetActive(true);

        // Layer -1 with normalized time 0 restarts ButtonUpdate from its beginning on every
        // selection, even when it is already playing.
        m_sellButton.GetComponent<Animator>().Play("ButtonUpdate", -1, 0f);
        m_equipButton.GetComponent<Animator>().Play("ButtonUpdate", -1, 0f);

        // A null item still leaves both buttons visible after the reset.
        if (selectedItem == null)
        {
            return;
        }

        EquipmentDisplay equipment = selectedItem.GetComponent<EquipmentDisplay>();
        EquipmentItem inventoryItem = equipment.GetInventoryItem();

        m_itemSelected = selectedItem;

        string equippedItem;
        if (m_itemSlot == 0)
        {
            equippedItem = m_activeCharacter.equipmentSlot0;
        }
        else if (m_itemSlot == 1)
        {
            equippedItem = m_activeCharacter.equipmentSlot1;
        }
        else
        {
            // With no valid slot, the entry is recorded as selected but its details stay blank.
            return;
        }

        if (equippedItem == inventoryItem.name)
        {
            buttonLabel.Text = GetLocalization.GetString("UNEQUIP");
        }
        else
        {
            buttonLabel.Text = GetLocalization.GetString("EQUIP");
        }

        m_itemDescription.Text = inventoryItem.itemDescription;

        m_sellButton.SetActive(true);

        int itemValue = inventoryItem.m_value;
        const int conversionCost = 50;
        // The sell price is value × 50, the same as Sellitem uses; for example, an m_value of 3
        // shows 150.
        int sellValue = itemValue * conversionCost;
        m_itemSellPrice.Text = sellValue.ToString();

        m_itemFlavourName.Text = inventoryItem.itemFlavorName;

        SetStars(inventoryItem.rarity);

        m_bonusStrength.Text = inventoryItem.itemDamage.ToString();
        m_bonusHealth.Text = inventoryItem.itemHealth.ToString();

        // SetColor wraps the number text just assigned, so it must follow the text assignment.
        SetColor(m_bonusStrength, inventoryItem.itemDamage);
        SetColor(m_bonusHealth, inventoryItem.itemHealth);
        equipment.SelectItem(false);
    }

    /// <summary>
    /// Formats only the RGB channels as six uppercase hex digits. For example, (1, 0.5, 0) gives
    /// FF, then 7F (127.5 truncated to 127), then 00, so the result is "FF7F00".
    /// </summary>
    public static string ToRGBHex(Color c)
    {
        return string.Format("{0:X2}{1:X2}{2:X2}", ToByte(c.r), ToByte(c.g), ToByte(c.b));
    }

    /// <summary>
    /// Basic and unlisted rarities show no star, Common shows the first star, Uncommon shows the
    /// second star alone, and Rare shows both.
    /// </summary>
    void SetStars(EquipmentItem.Rarity rarity)
    {
        switch (rarity)
        {
            case EquipmentItem.Rarity.Basic:
                DisableStars();
                break;
            case EquipmentItem.Rarity.Common:
                m_1Star.SetActive(true);
                m_2Star.SetActive(false);
                break;
            case EquipmentItem.Rarity.Uncommon:
                m_1Star.SetActive(false);
                m_2Star.SetActive(true);
                break;
            case EquipmentItem.Rarity.Rare:
                m_1Star.SetActive(true);
                m_2Star.SetActive(true);
                break;
            default:
                DisableStars();
                break;
        }
    }

    void DisableStars()
    {
        m_1Star.SetActive(false);
        m_2Star.SetActive(false);
    }

    static byte ToByte(float f)
    {
        // Clamping first keeps the product within 0..255 before the cast to byte.
        f = Mathf.Clamp01(f);
        return (byte)(f * 255);
    }

    /// <summary>
    /// Rebuilds the label with its current text inside a SuperTextMesh &lt;c=RRGGBB&gt; colour tag,
    /// picking the colour from the sign of the value.
    /// </summary>
    void SetColor(SuperTextMesh textMesh, int value)
    {
        string colorTag;
        if (value > 0)
        {
            colorTag = ToRGBHex(m_positiveColor);
        }
        else if (value == 0)
        {
            colorTag = ToRGBHex(m_zeroColor);
        }
        else if (value < 0)
        {
            colorTag = ToRGBHex(m_negativeColor);
        }
        else
        {
            Debug.LogError("Invalid entry for function SetColor");
            return;
        }
        textMesh.Text = "<c=" + colorTag + ">" + textMesh.text + "</c>";
        textMesh.Rebuild();
    }

    /// <summary>
    /// Clears the current slot on the hero and hides the slot icon. It then returns the removed
    /// item to the visible count, which can recreate its list entry, and refreshes the sheet and
    /// the selection screen.
    /// </summary>
    private void UnequipHero()
    {
        GetActiveHero();

        Image equippedComponent;
        string currentlyEquippedName;
        if (m_itemSlot == 0)
        {
            equippedComponent = m_itemSlot0.transform.Find("EquippedItem").GetComponent<Image>();
            currentlyEquippedName = m_activeCharacter.equipmentSlot0;
            m_activeCharacter.UnequipItem0();
        }
        else if (m_itemSlot == 1)
        {
            equippedComponent = m_itemSlot1.transform.Find("EquippedItem").GetComponent<Image>();
            currentlyEquippedName = m_activeCharacter.equipmentSlot1;
            m_activeCharacter.UnequipItem1();
        }
        else
        {
            Debug.LogError("Invalid Item Slot");
            return;
        }
        equippedComponent.enabled = false;

        if (currentlyEquippedName != null &&
            currentlyEquippedName != "None" &&
            currentlyEquippedName != string.Empty)
        {
            UpdateItemVisualCount(currentlyEquippedName);
        }

        m_characterSheet.UpdateItemStatBonuses();
        m_characterSelection.UpdateHeroInfo();

        // EquipHero turns the button back on when it goes on to equip a different item.
        m_equipButton.SetActive(false);

        // Setup analytics event:
        GameSparksManager gameSparksManager = GameSparksManager.Get();
        if (gameSparksManager != null)
        {
            gameSparksManager.FireEquipHeroAnalytics(
                m_activeCharacter.name,
                currentlyEquippedName,
                m_itemSlot,
                unequip: true
            );
        }
    }

    /// <summary>
    /// Writes the raw inventory count into the Text at child 3, then child 0, of the item's entry;
    /// unlike UpdateItemVisualCount, it does not subtract equipped copies.
    /// </summary>
    void UpdateItemCount(string itemName)
    {
        if (itemName == "None" ||
            itemName == string.Empty)
        {
            return;
        }

        GameObject itemObject = null;

        m_equipmentInInventory.TryGetValue(itemName, out itemObject);

        if (itemObject == null)
        {
            return;
        }

        Transform labelTransform = itemObject.transform.GetChild(3).GetChild(0);

        if (labelTransform == null)
        {
            Debug.LogError("Object not found!");
            return;
        }

        Text countText = labelTransform.GetComponent<Text>();

        if (countText == null)
        {
            Debug.LogError("Can't UpdateItemCount because Text itemCountText is missing!");
            return;
        }

        InventoryManager inventory = InventoryManager.Get();
        int itemCount = inventory.GetItemCount(itemName);
        countText.text = itemCount.ToString();
    }

    /// <summary>
    /// Every equip first unequips the slot. If the selected entry is the item that was in the slot,
    /// the press acts as a toggle: the item stays unequipped and the entry is reselected to refresh
    /// the panel.
    /// </summary>
    public void EquipHero()
    {
        GetActiveHero();

        // Read before UnequipHero clears the slot, so the toggle check below compares against the
        // old item.
        string activeHeroEquippedItemName;

        if (m_itemSlot == 0)
        {
            activeHeroEquippedItemName = m_activeCharacter.equipmentSlot0;
        }
        else if (m_itemSlot == 1)
        {
            activeHeroEquippedItemName = m_activeCharacter.equipmentSlot1;
        }
        else
        {
            return;
        }

        UnequipHero();

        if (m_itemSelected == null)
        {
            return;
        }

        EquipmentDisplay selectedItemDisplay = m_itemSelected.GetComponent<EquipmentDisplay>();
        string selectedItemName = selectedItemDisplay.GetItemName();

        if (selectedItemName == activeHeroEquippedItemName)
        {
            SelectItem(m_itemSelected);
            return;
        }

        Image itemImage = selectedItemDisplay.m_itemImage.GetComponent<Image>();

        Image equippedComponent;
        if (m_itemSlot == 0)
        {
            m_activeCharacter.EquipItem0(selectedItemName);
            equippedComponent = m_itemSlot0.transform.Find("EquippedItem").GetComponent<Image>();
            equippedComponent.enabled = true;
            equippedComponent.sprite = itemImage.sprite;
        }
        else if (m_itemSlot == 1)
        {
            m_activeCharacter.EquipItem1(selectedItemName);
            equippedComponent = m_itemSlot1.transform.Find("EquippedItem").GetComponent<Image>();
            equippedComponent.enabled = true;
            equippedComponent.sprite = itemImage.sprite;
        }

        // Equipping lowers the visible count. At zero, the name leaves the dictionary, so the
        // reselect below only happens while unequipped copies remain.
        UpdateItemVisualCount(selectedItemName);

        GameObject itemObject = null;
        m_equipmentInInventory.TryGetValue(selectedItemName, out itemObject);
        if (itemObject != null)
        {
            SelectItem(itemObject);
        }

        m_characterSheet.UpdateItemStatBonuses();
        m_characterSelection.UpdateHeroInfo();

        m_equipButton.SetActive(true);

        // After equipping, focus moves to an empty slot if there is one. Filling slot 0 while slot
        // 1 is empty switches to slot 1, and filling slot 1 while slot 0 is empty switches to slot
        // 0.
        if (m_activeCharacter.equipmentSlot0 == "None" ||
            m_activeCharacter.equipmentSlot0 == string.Empty)
        {
            SetItemSlot(0);
        }

        if (m_activeCharacter.equipmentSlot1 == "None" ||
            m_activeCharacter.equipmentSlot1 == string.Empty)
        {
            SetItemSlot(1);
        }

        // Setup analytics event:
        GameSparksManager gameSparksManager = GameSparksManager.Get();
        if (gameSparksManager != null)
        {
            gameSparksManager.FireEquipHeroAnalytics(
                m_activeCharacter.name,
                selectedItemName,
                m_itemSlot,
                unequip: false
            );
        }
    }

    /// <summary>
    /// Sells one copy of the selected item for value × 50 gold; for example, a value of 4 gives
    /// 200. It records the sale with the undo button and refreshes the count, which can drop the
    /// entry and clear the selection when no unequipped copy is left.
    /// </summary>
    public void Sellitem()
    {
        if (m_itemSelected == null)
        {
            return;
        }
        InventoryManager inventory = InventoryManager.Get();
        EquipmentDisplay display = m_itemSelected.GetComponent<EquipmentDisplay>();
        EquipmentItem inventoryItem = display.GetInventoryItem().GetComponent<EquipmentItem>();

        string itemInQuestion = display.GetItemName();

        int itemValue = inventoryItem.m_value;
        const int conversionCost = 50;
        int sellValue = itemValue * conversionCost;

        inventory.RemoveItemAmount(itemInQuestion, 1);
        inventory._AddItemAmount("Gold", sellValue);
        GameEventBroadcaster.Broadcast(GameEventTrigger.OnCoinTransaction, null);
        m_undoSaleButton.ItemSold(itemInQuestion);

        UpdateItemVisualCount(itemInQuestion);

        // Setup analytics event:
        GameSparksManager gameSparksManager = GameSparksManager.Get();
        if (gameSparksManager != null)
        {
            gameSparksManager.FireSellItemAnalytics(itemInQuestion);
        }
    }

    /// <summary>
    /// Looks the name up in the inventory and builds a list entry for its EquipmentItem.
    /// </summary>
    private GameObject InstantiateInventoryItem(string itemName)
    {
        InventoryManager inventory = InventoryManager.Get();
        InventoryItem existingItem = inventory.GetItemInfo(itemName);
        EquipmentItem equipItem = existingItem.GetComponent<EquipmentItem>();
        return InstantiateInventoryItem(equipItem);
    }

    private GameObject InstantiateInventoryItem(EquipmentItem equipItem)
    {
        GameObject inventoryObject = Instantiate(m_itemPrefab, transform);
        EquipmentDisplay equipmentDisplay = inventoryObject.GetComponent<EquipmentDisplay>();

        // Resets the entry's local scale to 1 after it is parented under this transform.
        inventoryObject.transform.localScale = new Vector3(1, 1, 1);

        // The count is set before the entry is registered, so a count of zero or less removes
        // nothing here and the entry is still added below.
        UpdateItemVisualCount(equipmentDisplay, equipItem.name);
        equipmentDisplay.SetInventoryItem(equipItem);
        equipmentDisplay.SetItemName(equipItem.m_itemId);
        equipmentDisplay.SetItemVisual(equipItem.m_itemImage);
        // Dictionary.Add throws on a name that is already present; the only caller reaches this
        // point after its lookup yielded no object.
        m_equipmentInInventory.Add(equipItem.name, inventoryObject);
        return inventoryObject;
    }

    /// <summary>
    /// Rebuilds the list: old entries are destroyed, the dictionary is replaced, and each equipment
    /// item is added through UpdateItemVisualCount.
    /// </summary>
    private void UpdateItemList()
    {
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }

        InventoryManager inventory = InventoryManager.Get();
        m_equipmentInInventory = new Dictionary<string, GameObject>();

        List<EquipmentItem> itemList = inventory.GetAllItemsOfType<EquipmentItem>();
        if (itemList == null)
        {
            return;
        }

        if (itemList.Count <= 0)
        {
            return;
        }

        itemList.Sort((EquipmentItem a, EquipmentItem b) =>
        {
            // Items with a higher rarity enum value sort first.
            return (int)b.rarity - (int)a.rarity;
        });

        // Counts the items whose entry remains in the dictionary, meaning those with a positive
        // visible count, to size the scroll grid.
        int itemsReady = 0;

        foreach (EquipmentItem equipItem in itemList)
        {
            if (equipItem == null)
            {
                continue;
            }
            UpdateItemVisualCount(equipItem.name);
            if (m_equipmentInInventory.ContainsKey(equipItem.name))
            {
                itemsReady++;
            }
        }

        ScaleForScrollRect scaleForRect = GetComponent<ScaleForScrollRect>();
        scaleForRect.UpdateSizeOfContainerGridLayoutGroup(itemsReady);
    }

    /// <summary>
    /// Adds one name per filled hero slot across all heroes, so an item worn by two heroes appears
    /// twice.
    /// </summary>
    private List<string> GetCurrentlyEquippedItems()
    {
        List<string> currentlyEquippedItems = new List<string>();
        List<HeroItem> heroItems = InventoryManager.Get().GetAllItemsOfType<HeroItem>();
        foreach (HeroItem hero in heroItems)
        {
            if (hero.equipmentSlot0 != string.Empty && hero.equipmentSlot0 != "None")
            {
                currentlyEquippedItems.Add(hero.equipmentSlot0);
            }

            if (hero.equipmentSlot1 != string.Empty && hero.equipmentSlot1 != "None")
            {
                currentlyEquippedItems.Add(hero.equipmentSlot1);
            }
        }
        return currentlyEquippedItems;
    }

    /// <summary>
    /// Highlights the chosen slot, or neither slot for any other number, then refreshes the panel
    /// for that slot's equipped item.
    /// </summary>
    public void SetItemSlot(int slotNumber)
    {
        m_itemSlot = slotNumber;

        if (slotNumber == 0)
        {
            m_itemSlot0OnVisual.SetActive(true);
            m_itemSlot1OnVisual.SetActive(false);

        }
        else if (slotNumber == 1)
        {
            m_itemSlot0OnVisual.SetActive(false);
            m_itemSlot1OnVisual.SetActive(true);
        }
        else
        {
            m_itemSlot0OnVisual.SetActive(false);
            m_itemSlot1OnVisual.SetActive(false);
        }

        UpdateHealthAndStrengthOfEquippedItem();
    }

    /// <summary>
    /// Called after any change to ownership or equipment: it finds the name's list entry and shows
    /// its visible count.
    /// </summary>
    public void UpdateItemVisualCount(string itemName)
    {
        GameObject itemObject = null;

        m_equipmentInInventory.TryGetValue(itemName, out itemObject);
        if (itemObject == null)
        {
            // If the item has no entry in the equipment menu yet, create it so
            // that it becomes visible and the player is able to sell it.
            itemObject = InstantiateInventoryItem(itemName);
        }

        EquipmentDisplay equipmentDisplay = itemObject.GetComponent<EquipmentDisplay>();
        UpdateItemVisualCount(equipmentDisplay, itemName);
    }

    /// <summary>
    /// The visible count is owned copies minus every hero slot holding that name; for example, 3
    /// owned with two worn shows 1. At zero or below, the name leaves the dictionary, and if the
    /// selected entry has that name, the panel is deselected.
    /// </summary>
    private void UpdateItemVisualCount(EquipmentDisplay equipmentDisplay, string itemName)
    {
        InventoryManager inventory = InventoryManager.Get();

        int itemCount = inventory.GetItemCount(itemName);
        List<string> currentlyEquippedItems = GetCurrentlyEquippedItems();
        foreach (string itemId in currentlyEquippedItems)
        {
            if (itemId == itemName)
            {
                itemCount--;
            }
        }

        equipmentDisplay.SetItemCountValue(itemCount);

        if (itemCount <= 0)
        {
            m_equipmentInInventory.Remove(itemName);

            if (m_itemSelected == null)
            {
                return;
            }

            EquipmentDisplay selectedItemDisplay = m_itemSelected.GetComponent<EquipmentDisplay>();
            string selectedItemName = selectedItemDisplay.GetItemName();
            if (itemName == selectedItemName)
            {
                DeselectItem();
            }
        }
    }

    /// <summary>
    /// Called at the top of most methods so they act on the hero the character sheet shows now, not
    /// the hero from an earlier call.
    /// </summary>
    private void GetActiveHero()
    {
        m_activeCharacter = m_characterSheet.activeCharacter;
    }
}
