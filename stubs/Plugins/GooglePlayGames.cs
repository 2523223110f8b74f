// Stand-in for the Google Play Games plugin (sign-in): Activate makes it Social.Active; its local user never signs in.
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : Local
	{
		static PlayGamesPlatform instance = new PlayGamesPlatform();

		public static PlayGamesPlatform Activate()
		{
			Social.Active = instance;
			return instance;
		}

		public void SignOut() { }
	}
}
