/*
 * Drives the strategic map's input and the command menu for the selected army. Update reads either
 * touch gestures (fed in by the handlers registered in Init) or keyboard and mouse, pans the
 * camera with optional kinetic scrolling, and on a click release raycasts to pick one of the
 * player's armies or a map area. OnGUI then draws the submenu that armyControlMode selects for the
 * Target army, and GUIFooter decides which numbered button gets keyboard focus. Target and
 * focusOnNextArmyComing tie these together: when an army's day is fully assigned, the code moves
 * on to the next army that still needs orders, or highlights the simulate button when none is
 * left. Init must run before the pointer and gesture code is used, because armyPointer and
 * gestureReader are only set there.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using ElriNex;

/**
 * This class is a singleton because all StrategicInputControllers must share the one main camera.
 */
public class StrategicInputController : Singleton<StrategicInputController> {

    /// <summary>
    /// Chooses which submenu OnGUI draws. NoControl draws nothing. In Update, map clicks are only
    /// passed through in Default, Traveling and TravelTo; in every other mode the fire input is
    /// cleared before the release check.
    /// </summary>
    public enum ArmyControlMode {
        Default,
        NoControl,
        Hiring,
        Merging,
        Splitting,
        Traveling,
        TravelTo
    }

    public GUISkin menuSkin;
    /// <summary>
    /// Seconds of menu slide per 100 screen pixels of distance, used in UpdateMenuPosition to scale
    /// the iTween duration.
    /// </summary>
    public float armyControlMenuMoveTime = 1.0f;

	// Gui Menu
    private int     boxWidth = 300;
    private int     boxHeight = 300;
    private int     buttonHeight = 40;
    private float   largeMultiplier = 1.0f;
	/// <summary>
	/// Horizontal pixel gap between the army and the near edge of the menu. UpdateMenuPosition
	/// computes it lazily, and the Target setter resets it to null so that it is measured again for
	/// each selection.
	/// </summary>
	private float?	menuXdiff = null;

    private bool         largeFonts = false;

    private bool         armyControlMenuAnimate = false;
    /// <summary>
    /// True while the iTween slide is running; UpdateMenuPosition then retargets the tween instead
    /// of snapping, and ArmyControlMenuMoveAnimationCompleted clears it.
    /// </summary>
    private bool         armyControlMenuAnimationRunning = false;
    private Vector2?    armyControlMenuAnimationTarget = null;
    private Vector2?    armyControlMenuAnimationStartPos = null;
    /// <summary>
    /// Centre of the menu in GUI coordinates, which have y growing downward. The negative starting
    /// y keeps the menu above the visible screen until a position has been computed.
    /// </summary>
    private Vector2     armyControlMenuPosition = new Vector2(500f, -500f);

    /// <summary>
    /// Frame-to-frame cursor and camera state; positions are in screen pixels.
    /// </summary>
    private Vector3?    cameraStartPos = null;

    private int         topPadding = 45;
    private int         bottomPadding;
    private int         fontSize = 16;
    private int			ySpacing = 7;

    float               armiesCommandedTextEnableTime = 0;
    /// <summary>
    /// Set by HighlightSimulateButton and consumed once by OnGUI, which turns it into the
    /// five-second centre message.
    /// </summary>
    bool                shouldShowArmiesCommandedText = false;

    // Stuff
    public ArmyControlMode           armyControlMode = ArmyControlMode.Default;
    FenvizoArmy          target = null;
    float               targetSelectTime = 0f;
    /// <summary>
    /// The area the player last clicked, or the destination whose button is selected in the
    /// TravelTo list; the Traveling menu describes and commits this area.
    /// </summary>
    StrategicArea       observedArea = null;

    public GameObject   armyPointerPrefab;
    GameObject          armyPointer;
    /// <summary>
    /// World width of the pointer plane; UpdateMenuPosition projects it to pixels to size
    /// menuXdiff.
    /// </summary>
    float               armyPointerSize;

    /// <summary>
    /// Gates the reactivation in LateUpdate; HideArmyPointer clears it and the focus methods set it
    /// again.
    /// </summary>
    bool                showArmyPointer = true;

    /// <summary>
    /// Scales per-frame pan input into world units per second in Update's Translate call.
    /// </summary>
    public float    camMoveMultiplier = 20.0f;
    Vector2?        cursorScreenPos = null;
    /// <summary>
    /// Screen position where the current press or pan started; touch and mouse paths both reset it
    /// to null when the gesture ends.
    /// </summary>
    Vector2?        cursorPressStartPos = null;
    /// <summary>
    /// True from the frame a touch pan is adopted until no touches remain; while set, the keyboard
    /// and mouse branch of Update is skipped entirely.
    /// </summary>
    bool            touchScroll = false;
    public float    cursorPressStartTime = 0f;

    /// <summary>
    /// Per-frame camera displacement applied while kineticScrolling is on; it is multiplied by
    /// kineticScrollDampingFactor every frame until its length drops below 0.01. With 0.8 and a
    /// start length of 1, that takes about 21 frames, since 0.8^21 is about 0.009.
    /// </summary>
    Vector3         kineticScrollSpeed = Vector3.zero;
    /// <summary>
    /// The last non-zero actual camera displacement, after the camera limits were applied.
    /// kineticScrollSetFrame stores the frame it was recorded on, so a release can tell whether the
    /// camera was still moving.
    /// </summary>
    Vector3         kineticScrollStartSpeed = Vector3.zero;
    public float    kineticScrollDampingFactor = 0.8f;
    int             kineticScrollSetFrame = 0;
    bool            kineticScrolling = false;

	/// <summary>
	/// Pending automatic selection of the next army. FocusOnFirstArmy and FocusOnNextArmy return at
	/// once while it is false, and any assignment to Target clears it.
	/// </summary>
	public bool	    focusOnNextArmyComing = false;
	public int	    rowSpacing = 15;
	public int		captionExtraSpacing = 5;
	public int		buttonExtraSpacing = 3;

    public float	focusOnNextArmyDelay = 1.0f;
    public bool		allowAutofocusOnNextArmy = true;
    /// <summary>
    /// Gates the wait-for-command sound on automatic selection; both focus methods set it back to
    /// true after checking it.
    /// </summary>
    private bool    allowNextArmyCommandSound = true;

	/**
     * menuAlignment Values: 
     *  1  - menu is right - in relation to a target army pointer,
     *  0  - menu is uninitialized - you need to access target army pointer to set the right alignment 
     *  -1 - menu is left  - in relation to a target army pointer
	 */
    float       menuAlignment = 0f;

    /// <summary>
    /// Found on the same GameObject in Init; when it is absent, the touch fields below are never
    /// filled in by gestures.
    /// </summary>
    TouchScreenGestureReader gestureReader;
    /// <summary>
    /// Single tap recorded by TapHandler and consumed by the next Update, which turns it into a
    /// one-frame fire press.
    /// </summary>
    GestureInfo lastTap = null;
    GestureInfo lastDoubleTap = null;
    /// <summary>
    /// Most recent move or press gesture; Update adopts it as lastMapMove when no pan is in
    /// progress.
    /// </summary>
    GestureInfo lastMove = null;

    /// <summary>
    /// The gesture currently driving the touch pan; it is cleared when the gesture reports an end
    /// time or its release arrives.
    /// </summary>
    GestureInfo lastMapMove = null;
    Vector2?    cursorScreenMovePos = null; 

    GestureInfo mapMove = null;

    /// <summary>
    /// Previous frame's fire value; a click counts as released when this is non-zero and the
    /// current value is zero.
    /// </summary>
    float prevFireInp = 0f;

    public GameObject cursorPrefab;

    bool    highlightSimulateButton = false;
    /// <summary>
    /// Current tween colour, written by HighlightSimulateButtonColorUpdated and used as the
    /// background colour while the highlight is on.
    /// </summary>
    Color   simulateButtonColor;
    public float simulateButtonAnimationDuration = 0.5f;
    public Color simulateButtonStartColor;
    public Color simulateButtonTargetColor;

    /// <summary>
    /// When above zero and a texture is set, GUIFooter draws it full screen in black at this alpha.
    /// </summary>
    float backgroundFadeAlpha = 0f;
    public Texture backgroundTexture;

    public Color diamondTextColor;
    /// <summary>
    /// Shadow colour of the centre message; its own alpha is replaced by the fade value.
    /// </summary>
    public Color diamondTextShadowColor;

    private Vector3 cursorScreenPosition;

    /// <summary>
    /// Yaw-only rotation of the camera taken in Init, with its horizontal forward and right
    /// directions.
    /// </summary>
    private Quaternion screenMovementSpace;
    private Vector3 screenMovementForward;
    private Vector3 screenMovementRight;

    private float enemyTeamState;
    private float playerTeamState;

    /// <summary>
    /// Queue of triggers to present. While it is non-empty, Update shows the first entry and
    /// deactivates this object, FocusOnFirstArmy does nothing, and clicks on another army do not
    /// change Target.
    /// </summary>
    private List<FenvizoCampaignTrigger> informedTriggers = new List<FenvizoCampaignTrigger>();

    private FenvizoCampaignTrigger previouslyInformedTrigger;

    /// <summary>
    /// One-based number of the button to focus, matching the "Button" + n control names; -1 lets
    /// GUIFooter choose one.
    /// </summary>
    private int selectedButton = -1;

	/// <summary>
	/// Count of buttons named so far in the current OnGUI pass. The pre-increment in "Button" +
	/// ++guiButtons makes the first name Button1, and prevGuiButtons holds the previous pass's
	/// count so that GUIFooter can detect a menu change.
	/// </summary>
	private int guiButtons	= 0;
	private int	prevGuiButtons = 0;

	/// <summary>
	/// Rule GUIFooter uses when no button is selected: empty string, "NextArmy" or "2".
	/// </summary>
	private string defaultButton = string.Empty;

	/// <summary>
	/// Decides whether Back in the Traveling menu returns to the TravelTo list or to the default
	/// menu.
	/// </summary>
	private bool useTravelToMenu = false;

	private bool guiBottomButtonsInUse = false;
	/// <summary>
	/// Set to 3 in OnGUI; GUIFooter compares guiButtons against it before auto-selecting the last
	/// button.
	/// </summary>
	private int	guiBottomButtons = 0;
    public bool autoSelectSimulateDayButton = false;

    private string centerText;
    private float centerTextEnableTime;
    /// <summary>
    /// Centre message state: OnGUI stamps centerTextEnableTime on the first pass with the message
    /// on, and turns the message off once more than five seconds have passed.
    /// </summary>
    private bool centerTextEnabled;


    /// <summary>
    /// Assigning a different army while one is already selected stops any running slide and flags a
    /// new one, so the menu glides to the new army. Any change resets the mode to Default and hides
    /// army numbers on all of the player's armies. Going from no army to one parks the menu off
    /// screen and hides the pointer until LateUpdate places it. Every assignment, even of the same
    /// value, stamps the time, cancels pending autofocus and kinetic scrolling, and clears the
    /// alignment and gap so that they are recomputed. Callers that want a pending focus must
    /// therefore set focusOnNextArmyComing after assigning Target.
    /// </summary>
    public FenvizoArmy Target {
        get { return target; }
        set {
            if (target != null && value != null && target != value) {
                if (armyControlMenuAnimationRunning) {
                    iTween.StopByName(gameObject, "ArmyControlMenuAnimation");
                }
                armyControlMenuAnimate = true;
            }
            if (target != value) {
                armyControlMode = ArmyControlMode.Default;
                foreach (FenvizoArmy army in Dir.cm.playersTeam.armies.Keys) {
                    army.ShowArmyNumber = false;
                }
			}
			if (target == null && value != null) {
				armyControlMenuPosition = new Vector2 (500f, -5000f);
				if (armyPointer != null) {
					armyPointer.SetActive (false);
				}
			}
            target = value;
            targetSelectTime = Time.time;
            focusOnNextArmyComing = false;
            kineticScrolling = false;
            menuAlignment = 0f;
            menuXdiff = null;
        }
    }

    public void RemoveInformedTrigger(FenvizoCampaignTrigger trigger) {
        informedTriggers.Remove(trigger);
    }

    /// <summary>
    /// Finds the first queued trigger whose chedirreanUnlockedWeapon is this weapon. It removes the
    /// trigger after the loop has ended, because removing from a List while a foreach runs over it
    /// would throw. When there is no match, nothing changes.
    /// </summary>
    public void RemoveWeaponTrigger(Weapon weapon) {
        FenvizoCampaignTrigger foundTrigger = null;
        foreach(FenvizoCampaignTrigger trigger in informedTriggers) {
            if(trigger.chedirreanUnlockedWeapon == weapon) {
                foundTrigger = trigger;
                break;
            }
        }
        if(foundTrigger != null) {
            informedTriggers.Remove(foundTrigger);
        }
    }

    /// <summary>
    /// Creates the pointer as a child of this object and derives its world width from the "Plane"
    /// child's x scale, taken as 10 units per unit of scale. If the child is missing,
    /// armyPointerSize stays 0 and menuXdiff later comes out as 5.
    /// </summary>
    public void Init() {
        armyPointer = Instantiate(armyPointerPrefab);
        armyPointer.transform.parent = this.transform;
        Transform armyPointerPlane = armyPointer.transform.Find("Plane");
        float planeSize = 10;
        if (armyPointerPlane == null) {
            Debug.LogError("Could not find armypointer plane.");
        } else {
            armyPointerSize = planeSize * armyPointerPlane.localScale.x;
        }
        // Only the camera's yaw is kept, so forward and right lie in the horizontal plane whatever
        // the camera's pitch.
        screenMovementSpace = Quaternion.Euler(0, Dir.Cam.transform.eulerAngles.y, 0);
        screenMovementForward = screenMovementSpace * Vector3.forward;
        screenMovementRight = screenMovementSpace * Vector3.right;


        gestureReader = this.gameObject.GetComponent<TouchScreenGestureReader>();
        if (gestureReader == null) {
            Debug.LogWarning("StrategicInputController - gameobject doesn't contain gesture reader.");
        }
        else {
            // The handlers only record gestures; Update consumes them on its next run.
            gestureReader.RegisterMoveHandler(MoveHandler);
            gestureReader.RegisterTapHandler(TapHandler);
            gestureReader.RegisterReleaseHandler(ReleaseHandler);
            gestureReader.RegisterPressHandler(PressHandler);
        }

		// When an army is already targeted, the camera is focused on it once, and then the
		// selection is cleared.
		if (Target != null) {
			MapCameraController.Instance.FocusOnInputControllerTarget();
		}
	
        Target = null;

        largeFonts = Dir.gm.LargeFonts;
        largeMultiplier = 1.0f;
		int size = 0;

        if (largeFonts) {
            largeMultiplier = Dir.gm.LargeFontMultiplier;

            // With large fonts the sizes are scaled in place, so each call to Init multiplies them
            // again. With a multiplier of 1.5, the box becomes 450 by 450, buttons 60 pixels high
            // and the Box style font 39.
            boxWidth = (int)(boxWidth * largeMultiplier);   
            boxHeight = (int)(boxHeight * largeMultiplier);

            fontSize = (int)(fontSize * largeMultiplier);
            ySpacing = (int)(ySpacing * largeMultiplier);

            buttonHeight = (int)(largeMultiplier * buttonHeight);

            size = (int)(26 * largeMultiplier);
		} 

		// Without large fonts, size stays 0, which IMGUI treats as the style's default font size.
		menuSkin.GetStyle ("Box").fontSize = size;

    }

	/// <summary>
	/// Sets the pending-focus flag first so that FocusOnFirstArmy's guard lets it through.
	/// </summary>
	public void ForceFocusOnFirstArmy() {
		focusOnNextArmyComing = true;
		FocusOnFirstArmy ();
	}

    /// <summary>
    /// Returns unless a focus is pending and no trigger is queued, because a queued trigger takes
    /// over the screen. It starts from the army GetNextArmy returns for null. If that army's day is
    /// already fully assigned, it hands over to SelectNextArmy(false), which walks on to one that
    /// still needs orders. Otherwise it refreshes the army's provider connections, points the
    /// camera at it and plays its wait-for-command sound if allowed.
    /// </summary>
    public void FocusOnFirstArmy() {
        if (!focusOnNextArmyComing) return;
        if (informedTriggers.Count > 0) return;


		Target = Dir.cm.playersTeam.GetNextArmy (null);

        allowAutofocusOnNextArmy = true;

		if (Target != null && Target.NonAssignedDayTime () == 0f) {
			SelectNextArmy (false);
			return;
		} else {
			if (Target != null) {
				Target.UpdateConnectionsToProviderAreas ();
				MapCameraController.Instance.SetTarget (Target.transform);
			}
			if (Target != null && Target.NonAssignedDayTime () != 0f) {
                if (allowNextArmyCommandSound)
                {
                    Target.PlayWaitforCommandSound();
                }
                allowNextArmyCommandSound = true;
			}
		}
		showArmyPointer = true;
	}

	public void FocusOnNextArmy() {
		FocusOnNextArmy (true);
	}

    /// <summary>
    /// Walks the army list after the current Target. When the check is on, it skips armies with no
    /// unassigned day time. If the walk runs off the end, it wraps to the start and walks again,
    /// stopping at the current Target. A different non-null result becomes the new Target.
    /// Otherwise no other army qualifies, so the selection is cleared and the simulate button is
    /// highlighted. Example: Target null, armies A, B and C all fully assigned; both walks end at
    /// null, so the highlight starts.
    /// </summary>
    public void FocusOnNextArmy(bool nonAssignedDaytimeCheck) {
        if (!focusOnNextArmyComing) return;
        // With no armies the selection is simply cleared, and the mode and pointer flags below are
        // not touched.
        if (Dir.cm.playersTeam.armies.Count == 0) {
            Target = null;
            return;
        }

        FenvizoArmy newTarget = Dir.cm.playersTeam.GetNextArmy(Target);

		if (nonAssignedDaytimeCheck) {
			// Uses Unity's implicit bool on the army, so an army whose object has been destroyed
			// also ends the walk.
			while (newTarget && newTarget.NonAssignedDayTime () == 0f) {
				newTarget = Dir.cm.playersTeam.GetNextArmy (newTarget);
			}
		}

        if (newTarget == null) {
            newTarget = Dir.cm.playersTeam.GetNextArmy(null);

			if (nonAssignedDaytimeCheck) {
				while (newTarget != null && newTarget.NonAssignedDayTime () == 0f && newTarget != Target) {
					newTarget = Dir.cm.playersTeam.GetNextArmy (newTarget);
				}
			}

        }


        if (newTarget != Target && newTarget != null) {
            Target = newTarget;

			if (Target.NonAssignedDayTime () != 0f) {
                if (allowNextArmyCommandSound)
                {
				    Target.PlayWaitforCommandSound();
                }
                allowNextArmyCommandSound = true;
            }

            MapCameraController.Instance.SetTarget(Target.transform);
        } else {
			Target = null;
			HighlightSimulateButton();
        }
        // Leaves the pointer visible and the menu in Default whichever branch ran, so the next
        // selection starts from the main command menu.
        showArmyPointer = true;
        armyControlMode = ArmyControlMode.Default;
    }

	/// <summary>
	/// Player-driven cycling: the check is turned off, so every army is visited in turn, including
	/// those already fully assigned. Autofocus is disabled so OnGUI does not immediately skip away
	/// from an assigned army, and "NextArmy" makes GUIFooter focus the second-to-last button. Any
	/// centre message is cut short so that the menu can draw again.
	/// </summary>
	public void NextArmy() {
		defaultButton = "NextArmy";
		selectedButton = -1;
		focusOnNextArmyComing = true;
        allowAutofocusOnNextArmy = false;
		HideArmyPointer ();
		FocusOnNextArmy (false);

        if (centerTextEnabled) {
            centerTextEnabled = false;
            centerTextEnableTime = 0f;
        }
            
    }

	/// <summary>
	/// Used after an order has been given. Target is cleared before the flags are set, because the
	/// setter would otherwise reset focusOnNextArmyComing. With a delay, the parameterless
	/// FocusOnNextArmy is invoked by name after focusOnNextArmyDelay seconds, so the player briefly
	/// sees the result of the order.
	/// </summary>
	void SelectNextArmy(bool useDelay = true) {
		Target = null;
        allowAutofocusOnNextArmy = true;
        focusOnNextArmyComing = true;
		if (useDelay) {
			Invoke("FocusOnNextArmy", focusOnNextArmyDelay);
		} else {
			FocusOnNextArmy (true);
		}
	}

    /// <summary>
    /// Starts an iTween value tween that ping-pongs between the start and target colours and
    /// reports each value to HighlightSimulateButtonColorUpdated. It ignores the time scale, so it
    /// keeps pulsing while the game is paused. The tween name lets
    /// StopHighLightSimulateButtonAnimation end it.
    /// </summary>
    void HighlightSimulateButton() {
        highlightSimulateButton = true;
        shouldShowArmiesCommandedText = true;

        simulateButtonColor = simulateButtonStartColor;
        Hashtable args = new Hashtable();
        args.Add("name", "simulateButtonColorAnimation");
        args.Add("onupdate", "HighlightSimulateButtonColorUpdated");
        args.Add("from", simulateButtonStartColor);
        args.Add("to", simulateButtonTargetColor);
        args.Add("time", simulateButtonAnimationDuration);
        args.Add("looptype", "pingPong");
        args.Add("ignoretimescale", true);
        iTween.ValueTo(this.gameObject, args);
    }
    public void HighlightSimulateButtonColorUpdated(Color newColor) {
        simulateButtonColor = newColor;
    }
    public void StopHighLightSimulateButtonAnimation() {
        highlightSimulateButton = false;
        iTween.StopByName(this.gameObject, "simulateButtonColorAnimation");
    }

    /// <summary>
    /// IMGUI can call this more than once per frame, once for each event, so per-pass state such as
    /// guiButtons is reset at the top of every call. Nothing is drawn while Dir.shud is inactive or
    /// running a window operation.
    /// </summary>
    void OnGUI() {
        if (!Dir.shud.gameObject.activeInHierarchy) {
            return;
        }

        if (Dir.shud.currentOperation != WindowController.WindowOperation.none) {
            return;
        }

		guiButtons = 0;
		guiBottomButtonsInUse = false;

        GameManager gm = Dir.gm;
        CampaignManager cm = Dir.cm;
        FenvizoTeam playersTeam = cm.playersTeam;
        
        GUIStyle normalText = GUI.skin.GetStyle("Label");
        normalText.alignment = TextAnchor.UpperLeft;

        // While the army still has unassigned time, its travel choices are animated. In TravelTo
        // with an area selected, only that area is animated. Otherwise every possible destination
        // is, and in Traveling mode only the observed area.
        if (target != null) {
            if (target.NonAssignedDayTime () > 0f) {

                if (armyControlMode != ArmyControlMode.Traveling) {
                    if (armyControlMode == ArmyControlMode.TravelTo && observedArea != null) {
                        observedArea.AnimateAsSelectedTravelTarget();

                    } else {
                        StrategicArea[] possibleDestinations = target.GetPossibleTravelDestinations();
                        if (possibleDestinations != null && possibleDestinations.Length > 0) {
                            foreach (StrategicArea destination in possibleDestinations) {
                                destination.AnimateAsTravelTarget();
                            }
                        }
                    }
                } else if (observedArea != null) {
                    observedArea.AnimateAsSelectedTravelTarget();
                }
            } 

            // Once the army's day is fully assigned, and autofocus is allowed with none already
            // pending, the code moves on to the next army after focusOnNextArmyDelay seconds.
            if (target.NonAssignedDayTime () == 0f && !focusOnNextArmyComing && allowAutofocusOnNextArmy) {
                focusOnNextArmyComing = true;
                Target = null;
                Invoke("FocusOnNextArmy", focusOnNextArmyDelay);
            }

        }

        // Command menus are hidden while the centre message shows. The skin is set to null
        // afterwards so that later drawing starts from the default skin.
        if (target != null && !centerTextEnabled) {

        	GUI.skin = menuSkin;
            // In Default mode the menu only appears once the army has no unassigned day time.
            switch (armyControlMode) {
            case ArmyControlMode.Hiring:
                ArmyControlMenuHiring();
                break;
            case ArmyControlMode.Merging:
                ArmyControlMenuMerging();
                break;
            case ArmyControlMode.Splitting:
                ArmyControlMenuSplitting();
                break;
            case ArmyControlMode.Traveling:
                ArmyControlMenuTraveling();
                break;
            case ArmyControlMode.NoControl:
                break;
            case ArmyControlMode.TravelTo:
                ArmyControlMenuTravelTo();
                break;
            default:
                if (target != null && target.NonAssignedDayTime () == 0f) {
                    ArmyControlMenuDefault();                
                }
                break;
            }
            GUI.skin = null;
        } 

        GUI.skin = menuSkin;

        int labelFontSize = 20;
        int buttonFontSize = 25;

        // With a multiplier of 1.5 the label font becomes 30 and the button font 37, because the
        // cast truncates 37.5.
        if (largeFonts) {
            labelFontSize = (int)(labelFontSize * largeMultiplier);
            buttonFontSize = (int)(buttonFontSize * largeMultiplier);
        }

        GUI.skin.GetStyle("Label").fontSize = labelFontSize;
        GUI.skin.GetStyle("Button").fontSize = buttonFontSize;
        
        Color color = GUI.color;
        

        if (Dir.gm.testMode != GameManager.TestMode.Off) {
            int y = scale(52);

            if (Dir.gm.testMode == GameManager.TestMode.Winning) {
                GUI.Label(new Rect(10, y, 400, 50), "Test: winning");
            } else if (Dir.gm.testMode == GameManager.TestMode.Losing) {
                GUI.Label(new Rect(10, y, 400, 50), "Test: losing");
            } else if (Dir.gm.testMode == GameManager.TestMode.Chance) {
                GUI.Label(new Rect(10, y, 400, 50), "Test: simulate battles");
            }
        } 

        color = GUI.color;

        GUI.skin.GetStyle("Label").alignment = TextAnchor.UpperCenter;


        // The bottom section, which includes the highlight colour and the centre message, is
        // skipped while the battle-starting menu is enabled.
        if (!Dir.mm.IsMenuEnabled(Dir.mm.battleStartingMenu)) {

            int doBtnH = (int)(40.0f * largeMultiplier);

            Color savedColor = GUI.backgroundColor;
            guiBottomButtons = 3;

			autoSelectSimulateDayButton = false;
            if (highlightSimulateButton) {
                GUI.backgroundColor = simulateButtonColor;
				autoSelectSimulateDayButton = true;
            }
            if (shouldShowArmiesCommandedText && !centerTextEnabled) {
                centerText = "Armies Commanded. Proceed to next day!";
                centerTextEnabled = true;
                shouldShowArmiesCommandedText = false;
            }

			if (centerTextEnabled) {
                // On the first pass with the message on, the pointer is hidden and autofocus is
                // paused, so the message is not covered while it shows.
                if (centerTextEnableTime == 0f) {
                    HideArmyPointer();
                    allowAutofocusOnNextArmy = false;
                    centerTextEnableTime = Time.time;
                }

                // Fades in over the first second, holds at 1, and fades out over the last second
                // of the five. At 0.5 s the alpha is 0.5; at 2 s it is min(2, 3, 1) = 1; at 4.6 s
                // it is 0.4.
                float centerTextAlpha = Mathf.Min(Mathf.Abs(Time.time - centerTextEnableTime), Mathf.Abs(Time.time - (centerTextEnableTime + 5f)), 1f);

                // The Label style is shared with the rest of the skin, so its alignment is put
                // back to UpperCenter straight after the two labels are drawn.
                GUIStyle centerAlignedText = GUI.skin.GetStyle("Label");
                centerAlignedText.alignment = TextAnchor.MiddleCenter;

                Color previousColor = GUI.color;

                // Draws a one-pixel offset shadow first, then the text in the current GUI colour
                // at the same alpha.
                GUI.color = new Color(diamondTextShadowColor.r, diamondTextShadowColor.g, diamondTextShadowColor.b, centerTextAlpha);
                GUI.Label(new Rect(1, (Screen.height / 2) + 1, Screen.width, doBtnH), centerText, centerAlignedText);
                GUI.color = new Color(color.r, color.g, color.b, centerTextAlpha);
				GUI.Label(new Rect(0, (Screen.height / 2), Screen.width, doBtnH), centerText, centerAlignedText);

                centerAlignedText.alignment = TextAnchor.UpperCenter;
                // After five seconds the message ends, and autofocus is allowed again.
                if ((Time.time - centerTextEnableTime) > 5f) {
                    centerTextEnableTime = 0f;
                    centerTextEnabled = false;
                    allowAutofocusOnNextArmy = true;
                }

                GUI.color = previousColor;
            }

            GUI.backgroundColor = savedColor;

			guiBottomButtonsInUse = true;


            GUIFooter();

        }


    }

	/// <summary>
	/// Runs at the end of each OnGUI pass. If the number of named buttons changed since the last
	/// pass, the old selection is dropped. With nothing selected and buttons present, it picks one
	/// by defaultButton. Empty picks button 1, unless a focus is pending with three or more
	/// buttons. When bottom buttons are in use and the count equals guiBottomButtons, it picks the
	/// last one, but only when auto-select is on. "NextArmy" picks guiButtons - 1, and "2" picks
	/// button 2.
	/// </summary>
	private void GUIFooter () {

        if (backgroundFadeAlpha > 0 && backgroundTexture != null) {
            GUI.color = new Color(0f, 0f, 0f, backgroundFadeAlpha);
            GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), backgroundTexture);
        }

        GUI.skin = null;

		if (prevGuiButtons > 0 && guiButtons != prevGuiButtons) {
			selectedButton = -1;
		}
		prevGuiButtons = guiButtons;

		if (selectedButton < 0 && guiButtons > 0) {

			if (defaultButton == string.Empty) {

				if (!focusOnNextArmyComing || guiButtons < 3) {
					if (guiBottomButtonsInUse && guiButtons == guiBottomButtons) {
						if (autoSelectSimulateDayButton) {
							selectedButton = guiButtons;
						}
					} else {
						selectedButton = 1;
					}
				}
			} else if (defaultButton == "NextArmy") {
				selectedButton = guiButtons - 1;
			} else if (defaultButton == "2") {
				selectedButton = 2;
			}
		}

		// With key controls available, the chosen button is focused by its control name. Otherwise
		// the last button is focused only while the simulate highlight is on. The names "none" and
		// "None" are never given to a button here, so no numbered button keeps focus.
		if (Dir.gm.keyControlsAvailable) {
			if (selectedButton >= 0) {
				GUI.FocusControl ("Button" + selectedButton);
			} else {
				GUI.FocusControl ("none");
			}
		} else {
			if (highlightSimulateButton) {
				GUI.FocusControl ("Button" + guiButtons);
			} else {
				GUI.FocusControl ("None");
			}
		}
    }

	private void OnApplicationFocus (bool focusStatus) {

	}

    /// <summary>
    /// Label styles are shared objects owned by the skin, so the alignment, font size and skin are
    /// saved and put back afterwards. Without this, the change would carry over into the next menu
    /// drawn.
    /// </summary>
    public void DrawProcessingText() {

        int buttonFontSize = 16;

        if (largeFonts) {
            buttonFontSize = (int)(buttonFontSize * largeMultiplier);
        }

        GUISkin savedGUI = GUI.skin;
        GUI.skin = menuSkin;

        GUIStyle normalText = GUI.skin.GetStyle("Label");
        TextAnchor savedAlignment = normalText.alignment;
        normalText.alignment = TextAnchor.UpperCenter;


        int fontSize = normalText.fontSize;
        normalText.fontSize = buttonFontSize;

        GUI.Label(new Rect(0, Screen.height / 2, Screen.width, Screen.height / 2), "Processing Day Change...", normalText);

        normalText.fontSize = fontSize;
        normalText.alignment = savedAlignment;
        GUI.skin = savedGUI;
    }

    /// <summary>
    /// Queues the trigger and reports it to GameAnalytics as a design event named "Trigger:" plus
    /// the trigger name, with the day number as the value.
    /// </summary>
    public void AddInformedTrigger(FenvizoCampaignTrigger trigger) {
        informedTriggers.Add(trigger);

		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Trigger:" + trigger.name, Dir.cm.dayNumber);
    }

    public void ClearInformedTriggers() {
        informedTriggers.Clear();
    }

	private int scale(int value) {
		// Truncates after scaling: with a multiplier of 1.5, scale(52) is 78.
		return (int)(value * largeMultiplier);
	}

    /// <summary>
    /// The group rectangle is centred on armyControlMenuPosition, and every rectangle inside it is
    /// relative to the group's corner. Each early return after BeginGroup calls EndGroup first,
    /// because IMGUI groups must be balanced within a pass.
    /// </summary>
    void ArmyControlMenuDefault() {
        if (Target == null) {
            Debug.LogError("StrategicInputController::ArmyControlMenuDefault - Target is not set.");
            return;
        }

        GUI.BeginGroup(new Rect(armyControlMenuPosition.x - boxWidth / 2, armyControlMenuPosition.y - boxHeight / 2, boxWidth, boxHeight));

        GUIStyle normalText = GUI.skin.GetStyle("Label");
        normalText.alignment = TextAnchor.UpperCenter;
        normalText.fontSize = fontSize;

        if (Target.team == null) {
            Debug.LogError("Target team is not set.");
            GUI.EndGroup();
            return;
        } 
        if (!Target.team.armies.ContainsKey(Target)) {
            Debug.LogError("Target team army not found.");
            GUI.EndGroup();
            return;
        } 
        // The title shows the value the team's armies dictionary stores for this army.
        string nameText = "Army " + Target.team.armies[Target] + " Commands";
        GUI.Box(new Rect(0, 0, boxWidth, boxHeight), nameText);


        int y = fontSize + 3 * ySpacing;

        // Lists each task's name from TaskName, indexed by task type, with its target's name.
        // Travel tasks also show the days left rounded up, so 2.3 appears as 3, and mark their
        // destination area as the selected travel target.
        if (Target.assignedTasks.Count > 0) {
			foreach (FenvizoArmyTask task in Target.assignedTasks) {
				
                string taskText = FenvizoArmyTask.TaskName[task.taskType];
				if (task.taskTarget) {
					taskText += " " + task.taskTarget.name;
				}
                GUI.Label(new Rect(10, y, boxWidth - 20, 50), taskText);
                y += fontSize;

				if (task.taskType == FenvizoArmyTask.TaskType.Travel) {
                    string daysLeftText = "(" + Mathf.Ceil(Target.TravelDaysLeft()) + " days left)";
                    GUI.Label(new Rect(10, y, boxWidth - 20, 50), daysLeftText);
					y += fontSize;

					StrategicArea targetArea = task.taskTarget.GetComponent<StrategicArea>();
					if (targetArea) {
						targetArea.AnimateAsSelectedTravelTarget();
					}
				}

                y += ySpacing;
            }
        }

        // For a fully assigned army, shows the total salary and the per-soldier share, each
        // rounded. For example, 120 gold and 8 soldiers give "Cost 120 gold per day" and "(15 gold
        // per soldier)".
        if (Target.NonAssignedDayTime () == 0f) {
            y += 3 * ySpacing;
            string costText = "Cost " + Mathf.RoundToInt(Target.GetTotalGoldSalary()) + " gold per day";
            GUI.Label(new Rect(10, y, boxWidth - 20, 50), costText);
            y += fontSize + ySpacing;
            costText = "(" + Mathf.RoundToInt(Target.GetTotalGoldSalary() / Target.SoldierCount) + " gold per soldier)";
            GUI.Label(new Rect(10, y, boxWidth - 20, 50), costText);
            y += fontSize + ySpacing;
        }

        y += ySpacing;
		if (target.CanHireSoldiers()) {
			int availableSoldiers = target.GetCountOfAvailableSoldiers();
			float costSoldier = target.GetCostOfHiredSoldier();
			// The hire button appears only if at least one soldier is both available and
			// affordable. maxBuyable is the smaller of floor(gold / cost) and the available count:
			// 95 gold at 20 each gives 4, and with 6 available maxBuyable is 4.
			int maxAffordableSoldiers = (int)(target.team.gold / costSoldier);
			int maxBuyable = maxAffordableSoldiers < availableSoldiers ? maxAffordableSoldiers : availableSoldiers;
			if (maxBuyable > 0) {
				GUI.SetNextControlName ("Button" + ++guiButtons);
				if (GUI.Button (new Rect (10, y, boxWidth - 20, buttonHeight), "Hire Soldiers")) {
					defaultButton = string.Empty;
					selectedButton = 1;
					armyControlMode = ArmyControlMode.Hiring;
				}
				y += buttonHeight + ySpacing;
			}
		}

        if (target.NonAssignedDayTime () > 0f) {
            GUI.SetNextControlName("Button" + ++guiButtons);
            // Giving the training order clears Target through SelectNextArmy, so the group is
            // closed and the method returns before any further buttons use the army.
            if (GUI.Button(new Rect(10, y, boxWidth - 20, buttonHeight), "Train")) {
				defaultButton = string.Empty;
				selectedButton = -1;
                target.AddTrainingTask();
                target.PlayAgreeSound();
                SelectNextArmy();
                GUI.EndGroup();
                return;
            }
            y += buttonHeight + ySpacing;
        }

		if (target.CanReorganize ()) {
			if (target.SoldierCount >= 2) {
				GUI.SetNextControlName ("Button" + ++guiButtons);
				if (GUI.Button (new Rect (10, y, boxWidth - 20, buttonHeight), "Split Army")) {
					defaultButton = string.Empty;
					selectedButton = -1;
					armyControlMode = ArmyControlMode.Splitting;
				}
				y += buttonHeight + ySpacing;
			}
			if (target.GetMergeAlternatives ().Count > 0) {
                
				GUI.SetNextControlName ("Button" + ++guiButtons);
				if (GUI.Button (new Rect (10, y, boxWidth - 20, buttonHeight), "Merge")) {
					defaultButton = string.Empty;
					selectedButton = -1;
					armyControlMode = ArmyControlMode.Merging;
					// Entering merge mode shows the numbers on the candidate armies, so they match
					// the "With Army n" buttons; leaving through Back or a merge hides them again.
					foreach (FenvizoArmy alternateArmy in target.GetMergeAlternatives ()) {
						alternateArmy.ShowArmyNumber = true;
					}
				}
				y += buttonHeight + ySpacing;
			}
		}

		// A fully assigned army gets "Close" instead of "Travel" and makes the footer default to
		// the second-to-last button. Either button switches to NoControl and clears the observed
		// area, and Close also clears the selection.
		string travelButtonText = "Travel";
        if (Target.NonAssignedDayTime () == 0f) {
			travelButtonText = "Close";
			defaultButton = "NextArmy";
		}
		GUI.SetNextControlName("Button" + ++guiButtons);
		if (GUI.Button(new Rect(10, y, boxWidth - 20, buttonHeight), travelButtonText)) {
			if (travelButtonText != "Close") {
				defaultButton = string.Empty;
			}
			selectedButton = -1;
            observedArea = null;
			armyControlMode = ArmyControlMode.NoControl;
			useTravelToMenu = false;
            if (Target.NonAssignedDayTime () == 0f) {
                Target = null;
            }
        }
        y += buttonHeight + ySpacing;

        GUI.EndGroup();
    }

    /// <summary>
    /// Offers splits that detach a half, a quarter and an eighth of the soldiers, skipping any that
    /// round down to 0. With 10 soldiers the buttons read "5 to 5", "8 to 2" and "9 to 1"; with 3,
    /// only "2 to 1". The mode stays Splitting after a split, and it falls back to Default when the
    /// army cannot reorganize or has fewer than two soldiers.
    /// </summary>
    void ArmyControlMenuSplitting() {
        if (Target == null) return;

        int fontSize = 16;
        if (largeFonts) {
            fontSize = (int)(fontSize * largeMultiplier);
        }
        int innerSpacing = fontSize / 2;

        GUI.BeginGroup(new Rect(armyControlMenuPosition.x - boxWidth / 2, armyControlMenuPosition.y - boxHeight / 2, boxWidth, boxHeight));

        GUIStyle normalText = GUI.skin.GetStyle("Label");
        normalText.alignment = TextAnchor.UpperCenter;
        normalText.fontSize = fontSize;

        string nameText = "Splitting Army " + Target.team.armies[Target];
        GUI.Box(new Rect(0, 0, boxWidth, boxHeight), nameText);


        int y = fontSize + 2 * innerSpacing;
		if (target.CanReorganize ()) {
			if (target.SoldierCount >= 2) {
				
				y += innerSpacing;
				int detachedSoldiers = target.SoldierCount / 2;
                if (detachedSoldiers >= 1) {
                    GUI.SetNextControlName("Button" + ++guiButtons);
                    if (GUI.Button(new Rect(10, y, boxWidth - 20, buttonHeight), target.SoldierCount - detachedSoldiers + " to " + detachedSoldiers)) {
						defaultButton = string.Empty;
						selectedButton = -1;
						target.DetachSoldiers(detachedSoldiers, true);
						target.PlayAgreeSound();
					}
					y += buttonHeight + innerSpacing;
				}
				detachedSoldiers = target.SoldierCount / 4;
                if (detachedSoldiers >= 1) {
                    GUI.SetNextControlName("Button" + ++guiButtons);
                    if (GUI.Button(new Rect(10, y, boxWidth - 20, buttonHeight), target.SoldierCount - detachedSoldiers + " to " + detachedSoldiers)) {
						defaultButton = string.Empty;
						selectedButton = -1;
						target.DetachSoldiers(detachedSoldiers, true);
						target.PlayAgreeSound();
					}
					y += buttonHeight + innerSpacing;
				}
				detachedSoldiers = target.SoldierCount / 8;
                if (detachedSoldiers >= 1) {
                    GUI.SetNextControlName("Button" + ++guiButtons);
                    if (GUI.Button(new Rect(10, y, boxWidth - 20, buttonHeight), target.SoldierCount - detachedSoldiers + " to " + detachedSoldiers)) {
						defaultButton = string.Empty;
						selectedButton = -1;
						target.DetachSoldiers(detachedSoldiers, true);
						target.PlayAgreeSound();
					}
					y += buttonHeight + innerSpacing;
				}

				GUI.SetNextControlName ("Button" + ++guiButtons);
				if (GUI.Button (new Rect (10, y, boxWidth - 20, buttonHeight), "Back")) {
					defaultButton = string.Empty;
					selectedButton = 1;
					armyControlMode = ArmyControlMode.Default;
				}
			} else {
				armyControlMode = ArmyControlMode.Default;
			}
		} else {
			armyControlMode = ArmyControlMode.Default;
		}

        GUI.EndGroup();
    }

    /// <summary>
    /// Lists at most four merge candidates; the counter breaks the loop after the fourth button.
    /// The mode stays Merging after a merge, and the next pass returns to Default once no
    /// candidates remain or reorganizing is no longer allowed.
    /// </summary>
    void ArmyControlMenuMerging() {
        if (Target == null) return;

        int fontSize = 16;
        if (largeFonts) {
            fontSize = (int)(fontSize * largeMultiplier);
        }
        int innerSpacing = fontSize / 2;

        GUI.BeginGroup(new Rect(armyControlMenuPosition.x - boxWidth / 2, armyControlMenuPosition.y - boxHeight / 2, boxWidth, boxHeight));

        GUIStyle normalText = GUI.skin.GetStyle("Label");
        normalText.alignment = TextAnchor.UpperCenter;
        normalText.fontSize = fontSize;

        string nameText = "Army " + Target.team.armies[Target] + " Merging";
        GUI.Box(new Rect(0, 0, boxWidth, boxHeight), nameText);


        int y = fontSize + 2 * innerSpacing;
		if (target.CanReorganize ()) {
            
			if (target.GetMergeAlternatives ().Count > 0) {
                
				y += innerSpacing;
                int numberOfMergeAlternatives = 0;
				foreach (FenvizoArmy alternateArmy in target.GetMergeAlternatives ()) {
					GUI.SetNextControlName ("Button" + ++guiButtons);
					if (GUI.Button (new Rect (10, y, boxWidth - 20, buttonHeight), "With Army " + target.team.armies [alternateArmy])) {
						defaultButton = string.Empty;
						selectedButton = -1;
						foreach (FenvizoArmy army in target.GetMergeAlternatives()) {
							army.ShowArmyNumber = false;
						}
						target.MergeWithArmy (alternateArmy, true);
						target.PlayAgreeSound();
					}
					y += buttonHeight + innerSpacing;
                    if (++numberOfMergeAlternatives == 4) {
                        break;
                    }
				}
				GUI.SetNextControlName ("Button" + ++guiButtons);
				if (GUI.Button (new Rect (10, y, boxWidth - 20, buttonHeight), "Back")) {
					defaultButton = string.Empty;
					selectedButton = 1;
					armyControlMode = ArmyControlMode.Default;
					foreach (FenvizoArmy alternateArmy in target.GetMergeAlternatives ()) {
						alternateArmy.ShowArmyNumber = false;
					}
				}
			} else {
				armyControlMode = ArmyControlMode.Default;
			}
		} else {
			armyControlMode = ArmyControlMode.Default;
		}

        GUI.EndGroup();
    }

    /// <summary>
    /// Describes the move to observedArea. The title and button say "Attacking" when the area's
    /// owner is not the army's team, and then the area's daily gold yield is also shown. The day
    /// count comes from the direct route between the army's current area and the target. A missing
    /// current area, a missing route or a target that cannot be assigned drops back to Default.
    /// Committing the move sets the target location and moves on to the next army after the usual
    /// delay.
    /// </summary>
    void ArmyControlMenuTraveling() {
        if (Target == null) return;

        int fontSize = 16;
        if (largeFonts) {
            fontSize = (int)(fontSize * largeMultiplier);
        }
        int innerSpacing = fontSize / 2;

        if (observedArea == null) {
            armyControlMode = ArmyControlMode.Default;
            return;
        }

        GUI.BeginGroup(new Rect(armyControlMenuPosition.x - boxWidth / 2, armyControlMenuPosition.y - boxHeight / 2, boxWidth, boxHeight));

        GUIStyle normalText = GUI.skin.GetStyle("Label");
        normalText.alignment = TextAnchor.UpperCenter;
        normalText.fontSize = fontSize;

        if (Target.team == null) {
            armyControlMode = ArmyControlMode.Default;
            GUI.EndGroup();
            return;
        }
        string nameText = "Army " + Target.team.armies[Target] + " Traveling";
        if (Dir.map.GetAreaOwner(observedArea) != Target.team) {
            nameText = "Army " + Target.team.armies[Target] + " Attacking";
        }
        GUI.Box(new Rect(0, 0, boxWidth, boxHeight), nameText);


        int y = fontSize + 3 * innerSpacing;

        if (observedArea && Target.AssignableTravelTarget(observedArea)) {

            string areaText = observedArea.name; 
            GUI.Label(new Rect(10, y, boxWidth - 20, 50), areaText);
            y += fontSize + innerSpacing;

            string travelText = "To " + observedArea.name;
            if (Dir.map.GetAreaOwner(observedArea) != Target.team) {
                travelText = "Attack " + observedArea.name;

                string goldText = "+" + Mathf.RoundToInt(observedArea.GetGoldYield()) + " gold per day";
                GUI.Label(new Rect(10, y, boxWidth - 20, 50), goldText);
                y += fontSize + innerSpacing;
            } 
            StrategicArea fromArea = Target.GetCurrentArea();
            if (fromArea == null) {
                armyControlMode = ArmyControlMode.Default;
                GUI.EndGroup();
                return;
            }
            StrategicRoute connectingPath = Dir.map.GetDirectRoute(fromArea, observedArea);
            if (connectingPath == null) {
                armyControlMode = ArmyControlMode.Default;
                GUI.EndGroup();
                return;
            }
            string daysText = connectingPath.routeCost + " travel days";
            GUI.Label(new Rect(10, y, boxWidth - 20, 50), daysText);
            y += fontSize + innerSpacing;

			y += 2 * innerSpacing;
            GUI.SetNextControlName("Button" + ++guiButtons);
            if (GUI.Button(new Rect(10, y, boxWidth - 20, buttonHeight), travelText)) {
				defaultButton = string.Empty;
				selectedButton = -1;
				Target.SetTargetLocation(observedArea.name);
				Target.PlayAgreeSound();
				SelectNextArmy();
            }
			y += buttonHeight + innerSpacing;

			GUI.SetNextControlName ("Button" + ++guiButtons);
			if (GUI.Button (new Rect (10, y, boxWidth - 20, buttonHeight), "Back")) {
				defaultButton = string.Empty;
				selectedButton = 1;
				observedArea = null;
				if (useTravelToMenu) {
					armyControlMode = ArmyControlMode.TravelTo;
				} else {
					armyControlMode = ArmyControlMode.Default;
				}
			}
        } else {
            armyControlMode = ArmyControlMode.Default;
        } 

        GUI.EndGroup();
    }

	/// <summary>
	/// Lists each possible destination that can be attacked as a button. Clicking one switches to
	/// the Traveling menu for it. Whichever destination's button number equals selectedButton
	/// becomes observedArea, so OnGUI animates it as the selected target. When no destination
	/// button is selected, observedArea is cleared.
	/// </summary>
	void ArmyControlMenuTravelTo () {
		if (Target == null || Target.NonAssignedDayTime() <= 0f) return;

		int fontSize = 16;
		if (largeFonts) {
			fontSize = (int)(fontSize * largeMultiplier);
		}
		int innerSpacing = fontSize / 2;

		GUI.BeginGroup(new Rect(armyControlMenuPosition.x - boxWidth / 2, armyControlMenuPosition.y - boxHeight / 2, boxWidth, boxHeight));

		GUIStyle normalText = GUI.skin.GetStyle("Label");
		normalText.alignment = TextAnchor.UpperCenter;
		normalText.fontSize = fontSize;

		string nameText = "Army " + Target.team.armies[Target] + " Travel To";
		GUI.Box(new Rect(0, 0, boxWidth, boxHeight), nameText);


        int y = fontSize + 3 * innerSpacing;


        StrategicArea[] possibleDestinations = target.GetPossibleTravelDestinations();
        bool isFound = false;
        if (possibleDestinations != null && possibleDestinations.Length > 0) {
            foreach (StrategicArea destination in possibleDestinations) {
                if (!destination.canBeAttacked) continue;

                string areaText = destination.name;
                GUI.SetNextControlName("Button" + ++guiButtons);
                if (GUI.Button(new Rect(10, y, boxWidth - 20, buttonHeight), areaText)) {
                    defaultButton = string.Empty;
                    selectedButton = guiButtons;
                    observedArea = destination;
                    armyControlMode = ArmyControlMode.Traveling;
                }
                if (selectedButton == guiButtons) {
                    observedArea = destination;
                    isFound = true;
                }
                y += buttonHeight + innerSpacing;
            }
        }
        if (!isFound) {
            observedArea = null;
        }

		GUI.SetNextControlName("Button" + ++guiButtons);
		if (GUI.Button(new Rect(10, y, boxWidth - 20, buttonHeight), "Back")) {
			defaultButton = string.Empty;
			selectedButton = 1;
			armyControlMode = ArmyControlMode.Default;
		}
		
		GUI.EndGroup();
    }

	/// <summary>
	/// Offers up to four hire amounts: maxBuyable divided by 1, 2, 3 and 4. Each is lowered until
	/// it is below the cap, which starts at the free slots plus one and then becomes the previous
	/// amount, so each option is strictly smaller than the last. Example: maxBuyable 12, 20 maximum
	/// and 14 soldiers give a cap of 7 and options 6, 5, 4 and 3. The loop stops at the first
	/// amount that reaches 0.
	/// </summary>
	void ArmyControlMenuHiring() {
		if (Target == null) return;

		int fontSize = 16;
		if (largeFonts) {
			fontSize = (int)(fontSize * largeMultiplier);
		}
		int innerSpacing = fontSize / 2 + 2;

		GUI.BeginGroup(new Rect(armyControlMenuPosition.x - boxWidth / 2, armyControlMenuPosition.y - boxHeight / 2, boxWidth, boxHeight));

		GUIStyle normalText = GUI.skin.GetStyle("Label");
		normalText.alignment = TextAnchor.UpperCenter;
		normalText.fontSize = fontSize;

		string nameText = "Army " + Target.team.armies[Target] + " Hiring";
		GUI.Box(new Rect(0, 0, boxWidth, boxHeight), nameText);


		int y = fontSize + 3 * innerSpacing;
		if (target.CanHireSoldiers()) {
			int availableSoldiers = target.GetCountOfAvailableSoldiers();
			float costSoldier = target.GetCostOfHiredSoldier();
			int maxAffordableSoldiers = (int) (target.team.gold / costSoldier);
            int maxBuyable = maxAffordableSoldiers < availableSoldiers ? maxAffordableSoldiers : availableSoldiers;
            int targetSoldiersMissing = Target.maxSoldiers - Target.SoldierCount + 1;
            if (maxBuyable > 0) {
                for (int soldierMultipler = 0; soldierMultipler < 4; soldierMultipler++) {
                    int soldierAmountToBeBought = maxBuyable / (soldierMultipler + 1);
                    while (soldierAmountToBeBought >= targetSoldiersMissing) {
                        soldierAmountToBeBought--;
                    }

                    if (soldierAmountToBeBought <= 0)
                        break;

                    GUI.SetNextControlName("Button" + ++guiButtons);
                    // The label shows the rounded total price, for example 6 soldiers at 20.4 gold
                    // each read "6 for 122 gold". Hiring returns the menu to Default.
                    if (GUI.Button(new Rect(10, y, boxWidth - 20, buttonHeight), soldierAmountToBeBought + " for " + Mathf.RoundToInt(costSoldier * soldierAmountToBeBought) + " gold")) {
						defaultButton = string.Empty;
						selectedButton = 1;
						target.HireSoldiers(soldierAmountToBeBought);
						target.PlayAgreeSound();
						armyControlMode = ArmyControlMode.Default;
					}

                    targetSoldiersMissing = soldierAmountToBeBought;
                    y += buttonHeight + innerSpacing;
                }
            } else {
				armyControlMode = ArmyControlMode.Default;
			}

			GUI.SetNextControlName ("Button" + ++guiButtons);
			if (GUI.Button (new Rect (10, y, boxWidth - 20, buttonHeight), "Back")) {
				defaultButton = string.Empty;
				selectedButton = 1;
				armyControlMode = ArmyControlMode.Default;
			}
		} else {
			armyControlMode = ArmyControlMode.Default;
		}
		
		GUI.EndGroup();
	}

    public void OnEnable() {
        showArmyPointer = true;
        // When this runs before Init has set largeMultiplier, the padding stays at the unscaled
        // 45.
        topPadding = (int)(45 * largeMultiplier);
    }

    /// <summary>
    /// Targets an army only long enough to point the camera at it, then clears the selection, which
    /// also cancels any pending autofocus.
    /// </summary>
    public void OnLevelWasLoaded() {
        Target = Dir.cm.playersTeam.GetNextArmy(null, true);
        MapCameraController.Instance.FocusOnInputControllerTarget();
        Target = null;
    }

    /// <summary>
    /// iTween onupdate callback: value runs from 0 to 1 and is lerped between the stored start and
    /// target. UpdateMenuPosition keeps moving the target while the tween runs, so the slide ends
    /// on the army's current position.
    /// </summary>
    void ArmyControlMenuPositionUpdated(float value) {
        if (armyControlMenuAnimationTarget == null) {
            Debug.LogError("StrategicInputController::ArmyControlMenuPositionUpdated - armyControlMenuAnimationTarget is null");
            return;
        }
        if (armyControlMenuAnimationStartPos == null) {
            Debug.LogError("StrategicInputController::ArmyControlMenuPositionUpdated - armyControlMenuAnimationStartPos is null");
            return;
        }
        armyControlMenuPosition = Vector2.Lerp((Vector2) armyControlMenuAnimationStartPos, (Vector2) armyControlMenuAnimationTarget, value);
    }

    void ArmyControlMenuMoveAnimationCompleted() {
        armyControlMenuAnimationRunning = false;
    }

    /// <summary>
    /// Places the menu beside the army's screen position. It picks a side once per selection,
    /// clamps the menu inside the screen margins and converts the result to GUI coordinates. The
    /// position either snaps into place, slides via iTween, or updates the target of a slide
    /// already running.
    /// </summary>
    void UpdateMenuPosition() {
        if (target == null || armyPointer == null) return;
        Vector3 centerPos = Dir.Cam.WorldToScreenPoint(target.transform.position);




        // Measures the pointer's width in pixels. It takes a point along the camera's forward
        // axis, at a distance equal to the camera's height above the pointer, and a second point
        // one pointer width further along world x, then projects both to the screen. The gap is
        // 55% of that distance plus 5 pixels, so an 80-pixel distance gives 49.
        if (menuXdiff == null) {
            float pointerY = armyPointer.transform.position.y;
            float heightAbovePointer = Dir.Cam.transform.position.y - pointerY;

            Vector3 screenCenter = Dir.Cam.transform.position + Dir.Cam.transform.forward * heightAbovePointer;

            Vector3 besideScreenCenter = screenCenter - new Vector3(-1 * armyPointerSize, 0f, 0f);
            Vector3 besideScreenPos = Dir.Cam.WorldToScreenPoint(besideScreenCenter);
            Vector3 centerScreenPos = Dir.Cam.WorldToScreenPoint(screenCenter);
            Vector3 screenDist = (centerScreenPos - besideScreenPos);

            menuXdiff = screenDist.magnitude * 0.55f + 5; 
        }

        // Converts the screen point one menu width plus the gap from the left edge, taken at the
        // army's depth, into the world. An army whose world x lies below that point gets its menu
        // on the right; all others get it on the left.
        Vector3 inbetweenImaginedPos = new Vector3 (boxWidth + (float)menuXdiff, 0f, centerPos.z);
		Vector3 inbetweenWorldPos = Dir.Cam.ScreenToWorldPoint (inbetweenImaginedPos);

        if (menuAlignment == 0f) {
			if (target.transform.position.x < inbetweenWorldPos.x) {
                menuAlignment = 1f;
            } else {
                menuAlignment = -1f;
            }
        }

		// Moves the centre by half a box plus the gap toward the chosen side, so the menu's near
		// edge sits menuXdiff pixels from the army.
		centerPos.x += menuAlignment * (boxWidth / 2f + (float)menuXdiff);

        // Clamps vertically between the bottom margin and guiMaxY minus the top padding, then
        // horizontally to 10-pixel screen margins. For example, with a 300-pixel box on a
        // 1280-pixel screen, a centre at 1250 is pulled back to 1120.
        int minY = (int)(50f * largeMultiplier) + bottomPadding;
        if (centerPos.y - boxHeight / 2 < minY) {
            centerPos.y = boxHeight / 2 + minY;
        }
        if (centerPos.y + boxHeight / 2 > Dir.gm.guiMaxY - topPadding) {
            centerPos.y = Dir.gm.guiMaxY - boxHeight / 2 - topPadding; 
        }
        if (centerPos.x + boxWidth / 2 > Screen.width - 10) {
            centerPos.x = Screen.width - boxWidth / 2 - 10;
        }
        if (centerPos.x - boxWidth / 2 < 10) {
            centerPos.x = boxWidth / 2 + 10;
        }

        // Screen coordinates have y growing upward and IMGUI has y growing downward, hence the
        // flip.
        Vector2 screenPos = new Vector2(centerPos.x, Screen.height - centerPos.y);

        if (armyControlMenuAnimate) {
            armyControlMenuAnimate = false;
            armyControlMenuAnimationRunning = true;
            armyControlMenuAnimationTarget = screenPos;
            armyControlMenuAnimationStartPos = armyControlMenuPosition;
            float distance = Vector2.Distance(armyControlMenuPosition, (Vector2) armyControlMenuAnimationTarget);
            // Duration is proportional to distance: 250 pixels with armyControlMenuMoveTime 1
            // takes 2.5 seconds. The ease-out curve and ignoring the time scale keep the slide
            // working while the game is paused.
            float totalTime = (distance / 100) * armyControlMenuMoveTime;
            Hashtable args = new Hashtable();
            args.Add("name", "ArmyControlMenuAnimation");
            args.Add("onupdate", "ArmyControlMenuPositionUpdated");
            args.Add("from", 0f);
            args.Add("to", 1f);
            args.Add("time", totalTime);
            args.Add("easetype", "easeOutQuad");
            args.Add("oncompletetarget", gameObject);
            args.Add("oncomplete", "ArmyControlMenuMoveAnimationCompleted");
            args.Add("ignoretimescale", true);
            armyControlMenuAnimationRunning = true;
            iTween.ValueTo(gameObject, args);
        } else {
            if (!armyControlMenuAnimationRunning) {
                armyControlMenuPosition = screenPos;
            } else {
                armyControlMenuAnimationTarget = screenPos;
            }
        }
    }

    public void RegisterCallbacks() {
        // Each call adds another subscription, so OnMenuEvent runs once per registration.
        Dir.mm.EventCallbacks += new MenuManager.EventCallback(OnMenuEvent);
    }

    /// <summary>
    /// Whatever the event, this object's active state is synced to StrategicObjectsEnabled. This is
    /// also how the object comes back after Update deactivates it to show a trigger.
    /// </summary>
    void OnMenuEvent(MenuManager.EventType type, MenuController menu) {
        if (Dir.gm.StrategicObjectsEnabled && !gameObject.activeInHierarchy) {
            gameObject.SetActive (true);
        } else if (!Dir.gm.StrategicObjectsEnabled && gameObject.activeInHierarchy) {
            gameObject.SetActive (false);
        }
    }

    /// <summary>
    /// Per-frame order: gather movement and fire input from touch or from keyboard and mouse, block
    /// input over UI, move the camera and record its real displacement, damp any kinetic scroll,
    /// handle a click release with raycasts, and reposition the menu. After that it starts kinetic
    /// scrolling when a pan ends, and finally presents a queued trigger if one is waiting.
    /// </summary>
    void Update() {
        if (Dir.cm == null) return;
        
        // Escape opens the start menu only when no menu is already active.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (Dir.mm.IsAnyMenuActive()) return;
            Dir.gm.ShowStartMenu();
            return;
        }

        float movementX = 0;
        float movementZ = 0;
        float fire1Inp = 0f;
        float fire2Inp = 0f;

        bool cursorPress = false;

		// Touch path. A pan is adopted from the latest move gesture and flags touchScroll, so the
		// mouse path is skipped this frame. The first frame of a pan records the start and stops
		// any kinetic scroll.
		if (Dir.gm.TouchControlsAvailable ()) {

			if (lastMapMove == null) {
                cursorScreenMovePos = null;
				cursorPressStartPos = null;
			}

			if (lastMapMove == null && lastMove != null) {
				lastMapMove = lastMove;
				touchScroll = true;
			}

            if (lastMapMove != null)
            {

                if (cursorPressStartPos == null)
                {
                    cursorPressStartPos = lastMapMove.lastTouch.position;
                    cursorPressStartTime = Time.time;

                    kineticScrolling = false;
                }
                
                

                
                if (cursorScreenMovePos != null)
                {
                    // Previous minus current finger position, so the camera moves against the drag
                    // and the map follows the finger. Scaling by 500 / Screen.height keeps swipes
                    // independent of resolution: a 108-pixel drag on a 1080-pixel-high screen
                    // gives 50.
                    Vector2 movement = (Vector2)cursorScreenMovePos - lastMapMove.lastTouch.position;

                    movementX = movement.x / Screen.height * 500;
                    movementZ = movement.y / Screen.height * 500;
                }
                
                cursorScreenMovePos = lastMapMove.lastTouch.position;
                cursorScreenPos = cursorScreenMovePos;
            }

            // A tap becomes a one-frame fire press. cursorPress stops it from counting as a
            // release in the same frame, so the release and raycast happen on the next frame at
            // the tap position.
            if (lastTap != null)
            {
                cursorPress = true;
				
				cursorScreenPos = lastTap.lastTouch.position;
				lastTap = null;
				cursorPressStartPos = null;
                fire1Inp = 1f;
            }

        }
        

        
        
        

        if (!touchScroll) {
            if (Dir.gm.KeyboardControlsAvailable()) {
                float moveMultiplier = 6f; 
                movementX = moveMultiplier * Input.GetAxis("Horizontal");
                movementZ = moveMultiplier * Input.GetAxis("Vertical");
				// The scroll wheel only acts when there is no vertical key input. It adds to the
				// kinetic speed along world z rather than panning directly.
				if (movementZ == 0f) {
	                float zoomInp = 10f * Input.GetAxis("Mouse ScrollWheel");

                    if (zoomInp != 0f)
                    {
                        kineticScrolling = true;
                        kineticScrollSpeed = kineticScrollSpeed + new Vector3(0f, 0f, zoomInp);
                    }
				}
                fire1Inp = Input.GetAxis("Fire1");
                fire2Inp = Input.GetAxis("Fire2");

                if (Input.GetMouseButtonDown(0))
                {
                    cursorPressStartPos = Input.mousePosition;
                    cursorPressStartTime = Time.time;

                    kineticScrolling = false;
                }

                // While the left button is held, the raw pixel difference from last frame's mouse
                // position is used as pan input, reversed as in the touch path.
                if (Input.GetMouseButton(0))
                {
                    if (cursorScreenPos != null) {
                        Vector2 movement = (Vector2)cursorScreenPos - (Vector2) Input.mousePosition;

                        movementX = movement.x;
                        movementZ = movement.y;
                    }
                }
                cursorScreenPos = Input.mousePosition;

                cursorScreenMovePos = cursorScreenPos;
            }
        }
        
		// An active IMGUI control, a uGUI button under the mouse, an open menu or a submenu mode
		// all cancel the click. Movement is only zeroed when a menu is open, so panning still
		// works over the army menu.
		if (GUIUtility.hotControl != 0 || IsOverButton (-1) || Dir.mm.IsAnyMenuActive () || 
			(armyControlMode != ArmyControlMode.Default && armyControlMode != ArmyControlMode.Traveling && armyControlMode != ArmyControlMode.TravelTo)) {
			if (fire1Inp != 0f) {
                fire1Inp = 0f;
            }

            // If mouse is down over something
            if (movementX != 0f || movementZ != 0f) {
                if (Dir.mm.IsAnyMenuActive()) {
                    movementX = 0f;
                    movementZ = 0f;
                }
            }
        } 

        // Any manual or kinetic movement stops the camera from following its focus target.
        if (movementX != 0f || movementZ != 0f || kineticScrolling)
        {
            MapCameraController.Instance.focusingOnTarget = false;
        }


        
        float movementDist = -1;
        if(cursorPressStartPos != null && cursorScreenMovePos != null)
        {
            movementDist = Vector2.Distance((Vector2)cursorPressStartPos, (Vector2)cursorScreenMovePos);
        }

        
    
        Vector3 camStartPos = Dir.Cam.transform.position;

        if (kineticScrolling)
        {
            Dir.Cam.transform.position += kineticScrollSpeed;
        }
        else
        {
            // Applied in the camera's local space and scaled by deltaTime, so pan speed does not
            // depend on frame rate.
            Dir.Cam.transform.Translate(camMoveMultiplier * movementX * Time.deltaTime, 0f, camMoveMultiplier * movementZ * Time.deltaTime);
        }

        MapCameraController.Instance.CheckCameraLimits();
        

        // Measured after CheckCameraLimits, so a pan blocked by the limits records no speed and
        // cannot start a kinetic scroll.
        Vector3 totalMovement = Dir.Cam.transform.position - camStartPos;

        if (totalMovement != Vector3.zero)
        {
            kineticScrollSetFrame = Time.frameCount;
            
            kineticScrollStartSpeed = totalMovement;
        }

        if (kineticScrolling)
        {
            if (kineticScrollSpeed.magnitude < 0.01f)
            {
                kineticScrolling = false;
            }
            else
            {
                kineticScrollSpeed = kineticScrollDampingFactor * kineticScrollSpeed;
            }
        }

        // Click release. Armies, plus the Default layer, are tested before areas, so an army
        // standing on an area wins. Clicking one of the player's own armies marks the point as
        // used and cancels any pending autofocus. A different army is selected only when no
        // trigger is queued, and selecting it also silences autofocus until the next order.
        if (!cursorPress && fire1Inp == 0f && prevFireInp != 0f) {

            // Click is released
            if (cursorScreenPos != null) {
                Ray inputRay = Dir.Cam.ScreenPointToRay((Vector2) cursorScreenPos);

                int armyLayerMask = (1 << LayerMask.NameToLayer("Armies")) | (1 << LayerMask.NameToLayer("Default"));
                int areaLayerMask = (1 << LayerMask.NameToLayer("StrategicAreas")) | (1 << LayerMask.NameToLayer("Default"));
                bool pointOccupied = false;

				RaycastHit hit;
				if (Physics.Raycast(inputRay, out hit, 1000f, armyLayerMask)) {
					Collider armyCollider = hit.collider;
					FenvizoArmy army = armyCollider.gameObject.GetComponent <FenvizoArmy>();
					if (army && army.team == Dir.cm.playersTeam) {
						if (army != Target) {
                            if (centerTextEnabled) {
                                centerTextEnabled = false;
                                centerTextEnableTime = 0f;
                            }
                            if (informedTriggers.Count == 0) {
                                Target = army;
                                army.UpdateConnectionsToProviderAreas();
                                observedArea = null;
                                Target.PlayWaitforCommandSound();
                                allowAutofocusOnNextArmy = false;
                            }
						}
						pointOccupied = true;
						focusOnNextArmyComing = false;
					} 
				}
                // Area colliders sit on a child object, so the StrategicArea is read from the
                // parent. A clicked area becomes observedArea and opens the Traveling menu when
                // the current army can be sent there.
                if (!pointOccupied && Physics.Raycast(inputRay, out hit, 1000f, areaLayerMask)) {
					Collider areaCollider = hit.collider;
					Transform parent = areaCollider.transform.parent;
					StrategicArea area = parent.gameObject.GetComponent <StrategicArea>();
					if (area) {

						observedArea = area;
						pointOccupied = true;
						focusOnNextArmyComing = false;

						if (Target != null) {
							if (Target.AssignableTravelTarget (observedArea)) {
								armyControlMode = ArmyControlMode.Traveling;
							}
						}
					}
                }
            } 
        } 
        prevFireInp = fire1Inp;

        // Runs after the camera has moved this frame, so the menu tracks the army's new screen
        // position.
        UpdateMenuPosition();

        // When a touch pan ends with the camera still moving, meaning the last displacement was
        // recorded within 5 frames, the pan carries on as a kinetic scroll at that per-frame
        // speed. Mouse drags, handled below, allow only 1 frame.
        if (Dir.gm.TouchControlsAvailable() && lastMapMove != null && lastMapMove.endTime != null)
        {
            lastMapMove = null;
            lastMove = null;
            cursorPressStartPos = null;
            cursorScreenMovePos = null;


            int frameDifference = Time.frameCount - kineticScrollSetFrame;
            if (frameDifference <= 5)
            {
                kineticScrolling = true;
                kineticScrollSpeed = kineticScrollStartSpeed;
                MapCameraController.Instance.SetFocusOnPointOff();
            }
        }

         if (Dir.gm.KeyboardControlsAvailable() && Input.GetMouseButtonUp(0))
         {
            cursorPressStartPos = null;
            int frameDifference = Time.frameCount - kineticScrollSetFrame;
            if (frameDifference <= 1)
            {
                kineticScrolling = true;
                kineticScrollSpeed = kineticScrollStartSpeed;
                MapCameraController.Instance.SetFocusOnPointOff();
            }
         }

        if (Input.touchCount == 0) {
            touchScroll = false;
        }
        // Shows the first queued trigger: the unlocked-weapon menu if it names a weapon, otherwise
        // the info menu, with an optional camera focus. The object is then deactivated until
        // OnMenuEvent turns it back on. The trigger is not removed here; it stays at index 0 until
        // a Remove or Clear call drops it.
        if (informedTriggers.Count > 0 && !centerTextEnabled && !Dir.mm.IsAnyMenuActive()) {
            FenvizoCampaignTrigger trigger = informedTriggers[0];
            if (trigger.chedirreanUnlockedWeapon) {
                Dir.mm.ShowEnemyUnlockedWeaponMenu(trigger.chedirreanUnlockedWeapon);
            } else {
                Dir.mm.ShowTriggerInfoMenu(trigger);
                if (trigger.FocusCameraOnArea != null) {
                    MapCameraController.Instance.SetTarget(trigger.FocusCameraOnArea.transform);
                }
            }
            this.gameObject.SetActive(false);
            return;
        }
    }

    /// <summary>
    /// Runs after Update has moved the camera, so the pointer is placed against this frame's view.
    /// It is shown and placed only while an army is targeted and showArmyPointer allows it.
    /// </summary>
    void LateUpdate() {
        if (target && armyPointer) {
            if (showArmyPointer && !armyPointer.activeInHierarchy) {
                armyPointer.SetActive(true);
            }
            UpdateArmyPointerPosition();
        } else if (armyPointer && armyPointer.activeInHierarchy) {
            armyPointer.SetActive(false);
        }
    }

    /// <summary>
    /// Puts the pointer 16 units along the camera ray through the army's screen position. It
    /// therefore sits between the camera and the army and lines up with the army on screen.
    /// </summary>
    void UpdateArmyPointerPosition() {
        if (Dir.Cam == null || target == null) return;

        Vector2 targetPos = Dir.Cam.WorldToScreenPoint(target.transform.position);

        Ray ray = Dir.Cam.ScreenPointToRay(targetPos);

        Vector3 targetPlanePos = ray.GetPoint(16);

        armyPointer.transform.position = targetPlanePos;

        RotateArmyPointer();
    }

    void RotateArmyPointer() {
        // 50 degrees per second around the pointer's own y axis.
        armyPointer.transform.Rotate(new Vector3(0f, Time.deltaTime * 50f, 0f));
    }

    /// <summary>
    /// Because showArmyPointer is cleared, LateUpdate will not show the pointer again until a focus
    /// method sets the flag back.
    /// </summary>
    public void HideArmyPointer() {
        armyPointer.SetActive(false);
        showArmyPointer = false;
    }


    /// <summary>
    /// Plane.Raycast reports false for a parallel ray, with distance 0, and for a plane behind the
    /// ray, with a negative distance. The result is ignored, so those cases return the ray origin
    /// or a point behind it.
    /// </summary>
    public static Vector3 PlaneRayIntersection(Plane plane, Ray ray) {
        float dist;
        plane.Raycast(ray, out dist);
        return ray.GetPoint(dist);
    }

    public static Vector3 ScreenPointToWorldPointOnPlane(Vector3 screenPoint, Plane plane, Camera camera) {
        Ray ray = camera.ScreenPointToRay(screenPoint);
        return PlaneRayIntersection(plane, ray);
    }

    /// <summary>
    /// Pass -1 for the mouse pointer or a touch finger id. Being over a UI object is not enough: it
    /// returns true only when the currently selected UI object also carries a uGUI Button.
    /// </summary>
    bool IsOverButton(int fingerId) {

		bool result = (fingerId >= 0 ? Dir.es.IsPointerOverGameObject(fingerId) : Dir.es.IsPointerOverGameObject());

        if (!result) {
            return false;
        }
        
        GameObject found = Dir.es.currentSelectedGameObject;
        
        if (found != null && found.GetComponent<Button>() != null)
        {
            return true;
        }
        
        return false;
    }

    public void TapHandler(int fingerId, int tapCount, GestureInfo gesture) {
        // Taps on UI buttons are ignored. A single tap is stored for Update to turn into a click,
        // and a double tap is only recorded.
        if (IsOverButton(fingerId))
            return;
        
        if (tapCount == 1)
        {
            lastTap = gesture;
        }
        else if (tapCount == 2)
        {
            lastDoubleTap = gesture;
        }
    }
    // move map
    public void MoveHandler(int fingerId, GestureInfo gesture) {
        // Always replaces the stored move; Update takes it over as the map pan only when no pan is
        // in progress.
        lastMove = gesture;
    }
    public void ReleaseHandler(int fingerId, GestureInfo gesture) {
        // Clears the pan only if the released gesture is the one driving it, so releasing another
        // finger leaves the pan alone.
        if (lastMapMove == gesture)
            lastMapMove = null;
    }
    public void PressHandler(int fingerId, GestureInfo gesture) {
        // Presses on UI buttons are ignored. Otherwise the gesture seeds lastMove when none is
        // stored and is marked as a move gesture.
        if (IsOverButton(fingerId))
            return;

        if (lastMove == null)
            lastMove = gesture;

        gesture.isMoveGesture = true;
    }
}
