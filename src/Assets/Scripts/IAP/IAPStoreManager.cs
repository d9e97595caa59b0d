using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

/* IAPStoreManager
 * Description: Used to build a product catalouge and complete purchases through IAP.
 *  After a purchase is completed, the product purchased is rewarded to the player.
 */

public class IAPStoreManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Set once by the first Awake; later copies destroy themselves instead of replacing it.
    /// </summary>
    static IAPStoreManager s_instance;

    // Holds a map between the store system id's and the reward on completion
    [System.Serializable]
    public struct IAPProductItemBinding
    {
        public string productId;
        public InventoryItem linkedItem;
        public ProductType productType;
        public int amountToGive;
        public Sprite uiImage;
    }
    /// <summary>
    /// Each productId must be unique, because Initialise adds them to a Dictionary, which throws on
    /// a duplicate key.
    /// </summary>
    public List<IAPProductItemBinding> m_productCatalouge;

    Dictionary<string, IAPProductItemBinding> m_productItemLookup = new Dictionary<string, IAPProductItemBinding>();

    IStoreController m_storeController;          // The Unity Purchasing system.
    IExtensionProvider m_storeExtensionProvider; // The store-specific Purchasing subsystems.

    /// <summary>
    /// Only one callback is held. A second BuyProduct before the store responds replaces it, so the
    /// earlier caller is never told the result.
    /// </summary>
    UnityAction<bool> m_purchaseCompleteCallback;

    public static IAPStoreManager Get()
    {
        return s_instance;
    }

    void Awake()
    {
        // Singleton pattern because we must has a gameobject in the scene for the Unity Store to talk to
        // Persists between scenes
        if (s_instance != null)
        {
            // The whole duplicate game object goes, and it never runs Initialise, so products are
            // registered only once.
            Destroy(this.gameObject);
        }
        else
        {
            s_instance = this;
            DontDestroyOnLoad(this.gameObject);

            Initialise();
        }
    }

    bool IsInitialized()
    {
        // Both fields are set together in OnInitialized and cleared together in
        // OnInitializeFailed, so this and IsConnected agree in the shown code.
        return m_storeController != null && m_storeExtensionProvider != null;
    }

    public bool IsConnected()
    {
        return m_storeController != null;
    }

    public void Initialise()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Build out our product catalouge
        foreach (IAPProductItemBinding binding in m_productCatalouge)
        {
            builder.AddProduct(binding.productId, binding.productType);

            // A duplicate productId throws here, before UnityPurchasing.Initialize is reached, so
            // the store would never initialise.
            m_productItemLookup.Add(binding.productId, binding);
        }

        // The result arrives later through OnInitialized or OnInitializeFailed. Until then
        // IsInitialized is false and BuyProduct fails with PurchasingUnavailable.
        UnityPurchasing.Initialize(this, builder);
    }

    //
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Store our controllers
        Debug.Log("IAPStoreManager initialised");

        var products = controller.products;
        foreach (Product product in products.all)
        {
            Debug.Log("IAPStoreManager has " + product.definition.id + " " + product.metadata.localizedTitle + " : " + product.metadata.localizedPrice);
        }

        // The controllers are stored only after the product log, so calls made before this
        // callback still see null.
        m_storeController = controller;
        m_storeExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up unsuccessful. Check inspector for errors or implement error recovery

        Debug.LogError("IAPStoreManager failed to initialise: " + error);

        m_storeController = null;
        m_storeExtensionProvider = null;
    }

    /*
     * @brief Get Product details from purchasing system List
     */
    public Product GetProductDetails(string productId)
    {
        // Null before initialisation or after a failed one, the same as an unknown id.
        if (m_storeController == null)
            return null;

        return m_storeController.products.WithID(productId);
    }

    /*
     * @brief Get Product prize as a string with currency
     */
    public string GetPriceString(string productId)
    {
        Product product = GetProductDetails(productId);
        if (product == null)
        {
            Debug.LogError("Unable to GetPriceString because an product '" + productId + "' could not be found");
            // An empty string lets the UI show a blank price rather than throw.
            return string.Empty;
        }

        return product.metadata.localizedPriceString;
    }

    public string GetProductItemCountLabel(string productId)
    {
        IAPProductItemBinding binding;
        if (!m_productItemLookup.TryGetValue(productId, out binding))
        {
            Debug.LogError("Unable to GetProductLabel price because a product binding for '" + productId + "' is not registered");
            return string.Empty;
        }

        // linkedItem must be assigned in the catalogue. For example, amountToGive 5 and the name
        // "Gem" give "5 x Gem".
        string localisedName = binding.linkedItem.localisedName;
        string label = binding.amountToGive + " x " + localisedName;

        return label;
    }

    /*
     * @brief Get Product UI image from our catalouge
     */
    public Sprite GetProductUIImage(string productId)
    {
        IAPProductItemBinding binding;
        if (!m_productItemLookup.TryGetValue(productId, out binding))
        {
            Debug.LogError("Unable to GetProductLabel price because a product binding for '" + productId + "' is not registered");

            return null;
        }

        return binding.uiImage;
    }

    /*
     * @brief Start procress of purchasing a product
     * @param productId id of the product to purchase
     */
    public void BuyProduct(string productId)
    {
        // Passing null clears any callback left by an earlier purchase, so its caller is not
        // notified about this one.
        BuyProduct(productId, null);
    }

    /*
     * @brief Start procress of purchasing a product
     * @param productId id of the product to purchase
     * @param purchaseCompleteCallback callback to invoke once the purchasing api has responded
     */
    public void BuyProduct(string productId, UnityAction<bool> purchaseCompleteCallback = null)
    {
        //Store for analytics
        IAPAnalytics(productId, PurchaseState.Attempt);

        // Stored before the checks so the early-failure paths below also report false to this
        // caller.
        m_purchaseCompleteCallback = purchaseCompleteCallback;

        if (!IsInitialized())
        {
            Debug.LogError("Cannot complete purchase: IAPStoreManager not initialised");
            OnPurchaseFailed(null, PurchaseFailureReason.PurchasingUnavailable);
            return;
        }

        Product product = m_storeController.products.WithID(productId);
        if (product == null)
        {
            Debug.LogError("Cannot complete purchase: product with id '" + productId + "' not found");
            // product is null here, so analytics record "unknown" rather than the requested id.
            OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
            return;
        }

        if (! product.availableToPurchase)
        {
            Debug.LogError("Cannot complete purchase: product with id '" + productId + "' is not available for purchase");
            OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
            return;
        }

        // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
        Debug.Log("Requesting product Purchase: '" + product.definition.id + "'");
        // The result comes later through ProcessPurchase or OnPurchaseFailed, which both use
        // m_purchaseCompleteCallback.
        m_storeController.InitiatePurchase(product);
    }

    /*
     * @brief Allow user to restore previous purchases
     */
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            Debug.LogError("RestorePurchases failed: IAPStoreManager not initialised");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // Only iPhone and OSX players restore; on other platforms this method does nothing.
            Debug.Log("Restoring purchases...");

            // Fetch the Apple store-specific subsystem.
            IAppleExtensions apple_extensions = m_storeExtensionProvider.GetExtension<IAppleExtensions>();

            // Show wait overlay
            WaitForActionOverlay.ShowIfAvailable();

            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple_extensions.RestoreTransactions((result) =>
            {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then no purchases are available to be restored.
                Debug.Log("RestorePurchases result: " + result);

                // Hidden whatever the result. Restored products arrive separately through
                // ProcessPurchase.
                WaitForActionOverlay.HideIfAvailable();
            });
        }
    }

    /*
     * @brief Called once the purchasing api has successfully purchased a product, reward product to player
     */
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // A consumable product has been purchased by this user.
        // Or, a non-consumable product has been successfully restored after a
        // reinstall. PROCEED TO CONSUME OR RESTORE.

        Product product = args.purchasedProduct;
        Debug.Log("Purchase of '" + product.definition.id + "' complete");

        // Stays false if GiveItem refuses, yet the purchase is still returned as Complete.
        // Complete is returned on every path, even when nothing was given.
        bool success = false;

        // Pass the product to the distribution system to provision IAP goodies
        IAPProductItemBinding binding;
        if (m_productItemLookup.TryGetValue(product.definition.id, out binding))
        {
            InventoryManager inventoryManager = InventoryManager.Get();

            InventoryItem inventoryItem = binding.linkedItem;
            // Inventory items are looked up by linkedItem.name, so it must match a name the
            // InventoryManager knows.
            if (inventoryManager.GiveItem(inventoryItem.name, binding.amountToGive))
            {
                // When all goes well, we need to store in game
                InventoryItem item = inventoryManager.GetItem(inventoryItem.name);
                // OnPurchased runs on the manager's copy from GetItem, not on the catalogue's
                // linkedItem.
                item.OnPurchased();

                Debug.Log("Successfully purchased item '" + product.definition.id + "', gave player " + binding.amountToGive + " of '" + inventoryItem.name + "'");
                
                IAPAnalytics(product.definition.id, PurchaseState.Success);
                GameEventBroadcaster.Broadcast(GameEventTrigger.OnSuccessfulPurchase);

                success = true;
            }

            // inform the purchaser of the result
            if (m_purchaseCompleteCallback != null)
            {
                // The callback is not cleared after use, so later ProcessPurchase calls, such as
                // restores, invoke the last one set. A failed GiveItem reports false here but
                // fires no Fail analytics.
                m_purchaseCompleteCallback(success);
            }
        }
        else
        {
            Debug.LogError("Could not find binding to item for '" + product.definition.id + "'");
            // An unbound id reports false to the callback and Fail to analytics, but the purchase
            // is still returned as Complete.
            OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
        }

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
        // saving purchased products to the cloud, and when that save is delayed. 
        return PurchaseProcessingResult.Complete;
    }

    public enum PurchaseState
    {
        Attempt,
        Success,
        Fail
    }
    public void IAPAnalytics(string purchaseName, PurchaseState state, string failReason = "")
    {
        // Analytics are skipped when no GameSparksManager exists.
        GameSparksManager gameSparksManager = GameSparksManager.Get();
        if(gameSparksManager != null)
        {
            switch(state)
            {
                case(PurchaseState.Attempt):
                    {
                        gameSparksManager.FireIAPAttemptAnalytics(purchaseName);
                        break;
                    }
                case(PurchaseState.Success):
                    {
                        gameSparksManager.FireIAPSuccessAnalytics(purchaseName);
                        break;
                    }
                case(PurchaseState.Fail):
                    {
                        gameSparksManager.FireIAPFailedAnalytics(purchaseName, failReason);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // Used when the failure happens before a Product is found.
        string productId = "unknown";
        if (product != null)
            productId = product.definition.id;

        Debug.LogError("Failed to purchase '" + productId + "': " + failureReason);


        if (m_purchaseCompleteCallback != null)
        {
            Debug.LogError("OnPurchaseFailed invoking m_purchaseCompleteCallback");
            // The caller hears false before the Fail analytics event is sent.
            m_purchaseCompleteCallback(false);
        }

        IAPAnalytics(productId, PurchaseState.Fail, failureReason.ToString());
    }
}
