/// <summary>
/// The kinds of ad the game can deal with, None meaning no ad.
/// </summary>
public enum AdType
{
  None,
  RewardedVideo,
  Interstitial,
  OfferWall
}
