using UnityEngine;
using System.Collections.Generic;
using ElriNex;
using UnityEngine.UI;
using GameAnalyticsSDK;

/// <summary>
/// Shown after a platform login finds an existing remote account. It lets the user switch to that
/// account, merge it with the local one, or cancel. One of the SetMenu methods must fill the player
/// fields first.
/// </summary>
public class PlayerCombineMenuController : MenuController 
{
	public Text headingText;
	public Text explanationText;

	public GameObject facebookVisu;
	public GameObject gameCenterVisu;
	public GameObject gpgVisu;

	public Button switchPlayerButton;
	public Button combinePlayersButton;
	public Button cancelButton;

	OurPlayerInfo remotePlayer;
	OurPlayerInfo localPlayer;
	OurPlayerInfo combinedPlayer;

	void Update()
	{

		// Escape only cancels while the cancel button is visible in the hierarchy.
		if (Input.GetKeyDown(KeyCode.Escape) && cancelButton.gameObject.activeInHierarchy)
		{
			Cancel();
		}

	}

	/// <summary>
	/// Adds one entry per credential that the stored local player has. The names come from the
	/// player passed in.
	/// </summary>
	public string GetEffectiveCredentialsDesc(OurPlayerInfo player)
	{
		List<string> list = new List<string>();

		if (localPlayer.EffectiveFBCredential != null)
			list.Add(player.fbName + " in Facebook");
		if (localPlayer.EffectiveGCCredential != null)
			list.Add(player.gcName + " in GameCenter");
		if (localPlayer.EffectiveGPGCredential != null)
			list.Add(player.gpgName + " in Google Play Games");

		return Strings.Join(", ", list, " or ");
	}

	public void SetMenuFB(OurPlayerInfo localPlayer, OurPlayerInfo remotePlayer) 
	{
		// Note: We are here because we have a fbId on our remote player that we just logged into FB with!
		SetPlayers(localPlayer, remotePlayer);

		facebookVisu.SetActive(true);
		gameCenterVisu.SetActive(false);
		gpgVisu.SetActive(false);
		explanationText.text = "FB " + Dir.fbm.UserName 
			+ " is player " + remotePlayer.PublicName 
				+ " with " + remotePlayer.UnlockedWeapons.Length 
					+ " unlocked weapons and " + remotePlayer.Diamonds + " diamonds.";
		explanationText.text += " Do you want to combine " + remotePlayer.PublicName + " with " + localPlayer.PublicName + "?";
		explanationText.text += "\n\nYou can also switch to " + remotePlayer.PublicName + " and continue playing as " + localPlayer.PublicName + " later";
		// GetEffectiveCredentialsDesc reads the localPlayer field, so SetPlayers must run before
		// this line.
		explanationText.text += " by using " + GetEffectiveCredentialsDesc(localPlayer) + ".";
	}

	public void SetMenuGC(OurPlayerInfo localPlayer, OurPlayerInfo remotePlayer) 
	{
		// Note: We are here because we have a gcId on our remote player that we just logged into GC with!
		SetPlayers(localPlayer, remotePlayer);

		facebookVisu.SetActive(false);
		gameCenterVisu.SetActive(true);
		gpgVisu.SetActive(false);
		explanationText.text = "GC " + Dir.gcm.UserName 
			+ " is player " + remotePlayer.PublicName 
				+ " with " + remotePlayer.UnlockedWeapons.Length 
					+ " unlocked weapons and " + remotePlayer.Diamonds + " diamonds.";
		explanationText.text += " Do you want to combine " + remotePlayer.PublicName + " with " + localPlayer.PublicName + "?";
		explanationText.text += "\n\nYou can also switch to " + remotePlayer.PublicName + " and continue playing as " + localPlayer.PublicName + " later";
		explanationText.text += " by using " + GetEffectiveCredentialsDesc(localPlayer) + ".";
	}

	public void SetMenuGPG(OurPlayerInfo localPlayer, OurPlayerInfo remotePlayer) 
	{
		// Note: We are here because we have a gpgId on our remote player that we just logged into GPG with!
		SetPlayers(localPlayer, remotePlayer);

		facebookVisu.SetActive(false);
		gameCenterVisu.SetActive(false);
		gpgVisu.SetActive(true);
		explanationText.text = "GPG " + Dir.gpgm.UserName 
			+ " is player " + remotePlayer.PublicName 
				+ " with " + remotePlayer.UnlockedWeapons.Length 
					+ " unlocked weapons and " + remotePlayer.Diamonds + " diamonds.";
		explanationText.text += " Do you want to combine " + remotePlayer.PublicName + " with " + localPlayer.PublicName + "?";
		explanationText.text += "\n\nYou can also switch to " + remotePlayer.PublicName + " and continue playing as " + localPlayer.PublicName + " later";
		explanationText.text += " by using " + GetEffectiveCredentialsDesc(localPlayer) + ".";
	}

	void SetPlayers(OurPlayerInfo localPlayer, OurPlayerInfo remotePlayer)
	{
		// The user has used various ways of logging in - GC/GPG/FB and Secret Key and Facebook and so on..
		this.localPlayer = localPlayer;
		this.remotePlayer = remotePlayer;
		// The merge starts as a copy of the remote player. Remote values win for anything the
		// steps below don't overwrite.
		combinedPlayer = new OurPlayerInfo(remotePlayer);

		// Copy new session as we are reloading the same account for this but got a new session id!
		combinedPlayer.session = remotePlayer.session;

		// Keep local name if not a Guest name.
		if(!localPlayer.PublicName.StartsWith("Guest"))
			combinedPlayer.PublicName = localPlayer.PublicName;

		// 1: Combine progress locally!
		combinedPlayer.AddProgress(localPlayer.GetProgress(null));

		// 2: Combine purcases unless already done on remote player...
		if(!combinedPlayer.HasPurchases && localPlayer.HasPurchases)
		{
			// Purchases are never summed. If both players have purchases, the remote value stays.
			combinedPlayer.PurchaseValue = localPlayer.PurchaseValue;
		}

		// 3: Transfer Facebook stuff
		if(localPlayer.fbId != null)
		{
			// Remove old id from this player!
			if(combinedPlayer.fbId != null)
				combinedPlayer.AddRemoveqCredential(new FBCredential(combinedPlayer.fbId, null));
			// The remote id is queued for removal and cleared only when the local player has its
			// own. After that, the id comes from the local auth method added below.
			combinedPlayer.fbId = null;

			// Copy over the new id
			combinedPlayer.FacebookFriends = localPlayer.FacebookFriends; // Copy but may be null...
			combinedPlayer.AddMvqAuthMethod(localPlayer, AuthMethod.Facebook);
		}

		// 4: Transfer GameCenter stuff
		if(localPlayer.gcId != null)
		{
			// Remove old id from this player!
			if(combinedPlayer.gcId != null)
				combinedPlayer.AddRemoveqCredential(new GCCredential(combinedPlayer.gcId, null));
			combinedPlayer.gcId = null;

			// Copy over the new id
			combinedPlayer.GameCenterFriends = localPlayer.GameCenterFriends; // Copy but may be null...
			combinedPlayer.AddMvqAuthMethod(localPlayer, AuthMethod.GameCenter);
		}

		// 5: Transfer GPG stuff
		if(localPlayer.gpgId != null)
		{
			// Remove old id from this player!
			if(combinedPlayer.gpgId != null)
				combinedPlayer.AddRemoveqCredential(new GPGCredential(combinedPlayer.gpgId, null));
			combinedPlayer.gpgId = null;

			// Copy over the new id
			combinedPlayer.AddMvqAuthMethod(localPlayer, AuthMethod.GooglePlayGames);
		}

		// The secret key method is added on every merge, whichever platform ids exist.
		combinedPlayer.AddMvqAuthMethod(localPlayer, AuthMethod.SecretKey);

	}

	public void SwitchPlayer()
	{
		// The merged player built in SetPlayers is dropped. The remote player becomes main
		// unchanged.
		Dir.gm.ChangeMainPlayer(remotePlayer);

		// Go back to profile menu (which reflects the switch) - two left arrows in UI..
		Dir.mm.ShowProfileMenu();
		GameAnalytics.NewDesignEvent("PlayerCombineMenu:SwitchPlayer");
	}
	
	public void CombinePlayer()
	{
		// ChangeMainPlayer comes before OnPlayerUpdated. That way the credential changes queued in
		// SetPlayers are stored for the player that is now main.
		Dir.gm.ChangeMainPlayer(combinedPlayer);

		// This will delete some old FB credentials in store and add new ones...
		Dir.gm.OnPlayerUpdated();

		// Go back to profile menu (which reflects the switch) - two left arrows in UI..
		Dir.mm.ShowProfileMenu();
		GameAnalytics.NewDesignEvent("PlayerCombineMenu:CombinePlayer");
	}
	
	public void Cancel()
	{
		// Simply go back - two left buttons in UI..
		Dir.mm.ShowProfileMenu();
		GameAnalytics.NewDesignEvent("PlayerCombineMenu:Cancel");
	}

}
