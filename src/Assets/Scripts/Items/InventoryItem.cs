using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

/* InventoryItem
 * Description: Used to store data for collectible items. meta data shows up in the store, but is not save to file.
 *  Data is serialized to file 
 */

public class InventoryItem : MonoBehaviour
{
    ///////////////// MetaData /////////////////

    [Header("InventoryItem meta data")]
    public int m_maxItemCount = 2000000000; // max amount of this item that can be used, useful for items that have limited max value

    ///////////////// File Data /////////////////

    ///////////////// Runtime only /////////////////

    public string m_localisedName;

    /// <summary>
    /// Stays null when the GameObject has no GameEventResponder. The amount setters check for null
    /// before firing.
    /// </summary>
    private GameEventResponder m_eventResponder;
    /// <summary>
    /// Set by FlagDataForSave on every amount change. Cleared only by a successful SaveToFile or a
    /// load.
    /// </summary>
    protected bool m_dataNeedsSaving; // true if data should be saved, used to reduce file IO

    [Header("InventoryItem file data")]
    public int m_currentAmount;

    public int currentAmount { get { return m_currentAmount; } }
    public bool dataNeedsSaving { get { return m_dataNeedsSaving; } }

    public string localisedName { get {
            return GetLocalization.GetString(m_localisedName);
        }
        set
        {
            m_localisedName = value;
        } }

    [Serializable]
    private struct InventoryItemData
    {
        public int currentAmount;
    }

    virtual protected void Start()
    {
        m_eventResponder = GetComponent<GameEventResponder>();
    }

    public virtual void SaveToFile()
    {
        // ensure directory exists
        InventoryManager inventoryManager = InventoryManager.Get();
        if (! Directory.Exists(inventoryManager.inventorySaveDirectory))
        {
            Directory.CreateDirectory(inventoryManager.inventorySaveDirectory);
        }

        // The file name is the GameObject name plus ".dat", added straight onto the directory
        // string, so inventorySaveDirectory has to end with a path separator.
        string filePath = inventoryManager.inventorySaveDirectory + name + ".dat";

        try
        {
            // FileMode.Create truncates any earlier save for this item before the new data is
            // written.
            FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write);

            // setup encryption
            DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
            // Key and IV must match the ones used in LoadFromSerializedData, or files saved here
            // cannot be read back.
            cryptic.Key = EncryptionKey.Key;
            cryptic.IV = EncryptionKey.IV;

            CryptoStream cs = new CryptoStream(file, cryptic.CreateEncryptor(), CryptoStreamMode.Write);

            try
            {
                SerializeDataToStream(cs);

                // Closing the CryptoStream writes the final padded block. The save flag is cleared
                // only after this close succeeds.
                cs.Close();
                Debug.Log(filePath + " saved successfully");

                m_dataNeedsSaving = false;
            }
            catch (Exception ex)
            {
                Debug.LogError("Error saving " + filePath + ", failed to serialise to stream: " + ex.Message);
            }
            
            file.Close();
        }
        catch(IOException e)
        {
            Debug.LogError("Failed to write item data to file " + filePath + " : " + e.Message);
        }

        
    }

    // save data to stream for serialisation to file or otherwise
    public virtual void SerializeDataToStream(Stream stream)
    {
        // assign data struct
        InventoryItemData data = new InventoryItemData();
        data.currentAmount = currentAmount;

        // nail the data in a format that can be serialised
        BinaryFormatter formatter = new BinaryFormatter();

        // serialise
        formatter.Serialize(stream, data);
    }

    public virtual string SerialiseToJson()
    {
        // assign data struct
        InventoryItemData data = new InventoryItemData();
        data.currentAmount = currentAmount;

        // json
        return JsonUtility.ToJson(data);
    }

    /// <summary>
    /// Returns false only when deserialisation throws. A result of the wrong type still returns
    /// true, after LoadDataIntoItem has logged the mismatch.
    /// </summary>
    public bool LoadFromSerializedData(Stream stream)
    {
        // create a data object to assign values to from the file
        BinaryFormatter formatter = new BinaryFormatter();

        DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
        cryptic.Key = EncryptionKey.Key;
        cryptic.IV = EncryptionKey.IV;

        CryptoStream cs = new CryptoStream(stream, cryptic.CreateDecryptor(), CryptoStreamMode.Read);

        // Deserialise the data
        object data;
        try
        {
            data = formatter.Deserialize(cs);
        }
        catch (Exception)
        {
            return false;
        }

        // close file
        cs.Close();

        // apply to components
        LoadDataIntoItem(data);

        return true;
    }

    public virtual bool LoadDataIntoItem(string jsonString)
    {
        try
        {
            //Data from file
            InventoryItemData data = JsonUtility.FromJson<InventoryItemData>(jsonString);

            // The struct is boxed here, so it goes to the object overload, which does the type
            // check and the merge.
            return LoadDataIntoItem(data);
        }
        catch
        {
            Debug.LogError("Failed to load json data to item " + name + ". json: " + jsonString);
        }

        return false;
    }

    public virtual bool LoadDataIntoItem(object data)
    {
        if(data.GetType() != typeof(InventoryItemData))
        {
            Debug.LogError("Failed to load data because it is a " + data.GetType() + " not an InventoryItemData");
            return false;
        }

        InventoryItemData inventoryItemData = (InventoryItemData)data;

        // pick highest amount, can't use this to remove things because they have to be spent and spending will write to the system
        int newAmount = Math.Max(inventoryItemData.currentAmount, m_currentAmount);
        // Loading never lowers the amount: a stored 5 with 8 in memory keeps 8. _SetAmount still
        // fires a change event (delta 0 in that case) and flags a save, and the next line clears
        // that flag.
        _SetAmount(newAmount);

        // we just loaded the data, no need to save it
        m_dataNeedsSaving = false;
                
        return true;
    }

    // Add quantity of item, will be capped at maxValue
    public virtual bool AddItem(int amount)
    {
        // At or above the cap the call returns false, and nothing is sent to the cloud.
        if (currentAmount >= m_maxItemCount)
        {
            Debug.LogError("Attempting to add " + amount + " to " + name + " inventory item, when we already have " + currentAmount + " of max " + m_maxItemCount + "!");
            return false;
        }
        
        // Capped at m_maxItemCount: holding 1990 with a max of 2000 and adding 50 gives 2000. The
        // cloud call below still receives the full 50.
        int newAmount = Math.Min(m_currentAmount + amount, m_maxItemCount);

        _SetAmount(newAmount);

        GiveItemOnCloud(amount);

        return true;
    }

    public virtual int RemoveItem(int amount)
    {
        if (currentAmount <= 0)
        {
            Debug.LogError("Attempting to remove " + amount + " from " + name + " inventory item, when we have " + currentAmount + " left!");
            return 0;
        }

        // Removes at most what is held: asking for 7 with 3 held removes 3, and 3 is what is
        // returned and reported to the cloud.
        int numRemoved = Math.Min(amount, m_currentAmount);
        
        int result = m_currentAmount - numRemoved;

        _SetAmount(result);

        ConsumeItemOnCloud(numRemoved);

        return numRemoved;
    }

    public virtual void _SetAmount(int newAmount)
    {
        GameEventArgs eventArgs = new GameEventArgs();
        // The event carries the change, not the new total, so it has to be computed before
        // m_currentAmount is overwritten.
        eventArgs.Add("amount", (newAmount - m_currentAmount));
        m_currentAmount = newAmount;

        FlagDataForSave();

        if (m_eventResponder != null)
            m_eventResponder.TriggerEvent(GameEventTrigger.OnItemValueChanged, gameObject, eventArgs);
    }

    /// <summary>
    /// When newAmount does not exceed the current amount, nothing changes and the shortfall is
    /// returned (current 10, new 6 returns 4). Otherwise the amount is raised and 0 is returned.
    /// </summary>
    public virtual int SetAmountFromHighestValue(int newAmount)
    {
        if(newAmount <= m_currentAmount)
        {
            // only store the highest value
            return (m_currentAmount - newAmount);
        }

        GameEventArgs eventArgs = new GameEventArgs();
        eventArgs.Add("amount", (newAmount - m_currentAmount));
        m_currentAmount = newAmount;

        FlagDataForSave();

        if (m_eventResponder != null)
            m_eventResponder.TriggerEvent(GameEventTrigger.OnItemValueChanged, gameObject, eventArgs);
        return 0;
    }

    public virtual void FlagDataForSave()
    {
        m_dataNeedsSaving = true;
        InventoryManager.Get().FlagDataForSave(); // inventory manager auto saves to stop hack to memory to add items
        
    }

    // called when a new item is purchased, we might want to collect a pop up and give the player the item associated with the service / product
    public virtual void OnPurchased()
    {

    }

    // called when we get something for free from the cloud, or to pop up things to alert the user
    public virtual void OnAdded()
    {

    }

    // tell the cloud what we are giving
    public virtual void GiveItemOnCloud(int amount)
    {
        Debug.Log("Attempting to give item on cloud " + name);
        GameSparksManager.Get().GiveCloudItem(name, amount);
    }

    // tell the cloud what is disappearing
    public virtual void ConsumeItemOnCloud(int amount)
    {
        GameSparksManager.Get().ConsumeCloudItem(name, amount);
    }
}
