/*
 * Creates one FacebookManager, GCManager and GPGManager on first use and logs players in and out
 * through them. Each Enable call instantiates its manager from the prefab once, registers
 * callbacks, keeps it across scene loads and then logs in. Disable calls log out and, if the
 * player has that service's id, queue the credential for removal and sync the player to the
 * server.
 */
using UnityEngine;

public class SocialManager : ElriNex.Singleton<SocialManager> {

	public FacebookManager facebookManagerPrefab;
	public GPGManager gpgManagerPrefab;
	public GCManager gcManagerPrefab;

	FacebookManager fbm;
	GPGManager gpgm;
	GCManager gcm;

	public void EnableFB (OurPlayerInfo player )
	{
		if (fbm == null) {
			fbm = Instantiate (facebookManagerPrefab);
			fbm.RegisterCallbacks ();
			// Keeps the manager across scene loads, so the null check above creates it only once.
			DontDestroyOnLoad (fbm);
		}

		// Login runs on every call, even when the manager already existed.
		fbm.Login (player);
	}
	
	public void DisableFB (OurPlayerInfo player)
	{
		if (fbm != null) {
			fbm.Logout ();
		}

		// Without an fbId nothing is queued or synced, and unlike the other Disable methods no
		// error is logged.
		if (!string.IsNullOrEmpty (player.fbId)) {
			player.AddRemoveqCredential (new ElriNex.FBCredential (player.fbId));
			player.FacebookFriends = null;
			Dir.am.SyncUpdatesToServer (player);			
		}
	}

	public void EnableGC (OurPlayerInfo player)
	{
		if (gcm == null) {
			gcm = Instantiate (gcManagerPrefab);
			gcm.RegisterCallbacks ();
			DontDestroyOnLoad (gcm);
		}
		
		gcm.Login (player);
	}
	
	public void DisableGC (OurPlayerInfo player)
	{
		if (gcm != null) {
			gcm.Logout ();
		}
		
		if (!string.IsNullOrEmpty (player.gcId)) {
			player.AddRemoveqCredential (new ElriNex.GCCredential (player.gcId));
			player.GameCenterFriends = null;
			Dir.am.SyncUpdatesToServer (player);
		} 
		else {
			Debug.LogError ("ClientController::DisableGC - called while player's " + player + " gcId is null.");			
		}		
	}

	public void EnableGPG (OurPlayerInfo player)
	{
		if (gpgm == null) {
			gpgm = Instantiate (gpgManagerPrefab);
			gpgm.RegisterCallbacks ();
			DontDestroyOnLoad (gpgm);
		}
		
		gpgm.Login (player);
	}
	
	public void DisableGPG (OurPlayerInfo player)
	{
		if (gpgm != null) {
			gpgm.Logout ();
		}
		
		if (!string.IsNullOrEmpty (player.gpgId)) {
			// Unlike the other two, no friend list is cleared here.
			player.AddRemoveqCredential (new ElriNex.GPGCredential (player.gpgId));
			Dir.am.SyncUpdatesToServer (player);
		} 
		else {
			Debug.LogError ("ClientController::DisableGPG - called while local player's " + player + " gpgId is null!");			
		}		
	}

	public void SendSocialAchievements(OurPlayerInfo player)
	{
		// Achievements go only to managers that exist and report LoggedIn; FacebookManager is not
		// included.
		if (gpgm != null && gpgm.LoginStatus == ElriNex.LoginStatus.LoggedIn)
		{
			gpgm.SendSocialAchievements();
		}
		
		if (gcm != null && gcm.LoginStatus == ElriNex.LoginStatus.LoggedIn)
		{
			gcm.SendSocialAchievements();
		}
	}
}
