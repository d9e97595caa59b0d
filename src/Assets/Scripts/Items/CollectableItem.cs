/*
 * Records which collectables the player has taken as bits in one long, plus how many copies of
 * this item have been consumed, and shares this with the cloud through its base class. Collecting
 * sets a bit and flags a save. Loading or combining with another copy merges by taking the bitwise
 * union of collections and the larger amount and consumed count, so a merge can't lower either.
 * The same struct of amount, bits and consumed count is written as binary to a stream or as JSON
 * for the cloud.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;

public class CollectableItem : CloudMetaDataItem
{
    public enum CollectableType
    {
        Chest
    }

    [Serializable]
    private struct CollectableItemData
    {
        public long collectedItems0;

        /// <summary>
        /// OptionalField lets binary data written before these fields existed still deserialise,
        /// leaving them at zero.
        /// </summary>
        [System.Runtime.Serialization.OptionalField(VersionAdded = 2)]
        public int numberConsumed;

        [System.Runtime.Serialization.OptionalField(VersionAdded = 3)]
        public int currentAmount;
    }

	private long m_collectedItems0;
    private int m_numberConsumed;

    public int GetNumberConsumed()
    {
        return m_numberConsumed;
    }

    public bool HasCollected(int chestId)
    {
        if (chestId < 0)
        {
            Debug.LogError("HasCollected item id given was a invalid negative number");
            return false;
        }

        // Id 3 gives bit 0b1000. C# uses only the low six bits of a long shift count, so id 65
        // maps to the same bit as id 1.
        long bit = 1L << chestId;
        if ((bit & m_collectedItems0) != 0)
            return true;

        return false;
    }

    /// <summary>
    /// Returns false for negative or already collected ids; only a newly set bit flags a save.
    /// </summary>
    public bool CollectItem(int collectableId)
    {
        if(collectableId < 0)
        {
            Debug.LogError("CollectItem collectable id given was a invalid negative number");
            return false;
        }

        if (HasCollected(collectableId))
        {
            Debug.LogError("Player has already collected " + collectableId);
            return false;
        }

        long bit = 1L << collectableId;
        m_collectedItems0 |= bit;

        // Set as requiring a save
        FlagDataForSave();

        return true;
    }

	public long CombineCollection(long otherCollection)
	{
		// Example: other 0b0101 and own 0b0011 give 0b0111; because it differs, a save is flagged
		// and the union kept. The merged value is returned either way.
		long tmpResult = otherCollection | m_collectedItems0;

		if (tmpResult != m_collectedItems0)
		{
            // Set as requiring a save
            FlagDataForSave();

            m_collectedItems0 = tmpResult;
		}

		return m_collectedItems0;
	}

    private CollectableItemData GetCollectableData()
    {
        // Amount, bits and consumed count are gathered in one struct so binary and JSON output
        // carry the same fields.
        CollectableItemData data = new CollectableItemData { currentAmount = m_currentAmount, collectedItems0 = m_collectedItems0, numberConsumed = m_numberConsumed };

        return data;
    }

    public override void SaveToFile()
    {
        // Save to cloud also saves to file
        base.SaveToFile();

        if (!m_savedToCloud)
        {
            SaveMetaDataToCloud();
        }
    }

    public override void SerializeDataToStream(System.IO.Stream stream)
    {
        CollectableItemData tmpData = GetCollectableData();

        BinaryFormatter bf = new BinaryFormatter();
        bf.Serialize(stream, tmpData);
    }

    public override string SerialiseToJson()
    {
        CollectableItemData tmpData = GetCollectableData();

        string json = JsonUtility.ToJson(tmpData);

        return json;
    }

    public override bool LoadDataIntoItem(string jsonString)
    {
        try
        {
            // Any exception from parsing or merging is caught, logged with the JSON, and reported
            // as false.
            CollectableItemData tmpData = JsonUtility.FromJson<CollectableItemData>(jsonString);

            // Bundle the struct as an object for serialization
            return LoadDataIntoItem((System.Object)tmpData);
        }
        catch
        {
            Debug.LogError("Failed to load json data to collectable item " + name + ". json: " + jsonString);
        }

        return false;
    }

    public override bool LoadDataIntoItem(System.Object data)
    {
        // Only an exactly typed, boxed CollectableItemData is accepted; anything else is logged
        // and rejected.
        if (data.GetType() != typeof(CollectableItemData))
        {
            Debug.LogError("Failed to load data because it is a " + data.GetType() + " not a CollectableItemData");
            return false;
        }

        CollectableItemData tmpData = (CollectableItemData)data;

        // Merge rather than overwrite: local amount 3 and loaded 5 give 5, and local 5 with loaded
        // 3 keeps 5, so older data can't roll progress back.
        int maxAmount = Math.Max(tmpData.currentAmount, m_currentAmount);

        _SetAmount(maxAmount);

        m_collectedItems0 = tmpData.collectedItems0 | m_collectedItems0;

        m_numberConsumed = Mathf.Max(tmpData.numberConsumed, m_numberConsumed);

        return true;
    }

    public override int RemoveItem(int amount)
    {
        // Only what the base actually removed is counted; asking for 5 when the base returns 2
        // adds 2 to the consumed total.
        int amountConsumed = base.RemoveItem(amount);

        if(amountConsumed == 0)
        {
            return 0;
        }

        m_numberConsumed += amountConsumed;

        return amountConsumed;
    }

}
