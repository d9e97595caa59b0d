/*
 * Keeps an inventory item's metadata in step with cloud storage through the cloud manager. Being
 * added starts a load. If the load fails or no manager exists, a timer restarts at zero. Update
 * advances it and retries once it reaches m_loadAttemptFrequency seconds, while a negative timer
 * means no retry is pending. Saving writes to file and, unless already marked saved to cloud,
 * pushes the item's JSON, but only after a load has succeeded. A failed save or a new
 * FlagDataForSave clears the saved mark so a later save sends again.
 */
using UnityEngine;

public class CloudMetaDataItem : InventoryItem
{
    /// <summary>
    /// Static, so every instance shares the same retry interval in seconds.
    /// </summary>
    public static float m_loadAttemptFrequency = 5.0f;

    protected bool m_savedToCloud;
    protected bool m_hasSyncedMetaData;
    /// <summary>
    /// -1 means idle; zero or more counts seconds since the last unsuccessful load.
    /// </summary>
    protected float m_timeSinceLastLoadAttempt = -1.0f;

	public bool savedToCloud
	{
		get
		{
			return m_savedToCloud;
		}

		set
		{
			m_savedToCloud = value;
		}
	}

    protected virtual void Update()
    {
        if(m_timeSinceLastLoadAttempt < 0.0f)
        {
            return;
        }

        m_timeSinceLastLoadAttempt += Time.deltaTime;

        if(m_timeSinceLastLoadAttempt >= m_loadAttemptFrequency)
        {
            LoadItemMetadataFromCloud();
        }
    }

    protected override void Start()
    {
        base.Start();
    }

	public override void SaveToFile()
	{
        // Save to cloud also saves to file
		base.SaveToFile();
        if(!m_savedToCloud)
        {
            SaveMetaDataToCloud();
        }
	}

	public void SaveMetaDataToCloud()
	{
        if(!m_hasSyncedMetaData)
        {
            // Return early because we don't have up to date data to save
            return;
        }

        GameSparksManager sparkManager = GameSparksManager.Get();
        if (sparkManager != null)
		{
			// Marked before the request so repeat SaveToFile calls don't resend while it is
			// pending; the result callback clears the mark on failure.
			m_savedToCloud = true;
            sparkManager.SaveItemMetadataToCloud(name, SerialiseToJson(), OnMetadataSavedToCloudResult);
        }
	}

	public void LoadItemMetadataFromCloud()
	{
        // Always reset load timer
        m_timeSinceLastLoadAttempt = -1.0f;

        GameSparksManager sparkManager = GameSparksManager.Get();
        if (sparkManager != null)
        {
            sparkManager.LoadItemMetadataFromCloud(name, OnMetadataFromCloudResult);
        }
        else
        {
            // No manager yet: restart the timer so Update retries after the interval.
            m_timeSinceLastLoadAttempt = 0;
        }
	}

	protected void OnMetadataFromCloudResult(bool result)
    {
        if(result)
        {
            m_timeSinceLastLoadAttempt = -1.0f;
            m_hasSyncedMetaData = true;
        }
        else
        {
            m_timeSinceLastLoadAttempt = 0.0f;
        }
	}

    protected void OnMetadataSavedToCloudResult(bool result)
    {
        if (!result)
        {
            m_savedToCloud = false;
        }
    }

    public override void FlagDataForSave()
	{
		base.FlagDataForSave();
		m_savedToCloud = false;
	}

	public override void OnAdded()
	{
		base.OnAdded();

        // Load any metadata from the cloud
        LoadItemMetadataFromCloud();
	}
}
