/*
 * Runs a pause menu that survives scene loads, turning touch gestures into pressed and released
 * states on its child menu items and acting on whichever item reports a selection. Awake
 * subscribes to each child item's SelectedEvent and sends the gesture reader's press, release and
 * move callbacks into MoveHandler, which only stores the gesture. Update consumes at most one
 * stored gesture per frame, hit-testing its last touch position through the main camera's
 * GUILayer. Selections are dispatched by the item's GameObject name. OnEnable caches that GUILayer
 * and refreshes both settings labels, so hit testing depends on OnEnable having run.
 */
using UnityEngine;

public class InGameMenu : Singleton<InGameMenu> {
	private TouchScreenGestureReader touchScreenGestureReader;
	/// <summary>
	/// Holds only the newest gesture since the last Update; gestures arriving earlier in the same
	/// frame are overwritten and never processed.
	/// </summary>
	private GestureInfo lastMove = null;

	private GUIMenuItemController[] menuItems;
	private GUILayer guiLayer;

	public GUIText musicSettingsText;
	public GUIText controlsSettingsText;
	
	void Awake() {
		DontDestroyOnLoad(gameObject);
		
		menuItems = gameObject.GetComponentsInChildren<GUIMenuItemController>();
		foreach (GUIMenuItemController controller in menuItems) {
			controller.SelectedEvent += new GUIMenuItemController.EventHandler(menuItemSelectedListener);
		}
		
		touchScreenGestureReader = gameObject.GetComponent<TouchScreenGestureReader>();
		if (touchScreenGestureReader == null) {
			Debug.LogWarning("InGameMenuController - gameobject doesn't contain gesture reader.");
		} else {
			// Press, release and move all share MoveHandler, so Update tells an ended gesture from
			// an ongoing one only by whether endTime is set.
			touchScreenGestureReader.RegisterPressHandler(new TouchScreenGestureReader.PressHandler(MoveHandler));
			touchScreenGestureReader.RegisterReleaseHandler(new TouchScreenGestureReader.ReleaseHandler(MoveHandler));
			touchScreenGestureReader.RegisterMoveHandler(new TouchScreenGestureReader.MoveHandler(MoveHandler));
		}
		
		if (musicSettingsText == null) {
			Debug.LogError("Ingame-menu music text not set.");
		}
		if (controlsSettingsText == null) {
			Debug.LogError("Ingame-menu controls text not set.");
		}
	}
	
	void OnEnable() {
		// Taken from whichever camera is main when the menu is enabled, and used by every hit test
		// in GetGUIMenuItemController.
		guiLayer = Camera.main.GetComponent<GUILayer>();
		
		UpdateMusicText();
		UpdateControlsText();
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// GetKey stays true while the key is held, so ResumeGame runs on every frame that Escape
		// is down.
		if (Input.GetKey(KeyCode.Escape)) {
			ResumeGame();
		} else {
			// Only use last move per update
			if (lastMove != null) {
				GUIMenuItemController controller = null;
				// An ended gesture releases the item under the final touch, but only if that item
				// was already pressed.
				if (lastMove.endTime != null) {
					controller = GetGUIMenuItemController(lastMove.lastTouch.position);
					if (controller && controller.IsPressed()) {
						controller.SetReleased();
					}
				} else {
					controller = GetGUIMenuItemController(lastMove.lastTouch.position);
					if (controller &&  !controller.IsPressed()) {
						controller.SetPressed();
					}
					
					// Still pressed - make sure others are not pressed
					foreach (GUIMenuItemController c in menuItems) {
						if (c != controller && c.IsPressed()) {
							c.SetUnPressed(null);
						}
					}
				}
				
				// Clearing it stops the same gesture from being applied again on the next frame.
				lastMove = null; // Forget evet
			}
		}
	}
	
	// Determine which menu item user selected
	GUIMenuItemController GetGUIMenuItemController(Vector3 screenPosition) {
		GUIElement element = guiLayer.HitTest(screenPosition);
		if (element != null) {
			// Looks on the hit element's own object first and falls back to its children.
			GUIMenuItemController controller = element.transform.gameObject.GetComponent<GUIMenuItemController>();
			if (controller == null) {
				controller = element.transform.gameObject.GetComponentInChildren<GUIMenuItemController>();
			}
			
			return controller;
		}
		
		return null;
	}
	
	// Takes care of menu item selections
	void menuItemSelectedListener(GUIMenuItemController menuItemController) {
		string menuName = menuItemController.gameObject.name;
		// Exact name match; an item whose name matches none of these cases does nothing.
		if (menuName == "InGameMenu_ResumeGame") {
			ResumeGame();
		} else if (menuName == "InGameMenu_MusicSettings") {
			ToggleMusic();
			SaveLoad.SaveConfig();
		} else if (menuName == "InGameMenu_ControlsSettings") {
			ToggleControls();
			SaveLoad.SaveConfig();
		} else if (menuName == "InGameMenu_Share") {
			ShareScreenshot();
		} else if (menuName == "InGameMenu_Help") {
			Help();
		} else if (menuName == "InGameMenu_Exit") {
			ExitGame();
		}
	}
	
	void ResumeGame() {
		Singleton<GameManager>.Instance.ResumeGameFromInGameMenu();
	}

	void ExitGame() {
		Singleton<MusicPlayer>.Instance.FadeOut(0.3f);
		Application.Quit();
	}

	public void MoveHandler(int fingerId, GestureInfo gesture) {
		lastMove = gesture;
	}
	
	// Music settings
	void ToggleMusic() {
		Singleton<MusicPlayer>.Instance.ToggleMusic(true);
		
		UpdateMusicText();
	}
	
	void UpdateMusicText() {
		float volume = Singleton<MusicPlayer>.Instance.MusicVolume;
		string text = "Music: ";
		// Any positive volume reads as On; zero or a negative value reads as Off.
		if (volume > 0) {
			text += "On";
		} else {
			text += "Off";
		}
		
		musicSettingsText.text = text;
	}
	
	
	//
	// Controls
	//
	void ToggleControls() {
		// GestureUI switches to DualSticks, and any other control type switches to GestureUI.
		if (Singleton<FenvizoInputController>.Instance.InputControlType == FenvizoInputController.ControlType.GestureUI) {
			Singleton<FenvizoInputController>.Instance.InputControlType = FenvizoInputController.ControlType.DualSticks;
		} else {
			Singleton<FenvizoInputController>.Instance.InputControlType = FenvizoInputController.ControlType.GestureUI;
		}
		
		UpdateControlsText();
	}
	
	void UpdateControlsText() {
		string text = "Controls: ";
		if (Singleton<FenvizoInputController>.Instance.InputControlType == FenvizoInputController.ControlType.GestureUI) {
			text += "Swipe+Tap";
		} else {
			text += "Dual sticks";
		}
			
		controlsSettingsText.text = text;
	}
	
	#region Share
	void ShareScreenshot() {
		string message = string.Empty;
		Singleton<Share>.Instance.ShareScreenshot("Share Screenshot", "Fenvizo Screenshot", message, true);
	}
	#endregion
	
	#region Help
	void Help() {
		Singleton<GameManager>.Instance.ResumeGameFromInGameMenu();
		Singleton<FenvizoInputController>.Instance.ShowHelp();
	}
	#endregion
}
