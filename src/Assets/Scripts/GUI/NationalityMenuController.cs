/*
 * Nationality menu window that sets its background opacity by game mode and returns to the profile
 * menu on Cancel or Escape.
 */
using UnityEngine;
using UnityEngine.UI;

public class NationalityMenuController : MenuController {

	
	public Image backgroundImage;
	
	public override void ActivateWindow() {
		
		base.ActivateWindow();
		
		Color col = backgroundImage.color;
		if (Dir.gm.CurrentMode == GameManager.GameMode.StartMenu || 
			Dir.gm.CurrentMode == GameManager.GameMode.QuickMatch || 
			Dir.gm.CurrentMode == GameManager.GameMode.QuickGameBattle) {
			// Fully opaque in start menu and quick-match modes, 0.75 alpha otherwise; set on the
			// canvasRenderer, so Image.color is left unchanged.
			backgroundImage.canvasRenderer.SetColor(new Color(col.r, col.g, col.b, 1.0f));
		} else {
			backgroundImage.canvasRenderer.SetColor(new Color(col.r, col.g, col.b, 0.75f));
		}
	}
	
	public void Cancel() {
		Dir.mm.ShowProfileMenu();
	}
    	// Update is called once per frame
	void Update () {
	
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Cancel();
		}
	}
}
