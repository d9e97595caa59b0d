using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

//Plays a video and at its conclusion, rewards the player
public class RewardedVideoSpace : AdSpace
{
  public class AdReward
  {
    public string name;
    public int amount;

    public AdReward() { }

    //Give the reward thats been allocated to this AdReward object
    //true if it HAS BEEN sucessfuly given
    public bool GiveReward()
    {
      // False when the inventory does not know the item name; nothing is given then.
      bool found = InventoryManager.Get().GiveItem(name, amount);

      if (!found)
      {
        Debug.LogError("Reward not found in inventory manager");
      }

      return found;
    }
  }

  [Serializable]
  public class OnAdRewardGiven : UnityEvent<AdReward>{}

  public bool m_delayShowing = false;


  public bool m_giveRewardInAdvance = false;
  public bool m_hideOnStartIfUnavailable = false;

  //UI which shows before the video plays which allows the player to skip
  public CanvasRenderer m_offerPanelPrefab;
  //UI which shows after the video if complete. Used to thank players and let them know what reward they obtained.
  public CanvasRenderer m_rewardPanelPrefab;


  [Header("AdEvents")]
  public OnAdRewardGiven m_onRewardedAdGiven;

  UnityAction m_completionCallbackForOffer;

  AdReward m_reward;
  bool m_rewardGiven;

  public bool rewardGiven { get { return m_rewardGiven; } }

  public AdReward reward { get { return m_reward; } set { m_reward = value; } }

  void Start()
  {
    // Until Start runs, adType keeps the enum's default value.
    m_adType = AdType.RewardedVideo;

    if(m_hideOnStartIfUnavailable)
    {
      // Checked once at Start; the space stays hidden even if an ad becomes available later.
      if(!AdvertisingManager.Get().HasAdAvailable(this))
      {
        gameObject.SetActive(false);
      }
    }
  }

  public void ShowOffer(UnityAction onCompletionAction = null)
  {
    // Without an offer prefab nothing happens and the callback is not stored.
    if (m_offerPanelPrefab == null)
    {
      return;
    }

    GameSparksManager.Get().FireWatchAdOfferAnalytics(m_placmentName);

    //Make sure we have one
    AdvertisingManager.Get().UpdateRewardInfo(this);

    m_completionCallbackForOffer = onCompletionAction;
    
    m_adState = AdState.Offered;
    CanvasRenderer offerObj = Instantiate(m_offerPanelPrefab, transform, false);
    Button confirmButton = offerObj.GetComponentInChildren<Button>();
    confirmButton.onClick.AddListener(Play);
  }

  public void Play()
  {
    Debug.Log("RewardedVideoSpace Playing " + m_placmentName);

    // A delayed ad is queued and its state is not set to Showing. With m_giveRewardInAdvance the
    // reward is given now. When the queued ad plays later, RewardedGiven does nothing because the
    // flag stays set until AdComplete.
    if (m_delayShowing)
    {
      AdvertisingManager.Get().QueueDelayedAd(this);

      if (m_giveRewardInAdvance)
      {
        RewardedGiven();

        //Reward has been given, tell who ever triggered the delayed ad its complete
        if(m_completionCallbackForOffer != null)
        {
          m_completionCallbackForOffer.Invoke();
        }
      }

      return;
    }



    // Showing is set only if some provider accepted the ad.
    if (AdvertisingManager.Get().ShowAd(this, m_completionCallbackForOffer))
    {
      m_adState = AdState.Showing;
    }
  }

  public void RewardedGiven()
  {
    // Prevents paying out twice for one play; the flag is cleared only by AdComplete.
    if (reward == null || m_rewardGiven)
    {
      return;
    }

    Debug.Log("Reward " + reward.name + " x" + reward.amount + " given for " + m_placmentName);

    // Set before GiveReward, so the flag stays set even if the item is not found.
    m_rewardGiven = true;
    m_reward.GiveReward();

    //Let anything that might be listening on this specific AdSpace know about the event
    if (m_onRewardedAdGiven != null)
    {
      m_onRewardedAdGiven.Invoke(m_reward);
    }


    if(m_rewardPanelPrefab != null)
    {
      CanvasRenderer rewardObj = Instantiate(m_rewardPanelPrefab, transform, false);
    }


  }

  public override void AdComplete()
  {
    base.AdComplete();

    // Lets the same space be rewarded again on its next play.
    m_rewardGiven = false;
  }
}
