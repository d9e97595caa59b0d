/*
 * Base for ad providers. It picks the app key for the running platform in Awake and keeps two
 * lists of ad types: those the subclass supports and those chosen in the inspector. Subclasses
 * fill the supported list through RegisterAllSupportedAdTypes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;



public abstract class AdvertisingProvider : MonoBehaviour
{
  public string m_androidAppKey;
  public string m_iosAppKey;

  protected string m_appKey;

  public List<AdType> m_activeAdTypes;

  protected List<AdType> m_supportedAdTypes = new List<AdType>();

  protected string m_providerName;

  public string providerName { get { return m_providerName; } }

  public abstract bool Initialise();
    
   
  protected abstract void RegisterAllSupportedAdTypes();


  public abstract bool HasAdAvailable(AdSpace ad);
  public abstract bool ShowAd(AdSpace ad, UnityAction onCompletionAction);

  public void Awake()
  {
    // On platforms other than Android and iOS, m_appKey is left unset.
    if (Application.platform == RuntimePlatform.Android)
    {
      m_appKey = m_androidAppKey;
    }
    else if (Application.platform == RuntimePlatform.IPhonePlayer)
    {
      m_appKey = m_iosAppKey;
    }
  }

  public bool IsSupportedAdType(AdType adType)
  {
    return m_supportedAdTypes.Contains(adType);
  }
  public bool IsActiveAdType(AdType adType)
  {
    return m_activeAdTypes.Contains(adType);
  }

  protected void RegisterSupportedAdType(AdType adType)
  {
    if (!IsSupportedAdType(adType))
    {
      m_supportedAdTypes.Add(adType);
    }
  }

  /// <summary>
  /// The default false tells AdvertisingManager to try the next provider.
  /// </summary>
  public virtual bool UpdateRewardInfo(RewardedVideoSpace adSpace)
  {
    return false;
  }


  /**
   * Allows each AdvertisingProvider to determine which AdTypes it can handle,
   * and then choose which ones it will actually use.
   **/
  protected void OnValidate()
  {
    RegisterAllSupportedAdTypes();

    for (int i = 0, n = m_activeAdTypes.Count; i < n; ++i)
    {
      if (m_activeAdTypes[i] == AdType.None)
      {
        continue;
      }

      if (!IsSupportedAdType(m_activeAdTypes[i]))
      {
        Debug.LogError(m_activeAdTypes[i].ToString() + " is not supported by this platform");

        // Unsupported choices are replaced with None rather than removed, so the list keeps its
        // length. For example, Interstitial on a provider that registers only RewardedVideo
        // becomes None.
        m_activeAdTypes[i] = AdType.None;
      }

    }
  }
}
