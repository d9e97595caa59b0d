using UnityEngine;
using UnityEngine.Events;

/**
 * Base class which defines overridable functions for advertising types
 * Ensures that state vairiables are appropriatly defines for each ad type and their current progress.
 **/
public class AdSpace : MonoBehaviour
{
  /**
   * Used to track a specific ad placement, i.e. "Battle over offering revival" or "Shop access offering points"
   **/
  public string m_placmentName;

  /// <summary>
  /// Set by each subclass, as RewardedVideoSpace does in Start.
  /// </summary>
  protected AdType m_adType;

  /**
   * Information about the ad state, used to time when user input is required or if an advert should not be shown yet.
   **/
  public enum AdState
  {
    None,
    Ready,
    Offered,
    
    Showing,
    Ended,
    Closed,

    Failed,
    Complete

  }
  /// <summary>
  /// Starts as None.
  /// </summary>
  protected AdState m_adState;

  /**
   * Events that are triggered by an AdSpaces behaviour.  This can then be exposed in the 
   * Unity Editor to call a function when an Ad of this type begins or ends.
   * 
   * Useful for muting music temporarily or other relevant behaviours that need to respond to
   * playing an ad 
   **/
  public UnityEvent m_onAdStarted;
  public UnityEvent m_onAdEnded;
  public UnityEvent m_onAdOpened;
  public UnityEvent m_onAdClosed;
  public UnityEvent m_onAdComplete;



  public AdType adType
  {
    get { return m_adType; }
  }
  public AdState adState
  {
    get { return m_adState; }
  }
  public string placmentName
  {
    get { return m_placmentName; }
  }


  void Update()
  {

  }

  /**
   * Allows an Ad Space to have logic integrated when a set delay timer is started until the ad can be shown.
   * 
   * For example, flagging to the user in the UI that an ad will soon be ready and that their reward
   * is confirmed.
   **/
  public virtual void OnQueuedForDelayedShow()
  {
    
  }

  public virtual void AdStarted()
  {
    // IronsourceAdProvider refuses new ads while its current space is in this state.
    m_adState = AdState.Showing;

    GameSparksManager.Get().FireWatchAdAttemptAnalytics(placmentName);
    if(m_onAdStarted != null)
    {
      m_onAdStarted.Invoke();
    }
  }

  public virtual void AdEnded()
  {
    m_adState = AdState.Ended;

    if(m_onAdEnded != null)
    {
      m_onAdEnded.Invoke();
    }
  }

  /// <summary>
  /// Does not change the state.
  /// </summary>
  public virtual void AdOpened()
  {
    if(m_onAdOpened != null)
    {
      m_onAdOpened.Invoke();
    }
  }

  public virtual void AdClosed()
  {
    //If completed and closed, remember that for analytics
    if (m_adState == AdState.Ended)
    {
      GameSparksManager.Get().FireWatchAdSuccessAnalytics(placmentName);
    }

    m_adState = AdState.Closed;

    if (m_onAdClosed != null)
    {
      m_onAdClosed.Invoke();
    }
  }
  public virtual void AdComplete()
  {
    // RewardedVideoSpace overrides this to also clear its reward flag.
    m_adState = AdState.Complete;

    if(m_onAdComplete != null)
    {
      m_onAdComplete.Invoke();
    }
  }
}
