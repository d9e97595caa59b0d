// Stand-in for the IronSource ads SDK (ads service, not rebuilt): no video is available and nothing shows, unless a test's own
// call (MakeRewardedVideoAvailable) makes one; showing it raises opened, rewarded and closed. Interstitials and offerwall are never ready.
using System;
using System.Collections.Generic;

public class IronSource
{
	static IronSource s_agent;
	static bool s_rewardedVideoAvailable;
	static readonly Dictionary<string, IronSourcePlacement> s_placements = new Dictionary<string, IronSourcePlacement>();

	public static IronSource Agent { get { return s_agent ?? (s_agent = new IronSource()); } }

	internal static void MakeRewardedVideoAvailable(string placementName, string rewardName, int rewardAmount)
	{
		s_placements[placementName] = new IronSourcePlacement(placementName, rewardName, rewardAmount);
		SetRewardedVideoAvailable(true);
	}

	internal static void Reset() { s_placements.Clear(); s_rewardedVideoAvailable = false; }

	static void SetRewardedVideoAvailable(bool available)
	{
		if (s_rewardedVideoAvailable == available) return;
		s_rewardedVideoAvailable = available;
		IronSourceEvents.RaiseAvailabilityChanged(available);
	}

	/// <summary>
	/// init keeps no app key and starts nothing in this stub, whereas the SDK's init begins
	/// initializing the listed ad units for that key.
	/// </summary>
	public void init(string appKey, params string[] adUnits) { }
	public void setUserId(string userId) { }
	public void shouldTrackNetworkState(bool track) { }
	/// <summary>
	/// Writes nothing here, unlike the SDK, which logs whether each mediated network is integrated.
	/// </summary>
	public void validateIntegration() { }
	public void onApplicationPause(bool isPaused) { }
	public bool isRewardedVideoAvailable() { return s_rewardedVideoAvailable; }
	public bool isInterstitialReady() { return false; }
	public bool isOfferwallAvailable() { return false; }
	public void showInterstitial(string placementName) { }
	public void showOfferwall(string placementName) { }

	public IronSourcePlacement getPlacementInfo(string placementName)
	{
		IronSourcePlacement placement;
		return placementName != null && s_placements.TryGetValue(placementName, out placement) ? placement : null;
	}

	public void showRewardedVideo(string placementName)
	{
		IronSourcePlacement placement = getPlacementInfo(placementName);
		if (!s_rewardedVideoAvailable || placement == null)
		{
			StandIn.Engine.Later(() => IronSourceEvents.RaiseShowFailed(new IronSourceError(509, "Show Fail - No ads to show")));
			return;
		}
		SetRewardedVideoAvailable(false);
		// the video plays after this call returns: its events come in the next frame, as the SDK's callbacks do
		StandIn.Engine.Later(() => IronSourceEvents.RaiseShown(placement));
	}
}

public static class IronSourceAdUnits
{
	public static string REWARDED_VIDEO { get { return "rewardedvideo"; } }
	public static string INTERSTITIAL { get { return "interstitial"; } }
	public static string OFFERWALL { get { return "offerwall"; } }
}

public class IronSourceError
{
	readonly int m_code;
	readonly string m_description;
	internal IronSourceError(int code, string description) { m_code = code; m_description = description; }
	public override string ToString() { return m_code + " : " + m_description; }
}

public class IronSourcePlacement
{
	readonly string m_placementName, m_rewardName;
	readonly int m_rewardAmount;

	internal IronSourcePlacement(string placementName, string rewardName, int rewardAmount) { m_placementName = placementName; m_rewardName = rewardName; m_rewardAmount = rewardAmount; }

	public string getPlacementName() { return m_placementName; }
	public string getRewardName() { return m_rewardName; }
	public int getRewardAmount() { return m_rewardAmount; }
}

public static class IronSourceEvents
{
	public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
	public static event Action onRewardedVideoAdOpenedEvent, onRewardedVideoAdClosedEvent;
#pragma warning disable 67
	public static event Action onRewardedVideoAdStartedEvent, onRewardedVideoAdEndedEvent;
#pragma warning restore 67
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

	internal static void RaiseAvailabilityChanged(bool available) { onRewardedVideoAvailabilityChangedEvent?.Invoke(available); }
	internal static void RaiseShowFailed(IronSourceError error) { onRewardedVideoAdShowFailedEvent?.Invoke(error); }

	internal static void RaiseShown(IronSourcePlacement placement)
	{
		onRewardedVideoAdOpenedEvent?.Invoke();
		onRewardedVideoAdRewardedEvent?.Invoke(placement);
		onRewardedVideoAdClosedEvent?.Invoke();
	}
}
