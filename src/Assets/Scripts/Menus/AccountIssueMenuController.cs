/*
 * Shows a conflict screen when a Facebook, Game Center or Google Play Games login belongs to a
 * different account than the current player. The user can then switch to the player tied to that
 * credential, or log out of the service. OnEnable picks the credential and its text, and
 * SwitchAccount and IgnoreCred both act on that stored credential before returning to the profile
 * menu.
 */
using UnityEngine;
using UnityEngine.UI;
using ElriNex;

public class AccountIssueMenuController : MenuController
{
	public Text headingText;
	public Text explanationText;
	public GameObject fbVisu;
	public GameObject gcVisu;
	public GameObject gpgVisu;
	private Credential cred;

	void OnEnable () {
		// Each entry overwrites cred, so afterwards cred and the visible text reflect the final
		// entry enumerated; with no entries, cred keeps whatever value it held before.
		foreach(var kvp in Dir.Player.conflictingCredentials){
			cred = kvp.Key;
			if(cred.Method == AuthMethod.Facebook){
				SetMenuFB();
			}else if(cred.Method == AuthMethod.GameCenter){
				SetMenuGC();
			}else if(cred.Method == AuthMethod.GooglePlayGames){
				SetMenuGPG();
			}
		}
	}

	/// <summary>
	/// Each SetMenu method writes the heading and message and shows exactly one of the three
	/// service visuals.
	/// </summary>
	public void SetMenuFB(){
		headingText.text = "Facebook Account Conflict";
		explanationText.text = "You are currently in Facebook as "+Dir.fbm.UserName+". That's not the Facebook account registered to "+Dir.Player.PublicName+". \n\nSwitch player or ignore Facebook for now?";
		fbVisu.SetActive (true);
		gcVisu.SetActive (false);
		gpgVisu.SetActive (false);
	}

	public void SetMenuGC(){
		headingText.text = "Game Center Account Conflict";
		explanationText.text = "You are currently in Game Center as "+Dir.gcm.UserName+". That's not the Game Center account registered to "+Dir.Player.PublicName+". \n\nSwitch player or ignore Game Center for now?";
		fbVisu.SetActive (false);
		gcVisu.SetActive (true);
		gpgVisu.SetActive (false);
	}
	
	public void SetMenuGPG(){
		headingText.text = "Google Play Account Conflict";
		explanationText.text = "You are currently in Google Play as "+Dir.gpgm.UserName+". That's not the Google Play account registered to "+Dir.Player.PublicName+". \n\nSwitch player or ignore Google Play Games for now?";
		fbVisu.SetActive (false);
		gcVisu.SetActive (false);
		gpgVisu.SetActive (true);
	}

	public void SwitchAccount(){
		Dir.gm.ChangeMainPlayerWithCredential (cred);
		Dir.mm.ShowProfileMenu ();
	}

	public void IgnoreCred(){
		if(cred.Method == AuthMethod.Facebook){
			Dir.fbm.Logout();
		}else if(cred.Method == AuthMethod.GameCenter){
			Dir.gcm.Logout();
		}else if(cred.Method == AuthMethod.GooglePlayGames){
			Dir.gpgm.Logout();
		}
		
		// Removing the credential from the conflict collection keeps the next OnEnable from
		// picking it again.
		Dir.Player.conflictingCredentials.Remove (cred);
		Dir.mm.ShowProfileMenu ();
	}
}
