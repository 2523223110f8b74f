/*
 * Runs the in-battle pause menu. Activation records the glow tint and sets the sound toggle and
 * controls label, then fades in the background and lerps the glow before calling
 * base.ActivateWindow; deactivation fades both back. Controls opens the controls menu and hands it
 * the recorded tint, Continue or Escape resumes the game, and AbortBattle ends the battle.
 */
using System.Collections;
using GameAnalyticsSDK;
using ElriNex;
using UnityEngine;
using UnityEngine.UI;

public class InGameMenuController : MenuController
{

	public Button enableSoundsButton;
	public Button disableSoundsButton;
	public Image backgroundImage;
	public Text controlsText;
	public Color menuGlowTint = Color.black;
	
	/// <summary>
	/// The tint from before this menu darkened the glow; it is restored on deactivation.
	/// </summary>
	Color OriginalGlowTint { get; set; }
	
	public override void ActivateWindow ()
	{
		var glow = Dir.Cam.GetComponent<GlowEffect> ();
		OriginalGlowTint = glow.glowTint;
		gameObject.SetActive (true);
		// Runs before the slide-in so the toggle and label are right when the menu appears.
		SetMenu ();
		SetPosition (InactivatedTargetPosition, true);
		StartCoroutine (ActivateRoutine ());
	}
	
	IEnumerator ActivateRoutine ()
	{
		var glow = Dir.Cam.GetComponent<GlowEffect> ();
        
		var og = backgroundImage.color;
		backgroundImage.canvasRenderer.SetColor (new Color (og.r, og.g, og.b, 0.0f));
		backgroundImage.CrossFadeAlpha (0.75f, moveAnimationTime, true);
        
		float animStartTime = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - animStartTime < moveAnimationTime) {
			var t = (Time.realtimeSinceStartup - animStartTime) / moveAnimationTime;
			glow.glowTint = Color.Lerp (OriginalGlowTint, menuGlowTint, t);
			yield return true;
		}
		glow.glowTint = menuGlowTint;
        
		base.ActivateWindow ();
	}
	
	public override void DeactivateWindow ()
	{
		backgroundImage.CrossFadeAlpha (0.0f, moveAnimationTime, true);

		base.DeactivateWindow ();
        
		StartCoroutine (ReactivateGlowRoutine ());
	}
	
	IEnumerator ReactivateGlowRoutine ()
	{
		var glow = Dir.Cam.GetComponent<GlowEffect> ();
        
		float animStartTime = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - animStartTime < moveAnimationTime * 0.75f) {
			var t = (Time.realtimeSinceStartup - animStartTime) / (moveAnimationTime * 0.75f);
			glow.glowTint = Color.Lerp (menuGlowTint, OriginalGlowTint, t);
			yield return true;
		}
		glow.glowTint = OriginalGlowTint;
	}

	/// <summary>
	/// Only one sound button is visible at a time: disable while the volume is non-zero, enable
	/// while it is 0.
	/// </summary>
	private void SetMenu ()
	{
		// Sound On/Off toggle
		disableSoundsButton.gameObject.SetActive (AudioListener.volume != 0.0f);
		enableSoundsButton.gameObject.SetActive (AudioListener.volume == 0.0f);

		// Control type text
		switch (Dir.ic.InputControlType) {
		// A control type outside these cases keeps the previous label.
		case FenvizoInputController.ControlType.GestureUI:
			controlsText.text = "Swipe+Tap";
			break;
		case FenvizoInputController.ControlType.DualSticks:
			controlsText.text = "Dualsticks";
			break;
		case FenvizoInputController.ControlType.KeyboardMouse:
			controlsText.text = "Keys+Mouse";
			break;
		}
	}

	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Escape)) {
			Continue ();
		}
	}

	public void ToggleSounds ()
	{
		GameAnalytics.NewDesignEvent ("InGameMenu:ToggleSounds");

		// Any non-zero volume, such as 0.5, goes to 0, and 0 goes to 1.
		AudioListener.volume = AudioListener.volume == 0.0f ? 1 : 0;
		SetMenu ();
	}

	public void Controls ()
	{
		Dir.mm.ShowControlsSelectMenu ();
		var csm = (ControlsSelectMenuController)Dir.mm.controlsSelectMenu;
		// Set after showing so it replaces the tint that menu captured; its deactivation then
		// returns the glow to the tint from before this menu opened.
		csm.OriginalGlowTint = OriginalGlowTint;
	}

	public void AbortBattle ()
	{
		GameAnalytics.NewDesignEvent ("InGameMenu:AbortBattle");

		gameObject.SetActive (false);
		GameManager.Instance.AbortBattle ();
	}

	public void Continue ()
	{
		GameAnalytics.NewDesignEvent ("InGameMenu:Continue");

		GameManager.Instance.ResumeGame (); 
	}
}
