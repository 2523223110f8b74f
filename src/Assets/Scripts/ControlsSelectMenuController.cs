/*
 * Shows the control-scheme menu over a darkened scene. ActivateWindow records the glow tint and
 * starts a coroutine that fades in the background and lerps the glow, calling base.ActivateWindow
 * only when that ends. DeactivateWindow fades both back to OriginalGlowTint. Each choice sets
 * Dir.ic.InputControlType and resumes the game.
 */
using System.Collections;
using GameAnalyticsSDK;
using ElriNex;
using UnityEngine;
using UnityEngine.UI;

public class ControlsSelectMenuController : MenuController
{
	public Image backgroundImage;
	public Color menuGlowTint = Color.black;

	/// <summary>
	/// Public so InGameMenuController can replace it; ReactivateGlowRoutine reads it every frame it
	/// runs.
	/// </summary>
	public Color OriginalGlowTint { get; set; }

	public override void ActivateWindow ()
	{
		var glow = Dir.Cam.GetComponent<GlowEffect> ();
		OriginalGlowTint = glow.glowTint;
		gameObject.SetActive (true);
		SetPosition (InactivatedTargetPosition, true);
		StartCoroutine (ActivateRoutine ());
	}

	IEnumerator ActivateRoutine ()
	{
		var glow = Dir.Cam.GetComponent<GlowEffect> ();

		var og = backgroundImage.color;
		// Zeroing the alpha first makes CrossFadeAlpha rise from transparent to 0.75.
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

	IEnumerator ReactivateGlowRoutine() {
		var glow = Dir.Cam.GetComponent<GlowEffect> ();

		float animStartTime = Time.realtimeSinceStartup;
		// Restoring takes 75% of moveAnimationTime: 0.4 s becomes 0.3 s.
		while (Time.realtimeSinceStartup - animStartTime < moveAnimationTime * 0.75f) {
			var t = (Time.realtimeSinceStartup - animStartTime) / (moveAnimationTime * 0.75f);
			glow.glowTint = Color.Lerp (menuGlowTint, OriginalGlowTint, t);
			yield return true;
		}
		glow.glowTint = OriginalGlowTint;
	}

	public void SelectGestureUI ()
	{
		GameAnalytics.NewDesignEvent ("ControlsSelectMenu:GestureUI");

		// Without touch controls, the gesture choice falls back to keyboard and mouse.
		if (GameManager.Instance.TouchControlsAvailable ()) {
			Dir.ic.InputControlType = FenvizoInputController.ControlType.GestureUI;
		} else {
			Dir.ic.InputControlType = FenvizoInputController.ControlType.KeyboardMouse;
		}
		GameManager.Instance.ResumeGame (); 
	}

	public void SelectDualSticks ()
	{
		GameAnalytics.NewDesignEvent ("ControlsSelectMenu:DualSticks");

		Dir.ic.InputControlType = FenvizoInputController.ControlType.DualSticks;
		GameManager.Instance.ResumeGame (); 
	}

	public void Continue ()
	{
		GameAnalytics.NewDesignEvent ("ControlsSelectMenu:Continue");

		GameManager.Instance.ResumeGame (); 
	}

	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Escape)) {
			Continue ();
		}
	}
}
