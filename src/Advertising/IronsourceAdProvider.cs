/*
 * Bridges the IronSource SDK into the ad system for device builds. At start it registers with
 * AdvertisingManager, passes the app key, user ID and enabled ad units to the SDK, and routes
 * ShowAd calls to the matching SDK show method. The space being shown is kept in m_currentAdSpace,
 * and the SDK's rewarded video callbacks move that space through opened, started, ended and
 * closed. Reward and close callbacks can arrive in either order, so whichever comes second marks
 * the space complete and clears m_currentAdSpace.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;





public class IronsourceAdProvider : AdvertisingProvider
{
  [Header("Debug")]
  public bool m_testIntergration;

  /// <summary>
  /// Set by the last accepted ShowAd; every SDK callback acts on it, and it is cleared once the
  /// space completes or fails.
  /// </summary>
  public AdSpace m_currentAdSpace;

  protected UnityAction m_completionAction;




  //We can start these off without showing any ads and queue them up for later
  [Tooltip("IronSource supports Network Change Status, which enables the SDK to change the availability according to network modifications, i.e. in the case of no network connection, the availability will turn to FALSE.")]
  public bool m_trackNetworkState = true;

  void Start()
  {
    m_providerName = "Ironsource";

    if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
    {
      // Destroying the component here also runs OnDisable, which removes the SDK handlers that
      // OnEnable added.
      Destroy(this);
      return;
    }
    else
    {
      // Registration runs Initialise immediately, so m_appKey from the base Awake and
      // m_activeAdTypes must already be set.
      AdvertisingManager.Get().RegisterProvider(this);
    }

    RegisterAllSupportedAdTypes();
  }


  /// <summary>
  /// Always returns true, so the manager keeps this provider whatever the SDK calls do.
  /// </summary>
  public override bool Initialise()
  {
    AdvertisingManager adManager = AdvertisingManager.Get();

    //Set ID
    IronSource.Agent.setUserId(adManager.advertisingId);

    //Set ad types
    IronSource.Agent.init(m_appKey, GetActiveAdUnitNames());

    //Set State
    IronSource.Agent.shouldTrackNetworkState(m_trackNetworkState);

    //Test
    if (m_testIntergration)
    {
      IronSource.Agent.validateIntegration();
    }

    return true;
  }

  //Setup event subscriptions
  protected void OnEnable()
  {
    Debug.Log("Enabling IronSourceEvents RewardedVideo");

    IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChanged;
    IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoStarted;
    IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoEnded;
    IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoOpened;
    IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoClosed;
    IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoFailed;

    IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoRewardGiven;
  }
  protected void OnDisable()
  {
    Debug.Log("Disabling IronSourceEvents RewardedVideo");

    IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= RewardedVideoAvailabilityChanged;
    IronSourceEvents.onRewardedVideoAdStartedEvent -= RewardedVideoStarted;
    IronSourceEvents.onRewardedVideoAdEndedEvent -= RewardedVideoEnded;
    IronSourceEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoOpened;
    IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoClosed;
    IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoFailed;

    IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoRewardGiven;
  }


  /// <summary>
  /// Collects SDK unit names in the fixed order rewarded video, interstitial, offerwall, filling
  /// from index 0. The array length is the count of m_activeAdTypes, so unmatched slots stay null;
  /// for example an active list of [Interstitial, None] gives [INTERSTITIAL, null].
  /// </summary>
  public string[] GetActiveAdUnitNames()
  {
    string[] names = new string[m_activeAdTypes.Count];
    int itr = 0;

    if (IsActiveAdType(AdType.RewardedVideo))
    {
      names[itr] = IronSourceAdUnits.REWARDED_VIDEO;
      itr++;
    }
    if (IsActiveAdType(AdType.Interstitial))
    {
      names[itr] = IronSourceAdUnits.INTERSTITIAL;
      itr++;
    }
    if (IsActiveAdType(AdType.OfferWall))
    {
      names[itr] = IronSourceAdUnits.OFFERWALL;
      itr++;
    }


    return names;
  }

  /// <summary>
  /// Rebuilds the supported list from scratch; the base OnValidate checks m_activeAdTypes against
  /// it.
  /// </summary>
  protected override void RegisterAllSupportedAdTypes()
  {
    m_supportedAdTypes.Clear();

    RegisterSupportedAdType(AdType.Interstitial);
    RegisterSupportedAdType(AdType.OfferWall);
    RegisterSupportedAdType(AdType.RewardedVideo);
  }

  void OnApplicationPause(bool isPaused)
  {
    IronSource.Agent.onApplicationPause(isPaused);
  }

  /// <summary>
  /// Asks the SDK directly for the space's ad type without checking m_activeAdTypes; any other
  /// type, such as None, gives false.
  /// </summary>
  public override bool HasAdAvailable(AdSpace adSpace)
  {
    switch (adSpace.adType)
    {
      case AdType.RewardedVideo:
        return IronSource.Agent.isRewardedVideoAvailable();
      case AdType.Interstitial:
        return IronSource.Agent.isInterstitialReady();
      case AdType.OfferWall:
        return IronSource.Agent.isOfferwallAvailable();
    }

    return false;
  }



  public override bool UpdateRewardInfo(RewardedVideoSpace adSpace)
  {
    // A null placement means the SDK does not know this name, so returning false lets the manager
    // try the next provider.
    IronSourcePlacement placement = IronSource.Agent.getPlacementInfo(adSpace.placmentName);
    if (placement == null)
    {
      return false;
    }

    UpdateRewardInfo(adSpace, placement);

    return true;
  }

  /// <summary>
  /// Reuses an existing reward object and only overwrites its name and amount with the SDK
  /// placement's values.
  /// </summary>
  public void UpdateRewardInfo(RewardedVideoSpace adSpace, IronSourcePlacement placement)
  {
    //Grab the reward name from their backend and create a reward object out of it
    if (adSpace.reward == null)
    {
      adSpace.reward = new RewardedVideoSpace.AdReward();
    }

    adSpace.reward.name = placement.getRewardName();
    adSpace.reward.amount = placement.getRewardAmount();
  }

  public override bool ShowAd(AdSpace adSpace, UnityAction onCompletionAction)
  {
    if (!HasAdAvailable(adSpace))
    {
      return false;
    }

    // Only a space in the Showing state blocks a new one; a current space in another state, such
    // as Closed while awaiting its reward, is replaced.
    if (m_currentAdSpace != null && m_currentAdSpace.adState == AdSpace.AdState.Showing)
    {
      Debug.LogWarning("Ad space '" + m_currentAdSpace.placmentName + "' is currently showing, can't play '" + adSpace.placmentName + "' yet");
      return false;
    }

    // Both are stored before the SDK call so that callbacks raised by the show find them.
    m_completionAction = onCompletionAction;
    m_currentAdSpace = adSpace;


    switch (adSpace.adType)
    {
      case AdType.RewardedVideo:
        IronSource.Agent.showRewardedVideo(adSpace.placmentName);
        break;
      case AdType.Interstitial:
        IronSource.Agent.showInterstitial(adSpace.placmentName);
        break;
      case AdType.OfferWall:
        IronSource.Agent.showOfferwall(adSpace.placmentName);
        break;
    }


    return true;
  }




  void RewardedVideoAvailabilityChanged(bool isAvailable)
  {
  }

  /// <summary>
  /// A failed show marks the space complete and releases it without invoking the completion action.
  /// </summary>
  void RewardedVideoFailed(IronSourceError error)
  {
    if (m_currentAdSpace != null)
    {
      m_currentAdSpace.AdComplete();
    }

    m_currentAdSpace = null;
  }

  /// <summary>
  /// Like the ended, opened and closed handlers, this only logs when no space is current, as
  /// happens once a space has completed or failed.
  /// </summary>
  void RewardedVideoStarted()
  {
    if(m_currentAdSpace == null)
    {
      Debug.Log("Ironsource RewardedVideoStarted called with no m_currentAdSpace set");
      return;
    }

    Debug.Log("Ironsource RewardedVideoSpace " + m_currentAdSpace.placmentName + " started");
    m_currentAdSpace.AdStarted();
  }

  void RewardedVideoEnded()
  {
    if (m_currentAdSpace == null)
    {
      Debug.Log("Ironsource RewardedVideoEnded called with no m_currentAdSpace set");
      return;
    }

    Debug.Log("Ironsource RewardedVideoSpace " + m_currentAdSpace.placmentName + " ended");
    m_currentAdSpace.AdEnded();
  }

  void RewardedVideoOpened()
  {
    if (m_currentAdSpace == null)
    {
      Debug.Log("Ironsource RewardedVideoOpened called with no m_currentAdSpace set");
      return;
    }

    Debug.Log("Ironsource RewardedVideoSpace " + m_currentAdSpace.placmentName + " opened");
    m_currentAdSpace.AdOpened();
  }

  void RewardedVideoClosed()
  {
    if (m_currentAdSpace == null)
    {
      Debug.Log("Ironsource RewardedVideoClosed called with no m_currentAdSpace set");
      return;
    }

    Debug.Log("Ironsource RewardedVideoSpace " + m_currentAdSpace.placmentName + " closed");

    RewardedVideoSpace rewardedSpace = (RewardedVideoSpace)m_currentAdSpace;
    rewardedSpace.AdClosed();

    //We got a reward, so this must of completed in the closed method
    if (rewardedSpace.rewardGiven)
    {
      rewardedSpace.AdComplete();
      m_currentAdSpace = null;
    }



    // Runs on every close, whether or not the reward has arrived yet.
    if (m_completionAction != null)
    {
      m_completionAction.Invoke();
    }
  }

  /// <summary>
  /// Rewards are ignored, with only a log, when no space is current, when the SDK placement name
  /// differs from the current space's, or when the current space is not a rewarded video.
  /// </summary>
  void RewardedVideoRewardGiven(IronSourcePlacement placement)
  {
    //Validate we have a usable ad space
    if (m_currentAdSpace == null)
    {
      Debug.LogError("Reward recieved without m_currentAdSpace being set");
      return;
    }
    else if(m_currentAdSpace.placmentName != placement.getPlacementName())
    {
      Debug.LogError("Reward recieved from ad space '" + placement.getPlacementName() + "' that does not match the active one '" + m_currentAdSpace.placmentName + "'");
      return;
    }
    //Make sure its the right type of AdSpace.
    else if(m_currentAdSpace.adType != AdType.RewardedVideo)
    {
      Debug.LogError("Reward recieved from ad space '" + m_currentAdSpace.placmentName + "that is not a rewarded space: type " + m_currentAdSpace.adType.ToString());
      return;
    }


    //Setup and give reward
    RewardedVideoSpace rewardedSpace = (RewardedVideoSpace)m_currentAdSpace;
    // The SDK placement's reward is copied onto the space before RewardedGiven hands that reward
    // out.
    UpdateRewardInfo(rewardedSpace, placement);
    rewardedSpace.RewardedGiven();


    //RewardedVideoClosed got called before, finish up
    if (rewardedSpace.adState == AdSpace.AdState.Closed)
    {
      rewardedSpace.AdComplete();
      m_currentAdSpace = null;
    }
  }

}
