/*
 * Keeps one persistent instance that holds every registered ad provider by name, plus a queue of
 * ad spaces deferred for later. Availability checks, reward lookups and show requests are passed
 * to each provider in turn, and the first provider that answers true handles the request. It also
 * obtains the device advertising ID, which providers read when they initialise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/**
 * var s_instance = AdvertisingManager.Get();
 **/
public class AdvertisingManager : MonoBehaviour
{

  //Advertising Identifier the device uses
  private string m_advertisingId;

  //singlton instance for the AdvertismentManager
  private static AdvertisingManager s_instance;


  /// <summary>
  /// Keyed by provider name; the dictionary's enumeration order decides which provider is tried
  /// first.
  /// </summary>
  Dictionary<string, AdvertisingProvider> m_activeProviders = new Dictionary<string, AdvertisingProvider>();
  Queue<AdSpace> m_delayedAdSpaces = new Queue<AdSpace>();

  public static AdvertisingManager Get()
  {
    return s_instance;
  }


  public string advertisingId
  {
    get { return m_advertisingId; }
  }
  public int delayedAdsCount
  {
    get { return m_delayedAdSpaces.Count; }
  }

  /**
   * Initialse the AdvertisingManager singleton and setup anything else the provider requires.
   * 
   * Each provider has to be initialised with seperate code in its respective section.
   **/
  void Awake()
  {

    //Make sure we are the only AdvertisingManager in the game
    if (s_instance == null) {
      DontDestroyOnLoad(gameObject);
      s_instance = this;
    } else if(s_instance != this) {
      // The first instance survives scene loads; any later instance destroys its own game object.
      Destroy(gameObject);
    }


    //Get unity id
    if (Application.platform == RuntimePlatform.OSXEditor ||
      Application.platform == RuntimePlatform.WindowsEditor)
    {
      // Editor platforms get a fixed ID without asking the platform.
      m_advertisingId = "TEST_ID";
    }
    else if (!Application.RequestAdvertisingIdentifierAsync(SetAdvertisingId))
    {
      Debug.LogError("Advertising ID not supported on this platform");
    }
  }

  void Update()
  {
  }

  void SetAdvertisingId(string advertisingId, bool isTrackingEnabled, string errorMessage)
  {
    // errorMessage is empty string if successful
    if (errorMessage.Length > 0)
    {
      // On an error the previously stored ID is kept.
      Debug.LogError("Error retrieving the advertising ID: " + errorMessage);
      return;
    }

    m_advertisingId = advertisingId;

    Debug.Log("Advertising ID set: " + m_advertisingId + " with tracking " + (isTrackingEnabled ? "enabled" : "disabled"));
  }


  /// <summary>
  /// Rejects a second provider with the same name, and stores a provider only if its Initialise
  /// returns true.
  /// </summary>
  public bool RegisterProvider(AdvertisingProvider provider)
  {
    string providerName = provider.providerName;
    if (m_activeProviders.ContainsKey(providerName))
    {
      Debug.LogError("Provider " + providerName + " has already been registered");
      return false;
    }

    Debug.Log(providerName + " successfully initialised and registered");

    if (!provider.Initialise())
    {
      return false;
    }

    m_activeProviders[providerName] = provider;

    return true;
  }

  public bool UpdateRewardInfo(RewardedVideoSpace adSpace)
  {
    foreach(KeyValuePair<string, AdvertisingProvider> KVP in m_activeProviders)
    {
      if (KVP.Value.UpdateRewardInfo(adSpace))
      {
        return true;
      }
    }

    return false;
  }


  public bool HasAdAvailable(AdSpace adSpace)
  {
    foreach (KeyValuePair<string, AdvertisingProvider> KVP in m_activeProviders)
    {
      if (KVP.Value.HasAdAvailable(adSpace))
      {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// A null space returns false without recording a failure; the fail event fires only after every
  /// provider refuses.
  /// </summary>
  public bool ShowAd(AdSpace adSpace, UnityAction onCompletionAction = null)
  {
    if(adSpace == null)
    {
      return false;
    }

    foreach (KeyValuePair<string, AdvertisingProvider> KVP in m_activeProviders)
    {
      if (KVP.Value.ShowAd(adSpace, onCompletionAction))
      {
        return true;
      }
    }

    //Failed to show, record the failure
    GameSparksManager.Get().FireWatchAdFailAnalytics(adSpace.placmentName, "Failed to show");

    return false;
  }

  public void QueueDelayedAd(AdSpace adSpace)
  {
    Debug.Log("Queuing " + adSpace.placmentName + " ad for later viewing");

    adSpace.OnQueuedForDelayedShow();

    m_delayedAdSpaces.Enqueue(adSpace);
  }

  /// <summary>
  /// Dequeues until one space shows. Null spaces and spaces no provider can show are dropped, not
  /// requeued; for example a queue of [null, A failing, B] shows B, empties the queue and returns
  /// true.
  /// </summary>
  public bool ShowNextDelayedAd(UnityAction onCompletionAction)
  {
    if(m_delayedAdSpaces.Count == 0)
    {
      return false;
    }

    AdSpace adSpace = m_delayedAdSpaces.Dequeue();
    if (adSpace == null)
    {
      Debug.LogError("Next AdSpace on the queue was null");
      return ShowNextDelayedAd(onCompletionAction);
    }

    Debug.Log("Showing delayed ad " + adSpace.placmentName);
    if (!ShowAd(adSpace, onCompletionAction))
    {
      return ShowNextDelayedAd(onCompletionAction);
    }

    return true;
  }
}
