/*
 * Runs the chest-opening screen. It shows how many unopened chests the player holds. When one is
 * opened, it spends the chest, rolls five rewards, grants each to the inventory at once and builds
 * a rarity card for each reward in its display slot. Rewards come from weighted random picks. The
 * first reward is always equipment and a chest holds at most one hero reward. m_itemCount is
 * shared state: every generator builds its card and text in the slot it points at, so
 * GenerateChestContents must advance it after each reward. Public methods such as PlayDrumRoll,
 * PlayItemAppearAnimation and FinishWithChest are not called within this class. Inventory
 * chest-count changes come back through an event listener that refreshes the open button.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Holds the scene references for the chest screen and the rolled contents of the chest currently
/// open.
/// </summary>
public class ChestGeneration : MonoBehaviour {
    // Buttons.
    public Button m_openChestButton;
    /// <summary>
    /// Made non-interactable while a chest is open; CheckChestCount makes it interactable again in
    /// both of its branches.
    /// </summary>
    public Button m_doneButton;
    /// <summary>
    /// Hidden when a chest opens but made interactable, shown by ItemAppearWait four seconds into
    /// the item animation, and disabled again in FinishWithChest.
    /// </summary>
    public Button m_closeChestButton;

    // Canvas stuff.
    public GameObject m_uiCanvas;
    public GameObject m_chestObject;
    public GameObject m_fingerTap;
    public SuperTextMesh m_unopenedChestText;
    public GameObject m_unopenedChestTextBox;
    public ParticleSystem m_openChestParticle;
    public GameObject m_itemTutorial;

    /// <summary>
    /// Indexed by the CoinPackType value (Small 0 through Jackpot 4), so it needs at least five
    /// sprites.
    /// </summary>
    public Sprite[] m_coinTextures;
    /// <summary>
    /// Indexed 0 ChargeAbility, 1 BoostDamage, 2 HealingPotion and 3 for the one-of-each pack or
    /// any other name, so it needs four sprites.
    /// </summary>
    public Sprite[] m_consumableTextures;

    /// <summary>
    /// Reward display slots indexed by m_itemCount; five rewards per chest means at least five
    /// entries. FinishWithChest plays each slot's "&lt;object name&gt;Disappear" state.
    /// </summary>
    public GameObject[] m_items;
    /// <summary>
    /// PlayItemAppearAnimation indexes this with 0 to 4, so it needs five entries.
    /// </summary>
    public ChestItemAnimation[] m_item3DBalls;
    /// <summary>
    /// Card prefabs indexed by rarity rating: coin, consumable and hero rewards use 0 to 3, and
    /// equipment uses its rarity enum index.
    /// </summary>
    public ChestOpenCard[] m_itemBackgroundCards;
	public GameObject m_explosion;

	public GameObject m_background;

    public AudioClip m_drumRoll;
    public AudioClip m_chestReveal;
    public AudioClip m_chestThud;
    public AudioClip m_chestWhack;

    public InventoryItemDisplay m_coinDisplay;

    public ChestItemDescription m_chestItemInfoPrefab;
    /// <summary>
    /// The single open item-info popup; while it is non-null, ViewChestItemInfo will not create
    /// another.
    /// </summary>
    private ChestItemDescription m_chestItemInfoInstantiated;

    /// <summary>
    /// Read once in Start from the highest unlocked room; it filters which equipment can spawn and
    /// scales the gold rewards.
    /// </summary>
    private int m_towerLevel;
    /// <summary>
    /// Slot that the next reward card and its text go into; reset to 0 at the start of each
    /// generation.
    /// </summary>
    private int m_itemCount;
    /// <summary>
    /// Volume saved by Start and QuietMusicVolume and restored by ReturnMusicVolume.
    /// </summary>
    private float m_initialMusicVolume;
    private GameEventResponder m_chestItemResponder;
    /// <summary>
    /// Last chest count the event handler saw, used to tell gains from losses.
    /// </summary>
    private int m_numberOfChestsOwned;
    
    private enum ChestContentsType
    {
        Equipment,
        Coins,
        Consumable,
        Hero
    }

    private enum CoinPackType
    {
        Small,
        Medium,
        Large,
        Mega,
        Jackpot
    }

    private enum ConsumablePackSize
    {
        Small,
        Medium,
        Large
    }

    private enum ConsumablePackType
    {
        ChargeAbility,
        HealingPotion,
        BoostDamage,
        AllConsumables
    }

    private enum HeroPackType
    {
        Upgrade,
        NewHero
    }

    /// <summary>
    /// Reward strings of the open chest, five entries in the order of the slots; null after
    /// FinishWithChest.
    /// </summary>
    private List<string> m_contents;

    private InventoryManager m_inventoryManager;
    
    /// <summary>
    /// CheckChestCount runs before m_numberOfChestsOwned is set, so the screen state comes straight
    /// from the inventory. The listener is added only if a "Chest" item exists.
    /// </summary>
    void Start()
    {
        m_initialMusicVolume = AudioManager.Get().musicVolume;
        
        m_towerLevel = PlayerInfo.Get().m_maxRoomUnlocked;
        m_inventoryManager = InventoryManager.Get();

        // Button check.
        CheckChestCount();

        InventoryItem chestInventoryItem = InventoryManager.Get().GetItemInfo<InventoryItem>("Chest");
        if (chestInventoryItem != null)
        {
            m_numberOfChestsOwned = chestInventoryItem.currentAmount;
            m_chestItemResponder = chestInventoryItem.GetComponent<GameEventResponder>();
            // Registers the two-argument overload, which refreshes only when the count goes up.
            m_chestItemResponder.StartListening(GameEventTrigger.OnItemValueChanged, CheckChestCount);
        }
    }

    /// <summary>
    /// Saves the current volume, then caps it at 0.1. For example, 0.6 becomes 0.1 until
    /// ReturnMusicVolume restores 0.6; 0.05 is left as it is.
    /// </summary>
    public void QuietMusicVolume()
    {
        m_initialMusicVolume = AudioManager.Get().musicVolume;
        if (AudioManager.Get().musicVolume >= 0.1f)
        {
            AudioManager.Get().musicVolume = 0.1f;
        }
    }

    public void ReturnMusicVolume()
    {
        AudioManager.Get().musicVolume = m_initialMusicVolume;
    }

    public void PlayDrumRoll()
    {
        if (m_drumRoll != null)
        {
            AudioManager.PlaySound(m_drumRoll, 1.0f);
        }
    }

    /// <summary>
    /// Gold is added to the inventory while contents are generated, so this refresh lets the shown
    /// coin total catch up when it is called.
    /// </summary>
    public void UpdateGoldTotal()
    {
        m_coinDisplay.ForceValueUpdate();
    }

    public void PlayChestReveal()
    {
        if (m_chestReveal != null)
        {
            AudioManager.PlaySound(m_chestReveal, 1.0f);
        }
    }

    public void PlayChestThud()
    {
        if (m_chestThud != null)
        {
        }
    }

    public void PlayChestWhack()
    {
        if (m_chestWhack != null)
        {
        }
    }

	/// <summary>
	/// Spawns the explosion as a child centred on this object, then shakes the main camera.
	/// </summary>
	public void InvokeExplosion()
	{
		GameObject explosion = Instantiate (m_explosion, transform);
		explosion.transform.localPosition = new Vector3 (0f, 0f, 0f); 
		ShakeCamera ();
	}

    /// <summary>
    /// Rewards are rolled and granted here, as the open animations start, not when the items are
    /// later shown.
    /// </summary>
    public void OpenChest()
    {
        if (Social.localUser.authenticated)
        {
            // Reports full progress when the player is signed in; the callback ignores the result.
            Social.ReportProgress("ACHIEVEMENT_ID_PLACEHOLDER", 100f, result => {
            });
        }

        m_closeChestButton.gameObject.SetActive(false);
        m_fingerTap.SetActive(false);
        
        //Open the chest.
        Animator canvasAnimator = m_uiCanvas.GetComponent<Animator>();
        canvasAnimator.Play("OpenChestUIOut");
        Animator chestAnimator = m_chestObject.GetComponent<Animator>();
        chestAnimator.Play("OpenChestAnimation", -1, 0.0f);

        // Generate Chest Contents
        m_contents = GenerateChestContents();
        // Reads five entries, which GenerateChestContents always returns.
        Debug.Log("Chest Contents = " + m_contents[0] + ", " + m_contents[1] + ", " + m_contents[2] + ", " + m_contents[3] + ", " + m_contents[4] + ".");

		// Dim Image
		m_background.GetComponent<Animator>().Play ("DimImage");

		// Done button
		m_doneButton.interactable = false;
        // Done is locked and close is unlocked so the screen can only be left through
        // FinishWithChest.
        m_closeChestButton.interactable = true;
    }

    /// <summary>
    /// Valid item numbers are 0 to 4, matching the five slots. m_contents must be filled, so this
    /// works only between OpenChest and FinishWithChest.
    /// </summary>
    public void ViewChestItemInfo(int itemNumber)
    {
        if (itemNumber > 4 || itemNumber < 0)
        {
            Debug.LogError("Attempted to access an invalid chest itemNumber");
        }
		
        // Only one info popup can exist at a time; further taps are ignored while it is set.
        if (m_chestItemInfoInstantiated != null)
        {
            return;
        }

        m_chestItemInfoInstantiated = Instantiate(m_chestItemInfoPrefab, m_uiCanvas.transform);
        m_chestItemInfoInstantiated.chestManager = this;
        m_chestItemInfoInstantiated.SetItemDescription(m_contents[itemNumber]);
    }

    /// <summary>
    /// Shuffles the five slot indices by sorting them on random keys, then launches the spheres in
    /// that order 0.6 seconds apart (0, 0.6, 1.2, 1.8 and 2.4 s). The close button appears at 4 s,
    /// after the last launch.
    /// </summary>
    public void PlayItemAppearAnimation()
    {
        List<int> randomOrder = new List<int> { 0, 1, 2, 3, 4 };
        // OrderBy computes each key once per element, so each index gets one random value to sort
        // on.
        randomOrder = randomOrder.OrderBy(i => UnityEngine.Random.value).ToList();

        Animator animator = m_chestObject.GetComponent<Animator>();
        // Blends the chest into its open loop over half a second while the items fly out.
        animator.CrossFade("OpenChestLoopWhileOpen", 0.5f);

        int animationCount = 0;
        foreach (int itemOrder in randomOrder)
        {
            ChestItemAnimation itemSphere = m_item3DBalls[itemOrder];

            StartCoroutine(ChestItemAnimationDelay(itemSphere, animationCount * 0.6f));
            ++animationCount;
        }

        if (m_openChestParticle != null)
        {
            m_openChestParticle.Play();
        }

        StartCoroutine(ItemAppearWait(m_closeChestButton.gameObject, 4f, "ButtonIn"));
    }

    /// <summary>
    /// Waits, then activates the sphere and plays its launch; the sphere stays inactive until its
    /// turn.
    /// </summary>
    IEnumerator ChestItemAnimationDelay(ChestItemAnimation chestItemAnimation, float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        chestItemAnimation.gameObject.SetActive(true);
        chestItemAnimation.PlayRocketAnimation();
    }

    /// <summary>
    /// After the delay, activates the object and plays the named state from its start.
    /// </summary>
    IEnumerator ItemAppearWait(GameObject item, float waitTime, string animationName)
    {
        yield return new WaitForSeconds(waitTime);

        item.SetActive(true);
        Animator anim = item.GetComponent<Animator>();
        anim.Play(animationName, -1, 0.0f);
    }

    /// <summary>
    /// Clears the rolled contents, then plays every slot's disappear state and disables every
    /// sphere. It returns the UI, chest and background to their resting states and broadcasts
    /// OnFinishedOpeningChest from this object.
    /// </summary>
    public void FinishWithChest()
    {
        m_contents = null;
        m_closeChestButton.interactable = false;
        foreach (GameObject item in m_items)
        {
            Animator itemAnimator = item.GetComponent<Animator>();
            // Takes the first card found under the slot, the one AddItemCard put there.
            ChestOpenCard items = item.GetComponentInChildren<ChestOpenCard>();
            items.HideEffect();
            itemAnimator.CrossFade(item.name + "Disappear", 0.5f);
        }

        foreach (ChestItemAnimation chestItemAnimation in m_item3DBalls)
        {
            chestItemAnimation.DisableItemSphere();
        }

        Animator buttonAnimator = m_closeChestButton.GetComponent<Animator>();
        buttonAnimator.Play("ButtonOut");
        Animator canvasAnimator = m_uiCanvas.GetComponent<Animator>();
        canvasAnimator.Play("OpenChestUIIn");
        Animator chestAnimator = m_chestObject.GetComponent<Animator>();
        chestAnimator.Play("OpenChestChestOutAnimation");

		//Undim Images
		m_background.GetComponent<Animator>().Play ("ReturnImageToNormal");

        // Reads the current max room rather than m_towerLevel, and shows the item tutorial only
        // when that value is exactly 5.
        if (PlayerInfo.Get().m_maxRoomUnlocked == 5 && m_itemTutorial != null)
        {
            m_itemTutorial.SetActive(true);
        }


        GameEventBroadcaster.Broadcast(GameEventTrigger.OnFinishedOpeningChest, gameObject);
    }

    /// <summary>
    /// Instantiates the card prefab for the rarity under the current slot. It resets the card's
    /// local scale and position so the card sits at the slot origin, and records the slot number so
    /// the card can point back to its reward.
    /// </summary>
    private void AddItemCard(int rarityRating)
    {
        if (rarityRating > m_itemBackgroundCards.Length)
        {
            Debug.LogError("Rarity too high");
            rarityRating = m_itemBackgroundCards.Length;
        }

        ChestOpenCard itemCard = Instantiate(m_itemBackgroundCards[rarityRating], m_items[m_itemCount].transform);
        itemCard.transform.localScale = new Vector3(1f, 1f, 1f);
        itemCard.transform.localPosition = new Vector3(0f, 0f, 0f);
        itemCard.chestManager = this;
        itemCard.itemNumber = m_itemCount;
    }

    /// <summary>
    /// Must run after AddItemCard for the same m_itemCount, since it finds that slot's card;
    /// returns null if no card is found.
    /// </summary>
    private Image GetItemImage()
    {
        ChestOpenCard itemCard = m_items[m_itemCount].GetComponentInChildren<ChestOpenCard>();

        if (itemCard == null)
        {
            Debug.LogError("Item image not found!");
            return null;
        }

        return itemCard.itemImage;
    }

    /// <summary>
    /// Same lookup as GetItemImage, returning the card's text field instead.
    /// </summary>
    private SuperTextMesh GetItemText()
    {
        ChestOpenCard itemCard = m_items[m_itemCount].GetComponentInChildren<ChestOpenCard>();

        if (itemCard == null)
        {
            Debug.LogError("Error - Item Card Not instantiated correctly!");
            return null;
        }

        return itemCard.itemDescription;
    }

    /// <summary>
    /// The sprite index is the CoinPackType value passed as an int.
    /// </summary>
    private void SetCoinItemImage(string coinDescriptionText, int coinPackSize)
    {
        Image itemImage = GetItemImage();
        itemImage.sprite = m_coinTextures[coinPackSize];

        SuperTextMesh text = GetItemText();
        text.Text = coinDescriptionText;
    }

    /// <summary>
    /// Same index mapping as SetCoinItemImage, for callers outside the chest flow.
    /// </summary>
    public Sprite GetCoinItemImage(int coinPackSize)
    {
        return m_coinTextures[coinPackSize];
    }

    /// <summary>
    /// Looks up the inventory item by id and shows its equipment image and flavour name.
    /// </summary>
    private void SetEquipmentItemImage(string itemName)
    {
        InventoryItem item = m_inventoryManager.GetItemInfo(itemName);
        EquipmentItem equipment = item.GetComponent<EquipmentItem>();

        Image itemImage = GetItemImage();
        itemImage.sprite = equipment.itemImage;

        SuperTextMesh text = GetItemText();
        text.Text = equipment.itemFlavorName;
    }

    /// <summary>
    /// The label is the localized class name followed by the suffix; for a hero named "Knight" the
    /// key would be "KNIGHT_CLASSNAME".
    /// </summary>
    private void SetHeroItemImage(string heroName, string descriptionSuffix)
    {
        InventoryItem item = m_inventoryManager.GetItemInfo(heroName);
        HeroItem hero = item.GetComponent<HeroItem>();

        Image itemImage = GetItemImage();
        itemImage.sprite = hero.m_heroPrefab.m_portraitImage;

        SuperTextMesh text = GetItemText();
        text.Text = GetLocalization.GetString(heroName.ToUpper() + "_CLASSNAME") + " " + descriptionSuffix;
    }

    /// <summary>
    /// Maps the consumable name to a sprite and a localized label prefixed by the count, such as "3
    /// " and the healing text. Any name not matched, including "AllConsumables", uses the
    /// one-of-each sprite and text. Null image or text results are skipped.
    /// </summary>
    private void SetConsumableItemImage(int numberOfConsumables, string consumableName)
    {
        Sprite sprite;
        string itemDescription;

        if (consumableName == "ChargeAbility")
        {
            sprite = m_consumableTextures[0];
            itemDescription = numberOfConsumables.ToString() + " " + GetLocalization.GetString("CONSUMABLE_CHARGEABILITY");
        }
        else if (consumableName == "BoostDamage")
        {
            sprite = m_consumableTextures[1];
            itemDescription = numberOfConsumables.ToString() + " " + GetLocalization.GetString("CONSUMABLE_BOOSTSTRENGTH");
        }
        else if (consumableName == "HealingPotion")
        {
            sprite = m_consumableTextures[2];
            itemDescription = numberOfConsumables.ToString() + " " + GetLocalization.GetString("CONSUMABLE_HEALPARTY");
        }
        else
        {
            sprite = m_consumableTextures[3];
            itemDescription = numberOfConsumables.ToString() + " " + GetLocalization.GetString("CONSUMABLE_ONEOFEACH");
        }

        Image itemImage = GetItemImage();
        if (itemImage != null)
        {
            itemImage.sprite = sprite;
        }

        SuperTextMesh text = GetItemText();
        if (text != null)
        {
            text.Text = itemDescription;
        }
    }

    /// <summary>
    /// Uses the same name-to-sprite mapping as SetConsumableItemImage, including the fallback to
    /// index 3.
    /// </summary>
    public Sprite GetConsumableSprite(string consumableName)
    {
        if (consumableName == "ChargeAbility")
        {
            return m_consumableTextures[0];
        }
        else if (consumableName == "BoostDamage")
        {
            return m_consumableTextures[1];
        }
        else if (consumableName == "HealingPotion")
        {
            return m_consumableTextures[2];
        }
        else
        {
            return m_consumableTextures[3];
        }
    }

    private void CloseChest()
    {
        Animator canvasAnimator = m_uiCanvas.GetComponent<Animator>();
        canvasAnimator.Play("OpenChestUIIn");
        Animator chestAnimator = m_chestObject.GetComponent<Animator>();
        chestAnimator.Play("OpenChestNewChest");
    }

    /// <summary>
    /// Singular or plural wording depends on the inventory count, while the number inserted for
    /// "%d" is the argument, wrapped in size and colour tags. For example, 3 becomes
    /// "&lt;size=100&gt;&lt;c=GoldGlow&gt;3&lt;/c&gt;&lt;/size&gt;" inside the plural string.
    /// </summary>
    private void ShowUnopenedChestText(int numberOfChests)
    {
        m_unopenedChestTextBox.SetActive(true);

        int chestCount = m_inventoryManager.GetItemCount("Chest");
        string localizedString = string.Empty;

        if (chestCount == 1)
        {
            localizedString = GetLocalization.GetString("UNOPENED_CHEST_SINGULAR");
        }
        else
        {
            localizedString = GetLocalization.GetString("UNOPENED_CHEST");
        }

        string unopenedChestText = localizedString.Replace("%d", "<size=100><c=GoldGlow>" + numberOfChests.ToString() + "</c></size>");

        m_fingerTap.SetActive(true);

        m_unopenedChestText.Text = unopenedChestText;
    }

    private void HideUnopenedChestText()
    {
        m_unopenedChestTextBox.SetActive(false);

        m_fingerTap.SetActive(false);
    }

    public void InvokeCheckChestCount()
    {
        CheckChestCount();
    }

    /// <summary>
    /// Refreshes the screen only when the chest count rose, for example after a purchase. A drop,
    /// such as the chest spent in GenerateChestContents, only updates the stored count, so the
    /// chest-in animations do not restart mid-opening.
    /// </summary>
    private void CheckChestCount(GameObject source, GameEventArgs args)
    {
        InventoryManager inventoryManager = InventoryManager.Get();

        int chestAmount = inventoryManager.GetItemCount("Chest");

        if (chestAmount > m_numberOfChestsOwned)
        {
            CheckChestCount();
        }
        m_numberOfChestsOwned = chestAmount;
    }

    /// <summary>
    /// With no chests, the open button loses all listeners and the no-chests animation plays.
    /// Otherwise OpenChest is registered again after clearing, so a tap never has more than one
    /// OpenChest listener, and the count text and tap hint are shown.
    /// </summary>
    public void CheckChestCount()
    {
        int chestCount = m_inventoryManager.GetItemCount("Chest");

        // No chests in storage.
        if (chestCount <= 0)
        {
            m_openChestButton.onClick.RemoveAllListeners();
            HideUnopenedChestText();
            m_chestObject.GetComponent<Animator>().Play("OpenChestNoChestsOwned");
            m_fingerTap.SetActive(false);

            m_doneButton.interactable = true;
        }
        else // Chests in storage.
        {
            m_openChestButton.onClick.RemoveAllListeners();
            m_openChestButton.onClick.AddListener(OpenChest);
            ShowUnopenedChestText(chestCount);
            m_chestObject.GetComponent<Animator>().Play("OpenChestChestInAnimation");
            m_fingerTap.SetActive(true);
            // The hand's first child starts at zero scale before HandAppear plays.
            m_fingerTap.transform.GetChild(0).localScale = new Vector3(0,0,0);
            m_fingerTap.GetComponentInChildren<Animator>().Play("HandAppear");

            m_doneButton.interactable = true;
        }
    }

    /// <summary>
    /// Needs an Animator on the main camera; replaying from time 0 restarts the shake even if one
    /// is running.
    /// </summary>
    public void ShakeCamera()
    {
        Animator cameraAnimator = Camera.main.GetComponent<Animator>();
        cameraAnimator.Play("CameraShake", -1, 0f);
    }

    /// <summary>
    /// Starts the purchase of the "chest_pack_small" product through the store manager.
    /// </summary>
    private void BuyIAP()
    {
        IAPStoreManager storeManager = IAPStoreManager.Get();
        storeManager.BuyProduct("chest_pack_small");
    }

    /// <summary>
    /// Loads every hero prefab and collects those the player has none of. A weighted roll (Upgrade
    /// 20, NewHero 10) is then overridden by the balance target: more heroes than ideal forces
    /// Upgrade, fewer forces NewHero, and only an exact match keeps the roll. For example, if the
    /// ideal is 4 and 3 are owned, the result is NewHero unless every hero is already owned.
    /// Upgrade levels up a random owned hero on a rarity-2 card; NewHero grants a random unowned
    /// one on a rarity-3 card.
    /// </summary>
    private string GenerateHero()
    {
        UnityEngine.Object[] heroObjects = Resources.LoadAll("InventoryItems/Heroes");

        // Get the list of heroes already owned.
        List<HeroItem> ownedHeroes = m_inventoryManager.GetAllItemsOfType<HeroItem>();

        // Get the list of heroes NOT owned.
        List<HeroItem> unownedHeroes = new List<HeroItem>();

        foreach (GameObject heroObject in heroObjects)
        {
            HeroItem inventoryHero = heroObject.GetComponent<HeroItem>();
            if (inventoryHero == null)
            {
                continue;
            }

            if (m_inventoryManager.GetItemCount(inventoryHero.name) <= 0)
            {
                unownedHeroes.Add(inventoryHero);
            }
        }
        
        HeroPackType packType = Utility.GetRandomWeightedOption<HeroPackType>(GetHeroPackTypeWeighting);

	    // Despite its name, this holds the number of chests consumed, and stays zero when the
	    // chest item is not a CollectableItem.
	    int numberOfChestsOwned = 0;
	    CollectableItem chest = InventoryManager.Get().GetItem("Chest") as CollectableItem;
	    if (chest != null)
	    {
		    numberOfChestsOwned = chest.GetNumberConsumed();
	    }
	    
	    
	    int currentHeroCount = ownedHeroes.Count;
        ChestBalanceController chestBalanceController = ChestBalanceController.Get(); 
	    
        int idealNumberOfHeroes = chestBalanceController.GetIdealNumberOfHeroes(numberOfChestsOwned);
	    
        if (idealNumberOfHeroes > currentHeroCount)
        {
            packType = HeroPackType.NewHero;
        }
        else if (idealNumberOfHeroes < currentHeroCount)
        {
            packType = HeroPackType.Upgrade;
        }
        
        // A new hero is impossible when none are unowned, so the result falls back to an upgrade.
        if (packType == HeroPackType.NewHero && unownedHeroes.Count == 0)
        {
            packType = HeroPackType.Upgrade;
        }

        switch (packType)
        {
            case HeroPackType.Upgrade:
            default:
                AddItemCard(2);
                HeroItem heroUpgrade = ownedHeroes[UnityEngine.Random.Range(0, ownedHeroes.Count)];
                heroUpgrade.LevelUpHero();
                SetHeroItemImage(heroUpgrade.name, GetLocalization.GetString("HERO_LEVELLEDUP"));
                return "HeroLevelUp" + heroUpgrade.name;
            case HeroPackType.NewHero:
                AddItemCard(3);
                HeroItem newHero = unownedHeroes[UnityEngine.Random.Range(0, unownedHeroes.Count)];
                m_inventoryManager.GiveItem(newHero.name, 1);
                SetHeroItemImage(newHero.name, GetLocalization.GetString("HERO_UNLOCKED"));
                return "HeroUnlock" + newHero.name;
        }
    }

    /// <summary>
    /// Groups the ids of equipment that can spawn at the tower level by rarity, then picks a rarity
    /// by walking the non-empty groups and subtracting their weights from a roll, and picks a
    /// random item within that group. The card's rarity is the group index. The item is granted and
    /// its image set before the content string is returned.
    /// </summary>
    private string GenerateEquipment()
    {
        List<List<string>> inventoryItemRarityPairs = new List<List<string>>();
        for (int i = 0; i < (int)EquipmentItem.Rarity.MAX_Rarity; ++i)
        {
            inventoryItemRarityPairs.Add(new List<string>());
        }

        UnityEngine.Object[] equipmentObjects = Resources.LoadAll("InventoryItems/Equipment");
        foreach (GameObject equipmentObject in equipmentObjects)
        {
            EquipmentItem inventoryEquipment = equipmentObject.GetComponent<EquipmentItem>();
            if (inventoryEquipment.SpawnsAtLevel(m_towerLevel))
            {
                inventoryItemRarityPairs[(int)inventoryEquipment.rarity].Add(inventoryEquipment.m_itemId);
            }
        }

        // Add up the weighting.
        float equipmentRarityTotalWeighting = 0.0f;
        // Only rarities that have at least one item add their weight, so empty rarities take no
        // share of the roll.
        for (int i = 0; i < (int)EquipmentItem.Rarity.MAX_Rarity; ++i)
        {
            List<string> equipmentList = inventoryItemRarityPairs[i];
            if (equipmentList.Count > 0)
            {
                equipmentRarityTotalWeighting += EquipmentItem.GetRarityWeighting((EquipmentItem.Rarity)i);
            }
        }

        string equipmentChoice = string.Empty;

        // Suppose three non-empty rarities weigh 60, 30 and 10 and the roll is 75. It exceeds 60,
        // leaving 15, which is within 30, so the second rarity is chosen.
        float equipmentRarityRandom = UnityEngine.Random.Range(0f, equipmentRarityTotalWeighting);
        for (int i = 0; i < (int)EquipmentItem.Rarity.MAX_Rarity; ++i)
        {
            if (inventoryItemRarityPairs[i].Count > 0)
            {
                float rarityWeighting = EquipmentItem.GetRarityWeighting((EquipmentItem.Rarity)i);

                if (equipmentRarityRandom <= rarityWeighting)
                {
                    equipmentChoice = inventoryItemRarityPairs[i][UnityEngine.Random.Range(0, inventoryItemRarityPairs[i].Count)];
                    AddItemCard(i);
                    break;
                }
                else
                {
                    equipmentRarityRandom -= rarityWeighting;
                }
            }
        }

        // Add the item to the inventory.
        bool equipmentAdded = m_inventoryManager.GiveItem(equipmentChoice, 1);
        if (!equipmentAdded)
        {
            Debug.LogError("Error, equipment item not added");
        }

        // Set UI stuff.
        SetEquipmentItemImage(equipmentChoice);

        return "Equipment" + equipmentChoice;
    }

    /// <summary>
    /// Rounds to three significant digits. For 12345, the magnitude is 4, so it divides by 100 to
    /// get 123.45, rounds to 123 and multiplies back to 12300. For 87, the magnitude is 1, so it
    /// divides by 0.1 to get 870 and returns 87 unchanged.
    /// </summary>
    private int CleanUpCoinAmount(int coinAmount)
    {
        int orderOfMagnitude = Mathf.FloorToInt(Mathf.Log10(coinAmount));
        int numberToRoundTo = Mathf.RoundToInt(coinAmount / Mathf.Pow(10, (orderOfMagnitude - 2)));

        return Mathf.RoundToInt(numberToRoundTo * Mathf.Pow(10, (orderOfMagnitude - 2)));
    }

    /// <summary>
    /// Scales the gold earned for the tower level by the pack multiplier (2, 4, 6, 8 or 20) and a
    /// random variance from 0.8 to 1.2, truncates it, then rounds it to three significant digits.
    /// For example, a base of 1000 with a Medium pack and variance 1.1 gives 4400, granted as gold
    /// and recorded as "Coins_Medium_4400".
    /// </summary>
    private string GenerateCoins()
    {
        // Calculate the coins in the chest.
        RoomBalanceController roomBalanceController = RoomBalanceController.Get();
        int goldForCurrentTowerLevel = roomBalanceController.GetGoldEarned(m_towerLevel);

        int goldAmount = 0;
        string goldName = string.Empty;
        string contentName = string.Empty;
    
        float coinVariance = UnityEngine.Random.Range(0.8f, 1.2f);
        CoinPackType packType = Utility.GetRandomWeightedOption<CoinPackType>(GetCoinPackTypeWeighting);

        switch (packType)
        {
            case CoinPackType.Small:
                goldAmount = CleanUpCoinAmount((int)(goldForCurrentTowerLevel * 2 * coinVariance));
                goldName = GetLocalization.GetString("SMALLCOINS");
                contentName = "Coins_Small_" + goldAmount.ToString();
                AddItemCard(0);
                break;
            case CoinPackType.Medium:
                goldAmount = CleanUpCoinAmount((int)(goldForCurrentTowerLevel * 4 * coinVariance));
                goldName = GetLocalization.GetString("MEDIUMCOINS");
                contentName = "Coins_Medium_" + goldAmount.ToString();
                AddItemCard(0);
                break;
            case CoinPackType.Large:
                goldAmount = CleanUpCoinAmount((int)(goldForCurrentTowerLevel * 6 * coinVariance));
                goldName = GetLocalization.GetString("LARGECOINS");
                contentName = "Coins_Large_" + goldAmount.ToString();
                AddItemCard(1);
                break;
            case CoinPackType.Mega:
                goldAmount = CleanUpCoinAmount((int)(goldForCurrentTowerLevel * 8 * coinVariance));
                goldName = GetLocalization.GetString("MEGACOINS");
                contentName = "Coins_Mega_" + goldAmount.ToString();
                AddItemCard(2);
                break;
            case CoinPackType.Jackpot:
                goldAmount = CleanUpCoinAmount((int)(goldForCurrentTowerLevel * 20 * coinVariance));
                goldName = GetLocalization.GetString("JACKPOTCOINS");
                contentName = "Coins_Jackpot_" + goldAmount.ToString();
                AddItemCard(3);
                break;
        }

        // Gold is granted here, before any visuals show it.
        m_inventoryManager.GiveItem("Gold", goldAmount);

        SetCoinItemImage(goldName + ": " + goldAmount.ToString(), (int)packType);
        return contentName;
    }

    /// <summary>
    /// Picks a pack type first. One-of-each grants one of every consumable on a rarity-1 card.
    /// Other types also roll a size: 1, 3 or 5 items on cards of rarity 0, 1 or 2. This returns
    /// strings such as "Consumable3HealingPotion".
    /// </summary>
    private string GenerateConsumable()
    {
        // Determine the consumable type.
        ConsumablePackType packType = Utility.GetRandomWeightedOption<ConsumablePackType>(GetConsumablePackTypeWeighting);

        if (packType == ConsumablePackType.AllConsumables)
        {
            AddItemCard(1);
            m_inventoryManager.GiveItem("ChargeAbility", 1);
            m_inventoryManager.GiveItem("HealingPotion", 1);
            m_inventoryManager.GiveItem("BoostDamage", 1);
            SetConsumableItemImage(1, "AllConsumables");
            return "Consumable1OfEachConsumable";
        }
        else
        {
            ConsumablePackSize packSize = Utility.GetRandomWeightedOption<ConsumablePackSize>(GetConsumablePackSizeWeighting);

            int amountToGive = 1;
            switch (packSize)
            {
                case ConsumablePackSize.Small:
                default:
                    amountToGive = 1;
                    AddItemCard(0);
                    break;
                case ConsumablePackSize.Medium:
                    amountToGive = 3;
                    AddItemCard(1);
                    break;
                case ConsumablePackSize.Large:
                    amountToGive = 5;
                    AddItemCard(2);
                    break;
            }

            string consumableName = string.Empty;
            switch (packType)
            {
                case ConsumablePackType.BoostDamage:
                default:
                    consumableName = "BoostDamage";
                    break;
                case ConsumablePackType.HealingPotion:
                    consumableName = "HealingPotion";
                    break;
                case ConsumablePackType.ChargeAbility:
                    consumableName = "ChargeAbility";
                    break;
            }

            m_inventoryManager.GiveItem(consumableName, amountToGive);

            // Set UI stuff.
            SetConsumableItemImage(amountToGive, consumableName);

            return "Consumable" + amountToGive.ToString() + consumableName;
        }
    }

    /// <summary>
    /// Spends one chest first, which fires the inventory listener as a decrease. It then builds
    /// exactly five rewards, the first always equipment, advancing m_itemCount after each one so
    /// every generator fills its own slot. The finished list goes to analytics and is returned.
    /// </summary>
    public List<string> GenerateChestContents()
    {
        m_itemCount = 0;

        m_inventoryManager.RemoveItemAmount("Chest", 1);

        int numberOfItems;
        bool heroPackAdded = false;

        List<string> newContents = new List<string>();

        numberOfItems = 5;
        
        // Give the user guaranteed equipment first.
        newContents.Add(GenerateEquipment());
        m_itemCount++;

        // Start at the count set in the guaranteed equipment.
        for (int i = newContents.Count; i < numberOfItems; ++i)
        {
            // Find out what kind of chest is in the pack
            ChestContentsType packContentsType = Utility.GetRandomWeightedOption<ChestContentsType>(GetContentTypeWeighting);

            // Remove any hero packs if there's already been one.
            if (heroPackAdded && packContentsType == ChestContentsType.Hero)
            {
                // A second hero roll becomes coins, so a chest holds at most one hero reward.
                packContentsType = ChestContentsType.Coins;
            }

            // Handle the various chest cases.
            switch (packContentsType)
            {
                case ChestContentsType.Coins:
                    newContents.Add(GenerateCoins());
                    break;
                case ChestContentsType.Consumable:
                    newContents.Add(GenerateConsumable());
                    break;
                case ChestContentsType.Equipment:
                    newContents.Add(GenerateEquipment());
                    break;
                case ChestContentsType.Hero:
                    heroPackAdded = true;
                    newContents.Add(GenerateHero());
                    break;
            }

            ++m_itemCount;
        }

        // Fire analytics.
        GameSparksManager gameSparksManager = GameSparksManager.Get();
        gameSparksManager.FireChestOpenedAnalytics(newContents);

        return newContents;
    }

    /// <summary>
    /// Weights for the four slots after the guaranteed equipment: hero's 10 is one sixteenth of the
    /// 160 total.
    /// </summary>
    private static float GetContentTypeWeighting(ChestContentsType type)
    {
        switch (type)
        {
            case ChestContentsType.Equipment:
            default:
                return 50f;
            case ChestContentsType.Coins:
                return 50f;
            case ChestContentsType.Consumable:
                return 50f;
            case ChestContentsType.Hero:
                return 10f;
        }
    }

    /// <summary>
    /// Out of a total of 100, a jackpot carries 1 and a small pack carries 50.
    /// </summary>
    private static float GetCoinPackTypeWeighting(CoinPackType type)
    {
        switch (type)
        {
            case CoinPackType.Small:
            default:
                return 50f;
            case CoinPackType.Medium:
                return 25f;
            case CoinPackType.Large:
                return 15f;
            case CoinPackType.Mega:
                return 9f;
            case CoinPackType.Jackpot:
                return 1f;
        }
    }

    /// <summary>
    /// Out of 70, the one-of-each pack carries 10 and damage boosts carry 30.
    /// </summary>
    private static float GetConsumablePackTypeWeighting(ConsumablePackType type)
    {
        switch (type)
        {
            default:
            case ConsumablePackType.BoostDamage:
                return 30f;
            case ConsumablePackType.HealingPotion:
                return 15f;
            case ConsumablePackType.ChargeAbility:
                return 15f;
            case ConsumablePackType.AllConsumables:
                return 10f;
        }
    }

    /// <summary>
    /// Out of 22, a single item carries 15 and a five-item pack carries 2.
    /// </summary>
    private static float GetConsumablePackSizeWeighting(ConsumablePackSize type)
    {
        switch (type)
        {
            case ConsumablePackSize.Small:
            default:
                return 15f;
            case ConsumablePackSize.Medium:
                return 5f;
            case ConsumablePackSize.Large:
                return 2f;
        }
    }

    /// <summary>
    /// Only decides the hero reward when the owned count matches the ideal count; otherwise
    /// GenerateHero overrides the pick.
    /// </summary>
    private static float GetHeroPackTypeWeighting(HeroPackType type)
    {
        switch (type)
        {
            case HeroPackType.Upgrade:
            default:
                return 20f;
            case HeroPackType.NewHero:
                return 10f;
        }
    }
}
