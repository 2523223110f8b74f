/*
 * A rating prompt window. In campaign strategy mode it fades a dimming background in before
 * sliding in, and fades it out as it leaves. When closed, it goes to the quick match menu, closes
 * all menus, or falls back to the start menu, depending on the game mode.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class AskRatingMenuController : MenuController 
{
	public Image backgroundImage;

	public override void ActivateWindow (){
		gameObject.SetActive (true);
		// Places the window at its inactive position before the coroutine runs, so the delayed
		// base activation starts from there.
		SetPosition (InactivatedTargetPosition, true);
		
		StartCoroutine (ActivateRoutine ());
	}
	
	IEnumerator ActivateRoutine(){
		
		if (Dir.gm.CurrentMode == GameManager.GameMode.CampaignStrategy) {
			var og = backgroundImage.color;
			// Alpha is forced to 0 on the canvas renderer so the cross-fade runs from fully clear
			// to 0.75, and the window only starts moving after that same duration.
			backgroundImage.canvasRenderer.SetColor(new Color(og.r, og.g, og.b, 0f));
			backgroundImage.CrossFadeAlpha(0.75f, moveAnimationTime, true);
			yield return new WaitForSeconds(moveAnimationTime);
		}
		
		base.ActivateWindow ();
	}
	
	public override void DeactivateWindow(){
		
		if (Dir.gm.CurrentMode == GameManager.GameMode.CampaignStrategy) {
			backgroundImage.CrossFadeAlpha(0f, moveAnimationTime, true);
		}
		
		base.DeactivateWindow ();
	}

	public void LikeFB()
	{
		Dir.gm.OpenGameFacebookPage ();
	}

	public void OpenRating()
	{
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent ("AskRatingMenu:OpenRating");
		Dir.gm.OpenRating ();
		Continue ();
	}

	public void Cancel()
	{
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent ("AskRatingMenu:Cancel");
		Continue ();
	}

	void Continue(){
		if (Dir.gm.CurrentMode == GameManager.GameMode.QuickMatch) {
			Dir.mm.ShowQuickMatchMenu ();
		} else if (Dir.gm.CurrentMode == GameManager.GameMode.CampaignStrategy) {
			Dir.mm.DisableMenus();
		} else {
			Debug.LogError("AskRatingMenuController::NextMenu - current gamemode is "+Dir.gm.CurrentMode+", can't choose next menu correctly! Asking gm to show StartMenu.");
			Dir.gm.ShowStartMenu();
		}
	}

	void Update(){
		// Ignoring Escape while deactivating prevents a second Cancel, and a second analytics
		// event, once the window is already closing.
		if (currentOperation == WindowOperation.deactivating) {
			return;
		}
		
		if ( Input.GetKeyDown (KeyCode.Escape) ){
			Cancel();
		}
	}

}
