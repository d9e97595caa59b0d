// Stand-in for the Google Play Games plugin (sign-in service, not rebuilt): no player is signed in, so no server auth code is given.
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform s_instance;

		public static PlayGamesPlatform Instance { get { return s_instance ?? (s_instance = new PlayGamesPlatform()); } }

		public static PlayGamesPlatform Activate() { return Instance; }

		public void GetServerAuthCode(Action<CommonStatusCodes, string> callback) { callback(CommonStatusCodes.SignInRequired, null); }
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum CommonStatusCodes { Success = 0, SignInRequired = 4 }
}
