/*
 * Base for the menus: each activation registers the move callback once, points a child "Canvas" at
 * Dir.Cam and then runs the WindowController activation. OnMoved subscribers receive this menu
 * when a move completes.
 */
using UnityEngine;
using ElriNex;

public class MenuController : WindowController
{

	public delegate void MenuEventHandler (MenuController menu);

	public MenuEventHandler OnMoved;
	private bool _menusCallbacksRegistered = false;

	public override
    void ActivateWindow ()
	{
		if (!_menusCallbacksRegistered) {
			RegisterCallbacks ();
		}

		SetupCanvas();

		base.ActivateWindow ();
	}

	void SetupCanvas() {
		if (transform.FindChild ("Canvas")) {
			Camera cam = Dir.Cam;
			Canvas canvas = transform.FindChild ("Canvas").gameObject.GetComponent<Canvas> ();
			canvas.worldCamera = cam;
			// Puts the canvas just past the near clip plane and resets the menu to its parent's
			// origin.
			canvas.planeDistance = cam.nearClipPlane + 0.01f;

			transform.localPosition = Vector3.zero;
		}
	}

	/// <summary>
	/// Unity calls this after a scene loads, so the canvas follows the camera Dir.Cam returns
	/// there.
	/// </summary>
	void OnLevelWasLoaded() {
		SetupCanvas ();
	}

	private void RegisterCallbacks ()
	{
		MoveCompleteHandlers += OnWindowMoved;

		_menusCallbacksRegistered = true;
	}

	private void OnWindowMoved (WindowController window)
	{
		if (OnMoved != null) {
			OnMoved (this);
		}
	}

}
