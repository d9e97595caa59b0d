/*
 * Simulates rewarded video ads inside the editor. It registers with AdvertisingManager only on
 * editor platforms, looks up placements in the inspector list m_placments, and shows a rewarded
 * video by instantiating a canvas prefab. Pressing that canvas's close button runs the whole
 * ending sequence at once, granting the reward, completing the space and invoking the caller's
 * completion action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class PCDummyProvider : AdvertisingProvider
{
  /// <summary>
  /// Inspector entry for one placement. The name is matched against AdSpace placement names, and
  /// the reward name and amount are copied into the space's reward.
  /// </summary>
  [Serializable]
  public class AdPlacementDetails
  {
    public string name;
    public AdType type;
    public string reward;
    public int rewardAmount;

    public bool active = true;
  }


  public Canvas m_pcDummyVideoAd;
  public Canvas m_pcDummyInterstitial;

  public List<AdPlacementDetails> m_placments = new List<AdPlacementDetails>();

  public AdSpace m_currentAdSpace;

  protected UnityAction m_completionAction;


  void Start()
  {
    m_providerName = "PCDummy";

    if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
    {
      AdvertisingManager.Get().RegisterProvider(this);
    }
    else
    {
      Destroy(this);
      return;
    }

    RegisterAllSupportedAdTypes();
  }

  public override bool Initialise()
  {
    return true;
  }

  // Update is called once per frame
  void Update()
  {
    
  }


  protected override void RegisterAllSupportedAdTypes()
  {
    m_supportedAdTypes.Clear();

    RegisterSupportedAdType(AdType.RewardedVideo);
  }

  /// <summary>
  /// Available only if the type is active on this provider, a placement with the space's name
  /// exists, and that placement is marked active.
  /// </summary>
  public override bool HasAdAvailable(AdSpace adSpace)
  {
    AdType adType = adSpace.adType;
    if (!IsActiveAdType(adType))
    {
      return false;
    }

    AdPlacementDetails details = GetAdPlacement(adSpace.placmentName);
    if (details == null)
    {
      return false;
    }

    return details.active;
  }


  public override bool UpdateRewardInfo(RewardedVideoSpace adSpace)
  {
    AdPlacementDetails placementDetails = GetAdPlacement(adSpace.placmentName);

    if (placementDetails == null)
    {
      return false;
    }

    UpdateRewardInfo(adSpace, placementDetails);

    return true;
  }

  /// <summary>
  /// Always replaces the space's reward with a new object rather than editing the existing one.
  /// </summary>
  public void UpdateRewardInfo(RewardedVideoSpace adSpace, AdPlacementDetails placement)
  {
    //Grab the reward name from the placement details and create a reward object out of it
    RewardedVideoSpace.AdReward reward = new RewardedVideoSpace.AdReward();

    reward.name = placement.reward;
    reward.amount = placement.rewardAmount;

    adSpace.reward = reward;
  }

  public override bool ShowAd(AdSpace adSpace, UnityAction onCompletionAction)
  {
    // Any current space blocks a new show, not only one in the Showing state, because the space is
    // released only when the close button is pressed.
    if(m_currentAdSpace != null)
    {
      Debug.LogWarning("Ad space '" + m_currentAdSpace.placmentName + "' is currently active, can't play '" + adSpace.placmentName + "' yet");
      return false;
    }

    if (!HasAdAvailable(adSpace))
    {
      return false;
    }

    m_completionAction = onCompletionAction;

    m_currentAdSpace = adSpace;


    switch (adSpace.adType)
    {
      case AdType.RewardedVideo:
        if (!ShowRewardedVideo(m_currentAdSpace as RewardedVideoSpace))
        {
          // Clearing here keeps a failed setup from blocking later shows.
          m_currentAdSpace = null;
          return false;
        }
        break;
      case AdType.Interstitial:

        break;
      case AdType.OfferWall:

        break;
    }


    return true;
  }


  /// <summary>
  /// Returns false if the prefab is unset, or if the instance lacks a Panel/CloseButton child with
  /// a Button.
  /// </summary>
  bool ShowRewardedVideo(RewardedVideoSpace rewardedAdSpace)
  {
    if(m_pcDummyVideoAd == null)
    {
      return false;
    }

    Canvas videoAdObj = Instantiate(m_pcDummyVideoAd);
    if (videoAdObj == null)
    {
      return false;
    }

    Transform closeButtonTransform = videoAdObj.transform.Find("Panel/CloseButton");
    if(closeButtonTransform == null)
    {
      return false;
    }

    Button closeButton = closeButtonTransform.GetComponent<Button>();
    if (closeButton == null)
    {
      return false;
    }


    // Opened and started fire at once, since there is no real playback to wait for.
    rewardedAdSpace.AdOpened();



    rewardedAdSpace.AdStarted();

    closeButton.onClick.AddListener(RewardedAdComplete);

    return true;
  }

  /// <summary>
  /// The order matters: AdEnded before AdClosed lets AdClosed record a successful watch, and
  /// RewardedGiven must run before AdComplete, which resets the reward-given flag.
  /// </summary>
  void RewardedAdComplete()
  {
    RewardedVideoSpace rewardedSpace = m_currentAdSpace as RewardedVideoSpace;
    if (rewardedSpace == null)
    {
      return;
    }

    //Make sure we grab its reward
    if (rewardedSpace.reward == null)
    {
      // Fills the reward from the placement list when the space has none yet.
      UpdateRewardInfo(rewardedSpace);
    }


    rewardedSpace.AdEnded();

    rewardedSpace.AdClosed();

    rewardedSpace.RewardedGiven();

    //'network' provided that the ad has completed
    //Its safe to assume  PC dummies would have 100% of actions shown
    rewardedSpace.AdComplete();

    //Let the caller know that they dummy video just completed
    if (m_completionAction != null)
    {
      m_completionAction.Invoke();
    }

    // Cleared last, so the space is still current while the completion action runs.
    m_currentAdSpace = null;

  }

  /// <summary>
  /// Linear search by name. It returns null when nothing matches, and with duplicate names the
  /// first entry wins.
  /// </summary>
  AdPlacementDetails GetAdPlacement(string placementName)
  {
    foreach (AdPlacementDetails placement in m_placments)
    {
      if(placement.name == placementName)
      {
        return placement;
      }
    }
    return null;
  }
}
