/*
 * Turns player input from touch gestures, two on-screen joysticks, or keyboard and mouse into
 * movement, facing and firing for the one soldier the player controls, and keeps the HUD pointers,
 * ammo readout and weapon buttons in step with it. Assigning Target caches that soldier's
 * MovementMotor, Shooter, Health and "Blob" child; Awake builds pointers and joysticks, Start
 * registers gesture handlers, and BattleStart resets per-battle state and builds the ground plane
 * that every screen-to-world projection uses. Gesture handlers store taps, moves and per-finger
 * touches between frames, and Update consumes them, reads sticks or keys, resolves GUI button
 * presses, then drives the motor and shooter. When the soldier dies, Update hands control to
 * another soldier through NextTargetSoldier. Two coroutines sample off-screen enemies and friends
 * one per step, and OnGUI draws edge indicators from the entries they keep.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FenvizoInputController : ElriNex.Singleton<FenvizoInputController>
{
	public float nextTargetPriceGold = 100f;

	/// <summary>
	/// Awake overwrites any inspector value with the "WeaponButton" child. InputControlType moves
	/// it horizontally, and TouchControlsVisible shows or hides its GameObject.
	/// </summary>
	public Transform weaponButtonTr;
    /// <summary>
    /// When true, the motor's adjustFacingDirection is enabled and the facing follows the mouse on
    /// the movement plane. When false, horizontal keys rotate the soldier and Fire2 is needed to
    /// strafe.
    /// </summary>
    public bool mouseTurn = false;

	public GameObject walkPlobPrefab;
	/// <summary>
	/// Created again on every BattleStart, after which WalkPlobController.Init is called on it.
	/// </summary>
	private GameObject walkPlob;

	/// <summary>
	/// Keyed by finger id and filled by the move, press and release handlers. ContainsKey checks
	/// keep the first gesture reported for a finger. Update clears the map after hit-testing
	/// buttons, so each frame sees only gestures reported since the previous Update.
	/// </summary>
	private Dictionary<int, GestureInfo> touches = new Dictionary<int, GestureInfo>();
	private TouchScreenGestureReader gestureReader;

	/// <summary>
	/// Latest tap and move gestures from the gesture reader. ReadGestureUIInput and ReadEasyUIInput
	/// consume them and set them back to null so they act once.
	/// </summary>
	private GestureInfo lastTap = null;
	private GestureInfo lastMove = null;

    /// <summary>
    /// Seconds a tap-set look direction is kept. Once gestureUILastLookChangeTime plus this value
    /// has passed, Update drops the look direction, but only when no enemy is locked and the mode
    /// is not Shooting.
    /// </summary>
    public float gestureUIKeepLookDirection = 3.0f;
    private float gestureUILastLookChangeTime;

    public float gestureAimDefaultLength = 9.0f;
	/// <summary>
	/// A move gesture whose first move started within 2 units of the current aim point. While
	/// lastMove is this gesture, finger movement drags the aim point instead of walking.
	/// </summary>
	private GestureInfo draggingAimTargetGesture;

    /// <summary>
    /// Off until the first tap of the battle, which switches it to Aiming. In Shooting, Update sets
    /// fireInput to 1 whenever a locked enemy or an aim direction exists.
    /// </summary>
    private AimMode gestureUIAimingMode = AimMode.Off;

    public GameObject cursorPrefab;
    public GameObject joystickPrefab;
	public GameObject playerPointerPrefab;
	public GameObject shootingPointerPrefab;
	public GameObject weaponBoxPickUpTextPrefab;
	public GameObject enemyKillTextPrefab;
	public GameObject diedTextPrefab;
	
	private float enableTime = 0.0f;

	/// <summary>
	/// World point the soldier walks toward in GestureUI and Easy modes. Update clears it once the
	/// soldier is within 1 unit, checked by squared distance below 1.
	/// </summary>
	public Vector3? GestureUITargetPos { get; private set; }

    /// <summary>
    /// The locked enemy's GameObject and soldier component. checkLockTargetOnEnemySoldier sets both
    /// together, and most code clears them together.
    /// </summary>
    private GameObject gestureUIShootTarget;
    private FenvizoSoldier gestureUIShootSoldier;
    public float gestureUIShootTargetAnimateDuration = 0.1f;
    /// <summary>
    /// Offset from the controlled soldier to the aim point, not an absolute position. The gesture
    /// pointer is drawn at the soldier's position plus this offset, 0.3 higher.
    /// </summary>
    private Vector3? gestureUIShootTargetDir;
    /// <summary>
    /// Start point and start time of the short pointer slide after the aim changes. A time of -1
    /// means no slide is running.
    /// </summary>
    private Vector3? gestureUIShootTargetDirAnimateFrom;
    private float gestureUIShootTargetDirAnimateTime = -1.0f;
    /// <summary>
    /// Direction the soldier faces in gesture modes while no enemy is locked. It is set by taps and
    /// drags and expires after gestureUIKeepLookDirection seconds.
    /// </summary>
    private Vector3? gestureUILookDirection;

    public Texture fadeBackgroundTexture;
	
	private GameObject playerPointer;
	private PlayerPointerController playerPointerController;
	private GameObject shootingPointer;
    private AimPointer shootingPointerController;
	
	private Joystick joystickLeft;
	private Joystick joystickRight;
	public Texture joysticBackgroundTexture;
	private GameObject joystickLeftGO;
	private GameObject joystickRightGO;
	
	public float cursorPlaneHeight = 0.0f;
	public float cursorFacingCamera = 0.0f;
	public float cursorSmallerWithDistance = 0.0f;
	public float cursorSmallerWhenClose = 1f;
	
	public float deadSoldierFollowTime = 1.5f;
	public float timeAccelerationDelay = 3.0f;

    /// <summary>
    /// Enemies within nearbyEnemiesObserveRadius, keyed by distance from the controlled soldier.
    /// UpdateNearbyEnemies rebuilds the map, and GetBestTargetEnemy scores its entries.
    /// </summary>
    private Dictionary<float, FenvizoSoldier> nearbyEnemies = new Dictionary<float, FenvizoSoldier>();
    public float nearbyEnemiesObserveRadius = 30.0f;
    public float nearbyEnemiesUpdateInterval = 1.0f;
    /// <summary>
    /// Time of the last UpdateNearbyEnemies run. In DualSticks mode Update refreshes the map only
    /// after nearbyEnemiesUpdateInterval seconds have passed since this value.
    /// </summary>
    public float lastNearbyEnemiesUpdateTime = 0.0f;

    public float dualsticksShootpointerAnimateDuration = 0.2f;
    /// <summary>
    /// Pointer position captured when the dual-stick target changes. SetShootingPointerDualSticks
    /// slides from it over dualsticksShootpointerAnimateDuration seconds, and a change time of -1
    /// marks the slide as finished.
    /// </summary>
    private Vector3 dsOldShootingPointerPos = Vector3.zero;
    private FenvizoSoldier dualsticksTargetEnemy;
    private float dualsticksTargetEnemyChangeTime = 0.0f;

    /// <summary>
    /// The "Blob" child that the player pointer hovers over. After the controlled soldier dies it
    /// may point at the Blob of NextTargetSoldier instead.
    /// </summary>
    private Transform targetShadowTransform;
	public FenvizoSoldier targetSoldier;
	/// <summary>
	/// Update takes over NextTargetSoldier only after Time.time passes this value. Choosing a
	/// candidate sets it 6000 s ahead, so the handover waits for TakeNextTarget, which sets it to
	/// the current time.
	/// </summary>
	private float nextTargetTakeTime = 0.0f;
	public FenvizoSoldier NextTargetSoldier { get; private set; }
	private Health targetHealth;
	
	private MovementMotor motor;
	private Shooter shooter;
	private float strafing = 0;
	
	// Shortcuts, cached here for performance.
	private static Camera mainCamera;
	private Transform mainCameraTransform;
	/// <summary>
	/// Built only in BattleStart from the controlled soldier's up vector and position. Every tap,
	/// mouse and indicator projection intersects this plane, so it stays fixed for the battle even
	/// when control passes to another soldier.
	/// </summary>
	private Plane playerMovementPlane;
	private Vector3 cursorScreenPosition;

	// Orientation relative to the screen.
	private Quaternion screenMovementSpace;
	/// <summary>
	/// Computed once in Start from the camera's yaw only. For a yaw of 90°, forward is world +x and
	/// right is world -z. Right-stick input maps into the world through these two vectors.
	/// </summary>
	private Vector3 screenMovementForward;
	private Vector3 screenMovementRight;

	private GameObject nw;

	/// <summary>
	/// Easy shares the gesture path with GestureUI. It differs only in reading input through
	/// ReadEasyUIInput.
	/// </summary>
	public enum ControlType {
		GestureUI,
		DualSticks,
		KeyboardMouse,
		Easy
	}
	
	private enum AimMode {
		Off,
		Aiming,
		Shooting,
	}
	
	private enum InGameHelpMode {
		Off,
		ChooseControls,
		MoveHelp,
		ShootHelp,
		DualsticksHelp,
		KeyboardMouseHelp
	}

	public FenvizoSoldier Target {
		get {
			return targetSoldier;
		}
		// A non-null soldier clears NextTargetSoldier and has its motor, shooter, health and
		// "Blob" child cached, with an error logged for each one missing. The weapon button is
		// then bound to it, the dual-stick pointer is activated, and the touch controls are shown.
		// Null clears every cached component and all gesture aim state and hides both pointers and
		// the touch controls.
		set {
			targetSoldier = value;
			if (value != null) {
				NextTargetSoldier = null;

				motor = value.gameObject.GetComponent<MovementMotor>();
				if (motor == null) {
					Debug.LogError("FenvizoInputController::Target_set - " + value.gameObject.name + " does not have MovementMotor component!");
				} else {
					// Carries the current mouseTurn setting over to the new soldier. The MouseTurn
					// property keeps it in sync after that.
					motor.adjustFacingDirection = mouseTurn;
				}

				shooter = value.gameObject.GetComponent<Shooter>();
				if (shooter == null) {
					Debug.LogError("FenvizoInputController::Target_set - " + value.gameObject.name + " does not have a Shooter component!");
				}

				targetHealth = value.gameObject.GetComponent<Health>();
				if (targetHealth == null) {
					Debug.LogError("FenvizoInputController::Target_set - " + value.gameObject.name + " does not have Health component!");
				}

				targetShadowTransform = value.transform.Find("Blob");
				if (targetShadowTransform == null) {
					Debug.LogError("FenvizoInputController::Target_set - " + value.gameObject.name + " does not have shadow transform with name 'Blob'.");
				}

				if (weaponButton) {
					weaponButton.Visible = true;
					weaponButton.TargetSoldier = targetSoldier;
				}

				if (controlType == ControlType.DualSticks) {
					shootingPointer.SetActive(true);
					shootingPointerController.SetAiming();
				}
				TouchControlsVisible = true;
			} else {
				motor = null;
				shooter = null;
				targetSoldier = null;
				targetHealth = null;
				targetShadowTransform = null;

				if (playerPointer)
					playerPointer.SetActive(false);
				if (shootingPointer)
					shootingPointer.SetActive(false);

				gestureUILookDirection = null;
				gestureUIShootSoldier = null;
				gestureUIShootTarget = null;
				GestureUITargetPos = null;
				gestureUIShootTargetDir = null;
				TouchControlsVisible = false;
			}
		}
	}

	public ControlType InputControlType {
		get {
			return controlType;
		}
		// The shooting pointer is hidden on every switch. Joysticks are shown only for DualSticks,
		// and the weapon button is moved to sit left of the right stick.
		set {
            controlType = value;
			shootingPointer.SetActive(false);
            float weaponButtonXOffset = 1;  // relative offset is of value 1

            if (controlType == ControlType.DualSticks) {
                bool active = true;
                if (joystickRightGO != null)
                    joystickRightGO.SetActive(active);
                else
                    Debug.LogError("FenvizoInputController:InputControlType - dualsticks selected but no right joystic available!");
                if (joystickLeftGO != null)
                    joystickLeftGO.SetActive(active);
                else
                    Debug.LogError("FenvizoInputController:InputControlType - dualsticks selected but no left joystic available!");
                if (active && joystickRight != null) {
                    weaponButtonXOffset = (joystickRight.defaultRect.x - 10) / Screen.width;    // relative offset is of value 1
                }
            }
            else {
                if (joystickRightGO)
                    joystickRightGO.SetActive(false);
                if (joystickLeftGO)
                    joystickLeftGO.SetActive(false);
            }
            weaponButtonTr.position = new Vector3(-1 + weaponButtonXOffset, weaponButtonTr.position.y, weaponButtonTr.position.z);
		}
	}

    private ControlType controlType;
    public float battleStartSkill = 0;
	private bool touchControlsVisible = false;
	public bool TouchControlsVisible {
		get {
			return touchControlsVisible;
		}
		// In DualSticks mode this enables or disables both joysticks' GUITextures without
		// deactivating their GameObjects. The weapon button GameObject is toggled for every
		// control type.
		set {
			touchControlsVisible = value;
			if (controlType == ControlType.DualSticks) {
				if (joystickLeftGO) {
					GUITexture joystickLeftTex = joystickLeftGO.GetComponent<GUITexture>();
					joystickLeftTex.enabled = value;
				}
				if (joystickRightGO) {
					GUITexture joystickRightTex = joystickRightGO.GetComponent<GUITexture>();
					joystickRightTex.enabled = value;
				}
                autoFire = true;
			}
			weaponButtonTr.gameObject.SetActive(value);
		}
	}

	private void Awake()
	{
        // Reads the weapon button by child path, replacing whatever was assigned in the inspector.
        weaponButtonTr = transform.Find("WeaponButton");
        if (weaponButtonTr == null)
        {
            Debug.LogError("FenvizoInputController - WeaponButton not found.");
        }
        else
        {
            // The GUITextNumber under the weapon button shows the bullet count. Update writes to
            // it every frame while a soldier is controlled.
            Transform bulletsTr = transform.Find("WeaponButton/Bullets");
            if (bulletsTr == null)
            {
                Debug.LogError("FenvizoInputController - Bullets display not found under WeaponButton.");
            }
            bulletsDisplay = bulletsTr.gameObject.GetComponent<GUITextNumber>();
        }

		// The player pointer is parented under this controller and stays inactive or active
		// according to battle state. Update positions it every frame.
		if (playerPointerPrefab) {
			playerPointer = Instantiate(playerPointerPrefab);
			playerPointer.transform.parent = this.transform;
			playerPointerController = playerPointer.GetComponent<PlayerPointerController>();
		}
		
		// Later code calls SetActive on the shooting pointer and mode setters on its AimPointer in
		// every control type.
		if (shootingPointerPrefab) {
			shootingPointer = Instantiate(shootingPointerPrefab);
			shootingPointer.transform.parent = this.transform;
			shootingPointerController = shootingPointer.GetComponent<AimPointer>();
		} else {
			Debug.LogError("FenvizoInputController::Start - shooting pointer prefab is null. Won't work.");
		}

        // Joysticks are created only on touch-capable setups. Otherwise a cursor object is
        // instantiated from cursorPrefab instead.
        if (GameManager.Instance.TouchControlsAvailable()) {
            if (joystickPrefab != null)
            {
                joystickLeftGO = GameObject.Instantiate(joystickPrefab);
                GameObject.DontDestroyOnLoad(joystickLeftGO);
                joystickLeftGO.transform.parent = transform;
                joystickLeftGO.name = "Joystick Left";
                joystickLeft = joystickLeftGO.GetComponent<Joystick>();
                GUITexture joystickLeftTexture = joystickLeftGO.GetComponent<GUITexture>();

                float joystickWidth = joystickLeftTexture.pixelInset.width;
                float joystickHeight = joystickLeftTexture.pixelInset.height;
                float joystickX = joystickLeftTexture.pixelInset.x;
                float joystickY = joystickLeftTexture.pixelInset.y;
                // Insets are rescaled by the DPI read from Dir.gm divided by 198. For example, a
                // width of 99 at a DPI of 396 becomes 198.
                float dpi = Dir.gm.DPI;

                joystickWidth = ((joystickWidth / 198f) * dpi);
                joystickHeight = ((joystickHeight / 198f) * dpi);
                joystickX = ((joystickX / 198f) * dpi);
                joystickY = ((joystickY / 198f) * dpi);

                // Caps the stick at a third of the screen height. A 500 px stick on a 1080 px
                // screen (ratio 0.46) becomes 356.4 px square. The 130 px minimum is applied after
                // this cap, so on screens shorter than about 394 px the minimum wins.
                if (joystickHeight / Screen.height > 0.33f)
                {
                    joystickWidth = Screen.height * 0.33f;
                    joystickHeight = Screen.height * 0.33f;
                }
                if (joystickHeight < 130f)
                {
                    joystickWidth = 130f;
                    joystickHeight = 130f;
                }
                joystickLeftTexture.pixelInset = new Rect(joystickX, joystickY, joystickWidth, joystickHeight);

                // UpdatePosition runs after the resized inset is assigned. The stick then stays
                // inactive until InputControlType selects DualSticks.
                joystickLeft.UpdatePosition();
                joystickLeftGO.SetActive(false);

                joystickRightGO = GameObject.Instantiate(joystickPrefab);
                GameObject.DontDestroyOnLoad(joystickRightGO);
                joystickRightGO.transform.parent = transform;
                joystickRightGO.name = "Joystick Right";
                joystickRight = joystickRightGO.GetComponent<Joystick>();

                GUITexture joystickRightTexture = joystickRightGO.GetComponent<GUITexture>();

                // Mirrors the left stick to the right edge with the same size and y. With a screen
                // 1920 wide, a left x of 40 and a width of 200, the right stick starts at x 1680.
                float joystickRightX = Screen.width - joystickX - joystickWidth;
                joystickRightTexture.pixelInset = new Rect(joystickRightX, joystickY, joystickWidth, joystickHeight);

                joystickRight.UpdatePosition();
                joystickRightGO.SetActive(false);
            }

        } else {
    		if (cursorPrefab)
    			cursorObject = Instantiate(cursorPrefab).transform;
        }
		
		// Every GUITextureButton child reports selection to buttonSelectedListener. WeaponNext and
		// WeaponPrev also mirror their pressed state onto the weapon button's texture.
		weaponButton = base.gameObject.GetComponentInChildren<WeaponButton>();
		if (weaponButton == null) {
			Debug.LogError("Weapon button not found.");
		}
		
		buttons = base.gameObject.GetComponentsInChildren<GUITextureButton>();
		foreach (GUITextureButton button in buttons) {
			button.SelectedEvent += buttonSelectedListener;
			if (button.gameObject.name == "WeaponNext" || button.gameObject.name == "WeaponPrev") {
				button.PressedEvent += weaponButtonPressedListener;
				button.ReleasedEvent += weaponButtonReleasedListener;
			}
		}
	}

	private Texture swipeToMoveHelpTexture, tapToMoveHelpTexture, tapToShootEnemyTexture, tapToAimShootTexture;
	
	private void LoadHelpTextures() {
		int width = 690, height = 210;
		swipeToMoveHelpTexture = LoadResourceTexture("swipe-to-move", width, height);
		tapToMoveHelpTexture = LoadResourceTexture("tap-to-move", width, height);
		tapToShootEnemyTexture = LoadResourceTexture("tap-to-shoot-enemy", width, height);
		tapToAimShootTexture = LoadResourceTexture("tap-to-aimshoot", width, height);
	}
	
	/// <summary>
	/// Image bytes are read from a TextAsset under Resources. Texture2D.LoadImage resizes the
	/// texture to the decoded image, so width and height only set the initial allocation.
	/// </summary>
	private Texture LoadResourceTexture(string resourceFilename, int width, int height) {
		TextAsset textAsset = Resources.Load(resourceFilename) as TextAsset;
		Texture2D texture = new Texture2D(width, height, GameManager.GetResourceTextureFormat(), false);
		texture.name = "FenvizoInputController-" + resourceFilename;
		texture.LoadImage(textAsset.bytes);
		return texture;
	}
	
	// Use this for initialization
	void Start()
	{
		// The static camera field is refreshed here, in OnEnable and in BattleStart, because the
		// static projection helper reads it.
		mainCamera = Camera.main;
		mainCameraTransform = mainCamera.transform;

		// Gesture callbacks are wired only when touch controls are available. Each handler just
		// records the gesture for the next Update.
		gestureReader = base.gameObject.GetComponent<TouchScreenGestureReader>();
		if (GameManager.Instance.TouchControlsAvailable()) {
			if (gestureReader == null) {
				Debug.LogWarning("FenvizoInputController - gameobject doesn't contain gesture reader.");
			} else {
				gestureReader.RegisterMoveHandler(MoveHandler);
			    gestureReader.RegisterTapHandler(TapHandler);
                gestureReader.RegisterPressHandler(PressHandler);
                gestureReader.RegisterReleaseHandler(ReleaseHandler);
			}
		}

		// Set up the screen movement references. The screen movement reference space is
		// rotated by the desired angle on the Y axis.
		screenMovementSpace = Quaternion.Euler(0, mainCameraTransform.eulerAngles.y, 0);
		screenMovementForward = screenMovementSpace * Vector3.forward;
		screenMovementRight = screenMovementSpace * Vector3.right;
		
		// With large fonts the weapon box is grown by largeMultiplier and shifted left by its
		// extra width, so its right edge stays put. For example, a box 100 wide at x 300 with
		// multiplier 1.5 becomes 150 wide at x 250.
		if (GameManager.Instance.LargeFonts) {
			largeMultiplier = GameManager.Instance.LargeFontMultiplier;
			
			float fontSize = scale(1f);
			if (largeMultiplier >= 1.8f) {
				fontSize = scale(10f);
			} else if (largeMultiplier >= 1.5f) {
				fontSize = scale(7f);
			} else if (largeMultiplier >= 1.5f) {
				fontSize = scale(2f);
			}
			
			GUITexture weaponButtonTexture = weaponButton.GetComponent<GUITexture>();
			Rect weaponButtonRect = weaponButtonTexture.pixelInset;
			float weaponWidth = weaponButtonRect.width;
			float weaponBoxWidthDelta = largeMultiplier * weaponWidth;
			float weaponHeight = weaponButtonRect.height;
			float weaponBoxHeightDelta = largeMultiplier * weaponHeight;
			weaponButtonTexture.pixelInset = new Rect(weaponButtonRect.x - (weaponBoxWidthDelta - weaponWidth), weaponButtonRect.y, weaponBoxWidthDelta, weaponBoxHeightDelta);
			// The growth of the weapon box is used to push the previous-weapon arrow, its touch
			// area and the bullet text leftward and upward, so they stay clear of the enlarged
			// box.
			float arrowDelta = weaponBoxWidthDelta - weaponWidth, arrowHeightDelta = weaponBoxHeightDelta - weaponHeight;
			
			Transform weaponPrevArrow = weaponButton.gameObject.transform.parent.Find("WeaponPrev");
			if (weaponPrevArrow != null) {
				GUITexture weaponPrevButtonTexture = weaponPrevArrow.gameObject.GetComponent<GUITexture>();
				Rect weaponPrevButtonRect = weaponPrevButtonTexture.pixelInset;
				float weaponPrevButtonWidth = scale(weaponPrevButtonRect.width), weaponPrevButtonWidthDelta = weaponPrevButtonWidth - weaponPrevButtonRect.width;
				float weaponPrevButtonHeight = scale(weaponPrevButtonRect.height);
				// The previous arrow moves left by the box growth plus its own growth, and its y
				// rises by half its height growth. A 40 px arrow at multiplier 1.5 becomes 60 px
				// tall with y raised by 10.
				weaponPrevButtonTexture.pixelInset = new Rect(weaponPrevButtonRect.x - arrowDelta - weaponPrevButtonWidthDelta, weaponPrevButtonRect.y + (weaponPrevButtonHeight - weaponPrevButtonRect.height) / 2, weaponPrevButtonWidth, weaponPrevButtonHeight);
			} else {
				Debug.LogError("FenvizoInputController::Start - weapon prev arrow not found.");
			}
			
			Transform weaponNextArrow = weaponButton.gameObject.transform.parent.Find("WeaponNext");
			if (weaponNextArrow != null) {
				GUITexture weaponNextButtonTexture = weaponNextArrow.gameObject.GetComponent<GUITexture>();
				Rect weaponNextButtonRect = weaponNextButtonTexture.pixelInset;
				float weaponNextButtonWidth = scale(weaponNextButtonRect.width), weaponNextButtonWidthDelta = weaponNextButtonWidth - weaponNextButtonRect.width;
				float weaponNextButtonHeight = scale(weaponNextButtonRect.height);
				// The next arrow keeps its x and only grows in place, with the same half-growth
				// raise in y.
				weaponNextButtonTexture.pixelInset = new Rect(weaponNextButtonRect.x, weaponNextButtonRect.y + (weaponNextButtonHeight - weaponNextButtonRect.height) / 2, weaponNextButtonWidth, weaponNextButtonHeight);
			} else {
				Debug.LogError("FenvizoInputContorller::Start - weapon next arrow not found.");
			}
			
			Transform weaponPrevTouchArea = weaponButton.gameObject.transform.parent.Find("WeaponPrevTouchArea");
			if (weaponPrevTouchArea != null) {
				GUITexture weaponPrevTouchAreaTexture = weaponPrevTouchArea.gameObject.GetComponent<GUITexture>();
				Rect weaponPrevTouchAreaRect = weaponPrevTouchAreaTexture.pixelInset;
				float weaponPrevTouchAreaWidth = scale(weaponPrevTouchAreaRect.width), weaponPrevTouchAreaWidthDelta = weaponPrevTouchAreaWidth - weaponPrevTouchAreaRect.width;
				float weaponPrevTouchAreaHeight = scale(weaponPrevTouchAreaRect.height);
				// The previous touch area shifts by half the box growth plus its own width growth.
				// The next touch area below shifts by its own growth only.
				weaponPrevTouchAreaTexture.pixelInset = new Rect(weaponPrevTouchAreaRect.x - arrowDelta / 2 - weaponPrevTouchAreaWidthDelta, weaponPrevTouchAreaRect.y, weaponPrevTouchAreaWidth, weaponPrevTouchAreaHeight);
			} else {
				Debug.LogError("FenvizoInputController::Start - weapon prev touch area not found.");
			}
			
			Transform weaponNextTouchArea = weaponButton.gameObject.transform.parent.Find("WeaponNextTouchArea");
			if (weaponNextTouchArea != null) {
				GUITexture weaponNextTouchAreaTexture = weaponNextTouchArea.gameObject.GetComponent<GUITexture>();
				Rect weaponNextTouchAreaRect = weaponNextTouchAreaTexture.pixelInset;
				float weaponNextTouchAreaWidth = scale(weaponNextTouchAreaRect.width), weaponNextTouchAreaWidthDelta = weaponNextTouchAreaWidth - weaponNextTouchAreaRect.width;
				float weaponNextTouchAreaHeight = scale(weaponNextTouchAreaRect.height);
				weaponNextTouchAreaTexture.pixelInset = new Rect(weaponNextTouchAreaRect.x - weaponNextTouchAreaWidthDelta, weaponNextTouchAreaRect.y, weaponNextTouchAreaWidth, weaponNextTouchAreaHeight);
			} else {
				Debug.LogError("FenvizoInputController::Start - weapon next touch area not found.");
			}
			
			// Font size is truncated to an int after scaling. The text moves left by half the box
			// growth and up by the full height growth.
			bulletsDisplay.guiText.fontSize = (int)(largeMultiplier * bulletsDisplay.guiText.fontSize);
			bulletsDisplay.guiText.pixelOffset = new Vector2(bulletsDisplay.guiText.pixelOffset.x - arrowDelta / 2, bulletsDisplay.guiText.pixelOffset.y + arrowHeightDelta);
		}
	}
	
	/// <summary>
	/// Both overloads multiply by largeMultiplier, which stays 1 unless large fonts were enabled in
	/// Start. The int version truncates, so 7 at 1.5 gives 10.
	/// </summary>
	private int scale(int value) {
		return (int)(value * largeMultiplier);
	}
	
	private float scale(float value) {
		return value * largeMultiplier;
	}
	
	/// <summary>
	/// Updated by AddBattleKill to the killer whose Shooter kill count first exceeds the battle's
	/// record.
	/// </summary>
	public FenvizoSoldier highestSSKSoldier;

    /// <summary>
    /// Reset to 0 in BattleStart and raised only by AddBattleKill, which also records the matching
    /// rank text.
    /// </summary>
    public int HighestSSKLastBattle
    {
        get { return highestSSKLastBattle; }
        private set { highestSSKLastBattle = value; }
    }
	public string GetHighestSSKSoldierRank()
	{
		return highestSSKSoldierRank;
	}
    private int highestSSKLastBattle;
    private string highestSSKSoldierRank;
	
	/// <summary>
	/// UpdateNearbySoldiers runs at most every 0.2 s, and only while fire input is present.
	/// </summary>
	private float latestNearbySoldiersUpdateTime = 0.0f;
	/// <summary>
	/// Live soldiers within 20 units with an unobstructed ray from the controlled soldier.
	/// CheckForFriendsInLineOfFire reads this list.
	/// </summary>
	private List<FenvizoSoldier> nearbySoldiers = new List<FenvizoSoldier>();

    public int BattleKills
    {
        get {
            return battleKills;
        }
        set {
            battleKills = value;
        }
    }
    private int battleKills = 0;

	public int BattleDeaths {
		get { return battleDeaths; }
		set { battleDeaths = value; }
	}
	private int battleDeaths = 0;
	
	/// <summary>
	/// Friend indicators are drawn before enemy indicators, so enemies appear on top. The
	/// dual-stick backgrounds are drawn only while touch controls are visible.
	/// </summary>
	private void OnGUI() {
		GameManager gm = GameManager.Instance;
		CampaignManager cm = CampaignManager.Instance;
		
		DrawClosestSoldierVisualizations(closestFriendVisualizations, false);
		DrawClosestSoldierVisualizations(closestEnemyVisualizations, true);
		
	    if (controlType == ControlType.DualSticks && joysticBackgroundTexture != null && touchControlsVisible) {
		    Color c = GUI.color;
	        Rect textureGuiRect = joystickRight.defaultRect;
	        // Joystick rects use a bottom-up y, while GUI drawing uses top-down. A rect at y 40
	        // with height 200 on a 1080 px screen is drawn at y 840.
	        textureGuiRect.y = Screen.height - textureGuiRect.y - textureGuiRect.height;
	        // The right stick gets a red tint and the left a white one, both at 0.15 alpha.
	        // GUI.color is restored afterwards so later GUI drawing is unaffected.
	        GUI.color = new Color(1, 0, 0, 0.15f);
	        GUI.DrawTexture(textureGuiRect, joysticBackgroundTexture);
	        textureGuiRect = joystickLeft.defaultRect;
	        textureGuiRect.y = Screen.height - textureGuiRect.y - textureGuiRect.height;
	        GUI.color = new Color(1, 1, 1, 0.15f);
	        GUI.DrawTexture(textureGuiRect, joysticBackgroundTexture);
	        GUI.color = c;
	    }
	}
	
	/// <summary>
	/// Asks the army to assign the pending soldier and sets the take time to now. Update then
	/// performs the takeover on a later frame once Time.time exceeds it.
	/// </summary>
	public void TakeNextTarget()
	{
		if (NextTargetSoldier)
		{
			nextTargetTakeTime = Time.time;
			NextTargetSoldier.army.AssignPlayersSoldier(NextTargetSoldier);
		}
	}

	// visualization of soldiers that are close (|not directly visible|)
	public float nearSoldierTexMaxScaleFactor = 2;
	/// <summary>
	/// Opacity at zero distance is nearSoldierMaxOpacity, reduced linearly to nearSoldierMaxOpacity
	/// minus nearSoldierDistOpacityReduction at the 60-unit cap.
	/// </summary>
	public float nearSoldierMaxOpacity = 0.9f;
	public float nearSoldierDistOpacityReduction = 0.65f;
	public Texture enemyVisualizationTex;
	/// <summary>
	/// Keyed by soldier and filled by UpdateClosestEnemyVisualizations. OnGUI draws every entry,
	/// including entries that are still fading out.
	/// </summary>
	private Dictionary<FenvizoSoldier, ClosestSoldierVisualizationInfo> closestEnemyVisualizations = new Dictionary<FenvizoSoldier, ClosestSoldierVisualizationInfo>();
	/// <summary>
	/// Stamped on each coroutine loop. Update starts a new coroutine when the stamp is more than
	/// 0.5 s old, and the new coroutine clears the dictionary first.
	/// </summary>
	private float lastEnemyVisualizationUpdateTime = 0;
	
	private Dictionary<FenvizoSoldier, ClosestSoldierVisualizationInfo> closestFriendVisualizations = new Dictionary<FenvizoSoldier, ClosestSoldierVisualizationInfo>();
	private float lastFriendVisualizationUpdateTime = 0;
	
	/// <summary>
	/// Each entry fades in over 0.3 s after activation and out over 0.3 s after inactivation, with
	/// the smaller value winning. An entry activated 0.15 s ago but inactivated 0.1 s ago gets
	/// min(0.5, 0.667) = 0.5.
	/// </summary>
	private void DrawClosestSoldierVisualizations(Dictionary<FenvizoSoldier, ClosestSoldierVisualizationInfo> visualizations, bool areEnemies) {
		Color prevColor = GUI.color;

		foreach (ClosestSoldierVisualizationInfo info in visualizations.Values) {
			// calculate visualization opacity
			float opacity = (Time.time - info.activatedTime) / 0.3f;
			if (info.inactivatedTime > 0) {
				opacity = Mathf.Min(opacity, (info.inactivatedTime + 0.3f - Time.time) / 0.3f);
			}
			if (opacity < 0) {
				opacity = 0;
			} else if (opacity > 1) {
				opacity = 1;
			}
			
			// calculate opacity and texture scale according to the distance
			float maxSqDistance = 60 * 60; // after that dist effect is disabled
			// Squared distance is compared with 60² = 3600. A soldier 30 units away gives 900 /
			// 3600 = 0.25.
			float distanceFactor = Mathf.Min((info.distanceSq / maxSqDistance), 1.0f);
			
			Vector2 visualizationScreenPos = info.visualizationScreenPos;
			// Screen positions come from WorldToScreenPoint, which is bottom-up, so y is flipped
			// for GUI drawing.
			visualizationScreenPos.y = Screen.height - visualizationScreenPos.y;
			
			// With the default factor 2, a distance factor of 0.25 gives (1 + 0.5) × 50 = 75 px.
			// The size tops out at 150 px from 60 units on. Opacity at 0.25 is then multiplied by
			// 0.9 - 0.25 × 0.65 = 0.7375.
			int visualizationSize = (int)((1.0f + nearSoldierTexMaxScaleFactor * distanceFactor) * 50);

			// calculate the opacity for each soldier indicator (higher distance -> lower opacity)
			opacity *= nearSoldierMaxOpacity - (distanceFactor * nearSoldierDistOpacityReduction);
			
			if (areEnemies) {
				GUI.color = new Color(0.9f, 0.0f, 0.0f, opacity);
			} else {
				// Friend indicators use a blue tint and a further 0.55 alpha factor, so they read
				// weaker than enemy indicators.
				GUI.color = new Color(0.1f, 0.6f, 0.9f, opacity * 0.55f);
			}
			
			// draw texture at the calculated position
			GUI.DrawTexture(new Rect(visualizationScreenPos.x - visualizationSize / 2, visualizationScreenPos.y - visualizationSize / 2, visualizationSize, visualizationSize), enemyVisualizationTex);
		}
		// The texture is centred on the computed edge point, and GUI.color is then restored.
		GUI.color = prevColor;
	}
	
	private WeaponButton weaponButton;

	public void UpdateWeaponButton()
	{
		weaponButton.UpdateWeapon();
	}

	private GUITextureButton[] buttons;
	/// <summary>
	/// Fetched in BattleStart. GetGUITextureButton hit-tests through it, so button handling needs
	/// BattleStart to have run.
	/// </summary>
	private GUILayer guiLayer;
	/// <summary>
	/// Reset at the start of each Update and set when a touch or the mouse is over a GUI texture
	/// button. The gesture readers and target locking read it so that taps on buttons do not also
	/// aim, move or change the look direction.
	/// </summary>
	private bool buttonPressed = false;

	public void OnEnable() {
		mainCamera = Camera.main;
		enableTime = Time.time;
	}

	public ControlType GetControlTypeForSaving() {
		return controlType;
	}
	
	void OnApplicationFocus(bool focusStatus)
	{
	}

	private GUITextNumber bulletsDisplay;

	public void BattleStart()
	{
		// Per-battle reset. It has to run after Target is assigned, because the movement plane is
		// built from that soldier.
		mainCamera = Camera.main;
		
		if (targetSoldier)
		{
			// The plane's normal is the soldier's up vector, and it passes cursorPlaneHeight above
			// the soldier. It is not rebuilt when control passes to another soldier.
			playerMovementPlane = new Plane(targetSoldier.transform.up, targetSoldier.transform.position + targetSoldier.transform.up * cursorPlaneHeight);
		}
		
		if (playerPointer)
			playerPointer.SetActive(true);
		
        // The shooting pointer starts hidden. Each control path activates it on its own terms.
        shootingPointer.SetActive(false);
		
		if (motor)
			motor.movementDirection = Vector3.zero;
	
		BattleKills = 0;
		battleDeaths = 0;
		battleStartSkill = 0;
		if (targetSoldier != null) {
			// Records the soldier's skill at battle start, or 0 when there is no soldier.
			battleStartSkill = targetSoldier.GetSkill();
		}

        gestureUIAimingMode = AimMode.Off;

        gestureUILookDirection = null;
        gestureUIShootSoldier = null;
        gestureUIShootTarget = null;
        GestureUITargetPos = null;
        gestureUIShootTargetDir = null;
        gestureUILastLookChangeTime = -1.0f;
        lastTap = null;
        lastMove = null;
		
		guiLayer = Camera.main.GetComponent<GUILayer>();

		// Random.Range with int arguments excludes the maximum, so the first screenshot is
		// scheduled 12 to 19 whole seconds in.
		if (GameManager.Instance.autoBattleScreenshots) {
			nextScreenshotTime = Time.time + UnityEngine.Random.Range(12, 20);
		}

		// show controls selection on the first battle
        if (!GameManager.Instance.IsBattleDone() && Time.timeScale >= 1 && Dir.Player.battlesTotal == 0) {
			Dir.gm.Invoke("ShowControlsSelectMenu", 1.0f);
		}
		
		HighestSSKLastBattle = 0;
		highestSSKSoldierRank = string.Empty;

		walkPlob = Instantiate(walkPlobPrefab);
		WalkPlobController walkPlobController = walkPlob.GetComponent<WalkPlobController>();
		if (walkPlobController != null) {
			walkPlobController.Init();
		}
	}

    /// <summary>
    /// Also pushes the value to the current motor, so a change takes effect without reassigning
    /// Target.
    /// </summary>
    public bool MouseTurn {
        get {
            return mouseTurn;
        }
        set {
            mouseTurn = value;
            if (motor != null)
                motor.adjustFacingDirection = mouseTurn;
        }
    }

	/// <summary>
	/// Created in Awake only when touch controls are unavailable.
	/// </summary>
	Transform cursorObject;
	public float camMoveMultiplier = 20;

	void Update() {
        // Escape opens the in-game menu only when Dir.mm.IsAnyMenuActive() returns false. This
        // check runs even while paused.
        if (!Dir.mm.IsAnyMenuActive() && Input.GetKeyDown(KeyCode.Escape)) {
            GameManager.Instance.ShowInGameMenu();
        }

        if (Time.timeScale == 0)
        {
            // paused battle -> do not update controls
            // otherwise updating vars such as battle kills will result in inconsistent state after battle has been resumed
            return;
        }

        // Each visualization coroutine re-stamps its time every 0.03 s. A stamp older than 0.5 s
        // means the loop has ended, so a new one is started.
        if (Time.time - lastEnemyVisualizationUpdateTime > 0.5f) {
			StartCoroutine(UpdateClosestEnemyVisualizations());
		}
		if (Time.time - lastFriendVisualizationUpdateTime > 0.5f) {
			StartCoroutine(UpdateClosestFriendVisualizations());
		}

		// Health is rounded up and floored at 0. For example, 12.2 shows as 13 and -3.5 shows as
		// 0. The pointer is updated only when the shown value changes.
		if (targetHealth) {
			int health = (int)Mathf.Ceil(targetHealth.health);
			if (health < 0) health = 0;
			if (playerPointerController.GetHealth() != health) {
				playerPointerController.SetHealth(health, (int)targetHealth.maxHealth);
			}
		}

		// No motor means no soldier is under control, so input is not processed.
		if (motor == null) return;

		float horizontalInput = 0;
		float verticalInput = 0;
		float fireInput = 0;
		float strafeInput = 0;
		buttonPressed = false;
		
		// Touch button resolution. A finished touch over a pressed button selects it and stops the
		// scan. A new, unmoved touch over an unpressed button presses it and releases every other
		// pressed touchable button. Any touch over a button marks buttonPressed.
		if (GameManager.Instance.TouchControlsAvailable()) {
			GUITextureButton pressedButton = null;
			int pressedButtonUseType = 0;
			foreach (int fingerID in touches.Keys) {
				GestureInfo touch = touches[fingerID];
				GUITextureButton button = GetGUITextureButton(touch.lastTouch.position);
				if (touch.endTime != null) {
					if (button && button.IsPressed()) {
						pressedButton = button;
						pressedButtonUseType = 1;
						buttonPressed = true;
						break;
					}
				} else {
					if (touch.moveCount == 0 && button && !button.IsPressed()) {
						pressedButtonUseType = 2;
						pressedButton = button;
						buttonPressed = true;
						
						foreach (GUITextureButton btn in buttons) {
							if (btn.isToucheable && btn.IsPressed() && btn != button) {
								btn.SetPressed(false);
							}
						}
					}
				}
				if (button)
					buttonPressed = true;
			}
			// Touches are cleared after the scan, so a finger's gesture is looked at only in the
			// frame after it was reported.
			touches.Clear();
			
			if (controlType == ControlType.GestureUI || controlType == ControlType.Easy) {
				if (controlType == ControlType.GestureUI)
					ReadGestureUIInput(out horizontalInput, out verticalInput);
				if (controlType == ControlType.Easy)
					ReadEasyUIInput(out horizontalInput, out verticalInput);

                // In Shooting mode, fire continues as long as either a locked enemy or a free aim
                // direction exists.
                if (gestureUIShootTarget != null || gestureUIShootTargetDir != null) {
                    if (gestureUIAimingMode == AimMode.Shooting)
                        fireInput = 1;
                }
				
                // Look-direction timeout. With the default of 3 s, a tap at t = 10 is forgotten
                // after t = 13, taking the pointer and aim direction with it, unless an enemy is
                // locked or Shooting is active.
                if (gestureUILookDirection != null && gestureUILastLookChangeTime + gestureUIKeepLookDirection < Time.time && gestureUIShootTarget == null && gestureUIAimingMode != AimMode.Shooting) {
                    gestureUILookDirection = null;
                    shootingPointer.SetActive(false);
                    gestureUIShootTargetDir = null;
				}
            }

            // The button action is applied after the gesture readers have run, so they saw
            // buttonPressed for the same touch.
            if (buttonPressed && pressedButton != null) {
                if (pressedButtonUseType == 1) {
                    pressedButton.SetSelected();
                } else if (pressedButtonUseType == 2) {
                    pressedButton.SetPressed(true);
                }
            }
		}
		
		float x = 0.0f;
		float y = 0.0f;
		if (controlType == ControlType.DualSticks) {
			// The left stick is normalized, so any tilt gives full-speed movement in that
			// direction. A centred stick stays zero.
			Vector2 joystickLeftInput = joystickLeft.position.normalized;
			horizontalInput = joystickLeftInput.x;
			verticalInput = joystickLeftInput.y;
			
			x = joystickRight.position.x;
			y = joystickRight.position.y;
			
			// Fire triggers when the right stick's squared length is at least 0.9, that is, a
			// length of about 0.949. For example, (0.7, 0.7) gives 0.98 and fires, while (0.6,
			// 0.6) gives 0.72 and does not.
			float squaredJoystickRightVectorLength = Mathf.Pow(x, 2) + Mathf.Pow(y, 2);
			fireInput = squaredJoystickRightVectorLength >= 0.9f ? 1.0f : 0.0f;

            if (targetSoldier != null) {
                // The enemy map is refreshed on an interval, but the target choice runs every
                // frame against the cached map.
                if (Time.time - lastNearbyEnemiesUpdateTime > nearbyEnemiesUpdateInterval) {
                    UpdateNearbyEnemies();
                }
                UpdateDualsticksTargetEnemy(x, y);
            }

            // Without fire, the pointer shows locked or aiming depending on whether a target is
            // chosen. Firing without a target shows shooting.
            if (fireInput == 0) {
                if (dualsticksTargetEnemy == null) {
                    shootingPointerController.SetAiming();
                } else {
                    shootingPointerController.SetTargetLocked();
                }
            } else {
                if (dualsticksTargetEnemy == null) {
                    shootingPointerController.SetShooting();
                }
            }

			strafeInput = 0;
		}
		
		if (GameManager.Instance.KeyboardControlsAvailable()) {
			if (controlType == ControlType.KeyboardMouse) {
				if (!shootingPointer.activeInHierarchy)
					shootingPointer.SetActive(true);
			}

			// Mouse release over a pressed button selects it. While the mouse is held, a button is
			// pressed on the down frame and every other pressed touchable button is released.
			if (Input.GetMouseButtonUp(0)) {
				GUITextureButton button = GetGUITextureButton(Input.mousePosition);
				if (button && button.IsPressed()) {
					button.SetSelected();
				}
			} else if (Input.GetMouseButton(0)) {
				GUITextureButton button = GetGUITextureButton(Input.mousePosition);
				
				if (Input.GetMouseButtonDown(0)) {
					if (button && !button.IsPressed()) {
						button.SetPressed(true);
					}
				}
				
				foreach (GUITextureButton btn in buttons) {
					if (btn.isToucheable && btn != button && btn.IsPressed()) {
						btn.SetPressed(false);
					}
				}
				if (button && button.IsPressed()) {
					buttonPressed = true;
				}
			}
			
			if (controlType == ControlType.KeyboardMouse) {
				horizontalInput = Input.GetAxis("Horizontal");
				verticalInput = Input.GetAxis("Vertical");
				
				// "Weapons" doesn't trigger when mouse is over one of the buttons. "Fire" only works when not pressing button.
				if (GUIUtility.hotControl == 0 && !buttonPressed && !Dir.es.IsPointerOverGameObject()) {
					// Fire1 and Fire2 are read only in KeyboardMouse mode, and then only when no
					// GUI control is hot and the pointer is not over a button or a GameObject
					// reported by Dir.es.
					fireInput = Input.GetAxis("Fire1");
					strafeInput = Input.GetAxis("Fire2");
				}
			}
			if (fireInput == 0 && Input.GetKey(KeyCode.Space)) { // shooting by space ok in gesture UI and keyboard-mouse controls
				fireInput = 1;
			}
		}

		// The numeric ammo readout is blanked while the soldier is dead or a replacement soldier
		// is pending.
		if (targetSoldier && bulletsDisplay) {
			if ((NextTargetSoldier == null) && (!targetSoldier.IsDead())) {
				bulletsDisplay.Number = targetSoldier.GetWeaponBullets();
			} else {
				bulletsDisplay.SetText(string.Empty);
			}
			
			float reloadCompletionPercentage = targetSoldier.GetWeaponReloadingCompletionPercentage();
			
			if (targetSoldier.IsDead()) {
				playerPointerController.SetBulletsInMagazine(0, 10);
			} else if (reloadCompletionPercentage > 0) {
				playerPointerController.SetReloading(reloadCompletionPercentage);
			} else {
				int magazineSize = targetSoldier.GetWeaponMagazineSize();
				int bulletsInMagazine = 0;
				// For single-round magazines, total bullets are shown against refill magazines.
				// For example, 3 bullets with 5 refills is shown as 3 of 5.
				if (magazineSize == 1) {
					bulletsInMagazine = targetSoldier.GetWeaponBullets();
					magazineSize = targetSoldier.GetWeaponRefillMagazines();
				} else {
					bulletsInMagazine = targetSoldier.GetBulletsInMagazine();
				}
				playerPointerController.SetBulletsInMagazine(bulletsInMagazine, magazineSize);
			}
		}

		// Death handling. The dead soldier is followed for deadSoldierFollowTime seconds (1.5 by
		// default). After that, pointers and dual-stick controls are hidden and a replacement is
		// chosen or taken over.
		if (targetSoldier.IsDead()) {
			if (weaponButton.Visible) {
				weaponButton.Visible = false;
				bulletsDisplay.SetText(string.Empty);
			}

            if (Time.time - targetSoldier.DeathTime() > deadSoldierFollowTime) {
				if (playerPointer.activeInHierarchy && NextTargetSoldier == null) {
					playerPointer.SetActive(false);
				}
				if (shootingPointer.activeInHierarchy) {
					shootingPointer.SetActive(false);
				}
				
				if (InputControlType == ControlType.DualSticks) {
					if (TouchControlsVisible) {
						TouchControlsVisible = false;
					}
				}
				
                gestureUIShootTargetDir = null;
				
				if (NextTargetSoldier) {
					if (NextTargetSoldier.IsDead()) {
						NextTargetSoldier = null;
					}
					// `Time.time > nextTargetTakeTime` makes such that after player chooses to take the next soldier he/she won't change the control when the next soldier is doing its spawn animation
					else if (Time.time > nextTargetTakeTime) {
						// some soldier taken over
						Target = NextTargetSoldier;
						// Once the player takes over, the new soldier's AI controller is disabled
						// and any shooting it started is stopped, so only player input drives it.
						targetSoldier.gameObject.GetComponent<SoldierAIController>().enabled = false;
						targetSoldier.Shooter.StopShooting();
                        NextTargetSoldier = null;
					}
				} else if (NextTargetSoldier = targetSoldier.army.GetBestSoldier(true)) {
					// The branch is reached only when GetBestSoldier(true), assigned in the
					// condition, returned a live Unity object. The pointer and camera then follow
					// the candidate, while the 6000 s take time keeps control from switching until
					// TakeNextTarget.
					targetShadowTransform = NextTargetSoldier.transform.Find("Blob");
					nextTargetTakeTime = Time.time + 6000f;
					playerPointer.SetActive(true);
					ElriNex.Singleton<CameraController>.Instance.Target = NextTargetSoldier.transform;
				}
			}
		}
		
		// The pointer sits 10 units from the camera along the ray through a point 1 unit above the
		// Blob. This keeps it at a fixed depth in front of the camera. Its circle spins at 50° per
		// second.
		if (playerPointer)
		{
			Vector3 shadowPos = targetShadowTransform.position;
            shadowPos.y += 1.0f;
			Vector2 shadowScreenPos = mainCamera.WorldToScreenPoint(shadowPos);
			
			Ray ray = mainCamera.ScreenPointToRay(shadowScreenPos);
			Vector3 rayPoint = ray.GetPoint(10f);
			
			playerPointer.transform.position = rayPoint;
            playerPointerController.SetCircleRotation(new Vector3(0, Time.deltaTime * 50, 0) );
		}

		// While Dir.al's y is below 10000, it follows the soldier or, after death, the camera. The
		// dead case returns early, which skips aiming, firing and movement.
		if (Dir.al.transform.position.y < 10000) {
			if (targetSoldier.IsDead()) {
				Dir.al.transform.position = mainCamera.transform.position;
				Dir.al.transform.rotation = mainCamera.transform.rotation;
				return;
			} else {
				Dir.al.transform.position = targetSoldier.transform.position;
				Dir.al.transform.rotation = mainCamera.transform.rotation;
			}
		}
		
		// For a locked gesture target, the aim offset is recomputed every frame from the enemy's
		// live position before the pointer is placed.
		if (controlType == ControlType.GestureUI || controlType == ControlType.Easy) {
            if (gestureUIShootSoldier != null && gestureUIShootTarget != null) {
                gestureUIShootTargetDir = gestureUIShootTarget.transform.position - targetSoldier.transform.position;
                triggerAutoShootingOnTarget();
            }

            if (gestureUIShootTargetDir != null) {
                SetShootingPointerGestureUI();
			}
		} else if (controlType == ControlType.DualSticks) {
			SetShootingPointerDualSticks(x, y);
		} else if (controlType == ControlType.KeyboardMouse) {
			SetShootingPointerMouse();
		}

		// A fainted soldier stops shooting and drops back to Aiming. Returning here skips movement
		// and facing for the frame.
		if (targetSoldier.IsFainted()) {
			shootingPointer.SetActive(false);
			shooter.StopShooting();
            gestureUIAimingMode = AimMode.Aiming;
            shootingPointerController.SetAiming();
			return;
		}

		// Before firing, nearby soldiers are refreshed at most every 0.2 s. Fire is cancelled
		// whenever a friend is nearer in the line of fire than any enemy.
		if (fireInput != 0)
		{
			if (Time.time > latestNearbySoldiersUpdateTime + 0.2f) {
				UpdateNearbySoldiers();
			}
			if (CheckForFriendsInLineOfFire()) {
				fireInput = 0;
			}
		}

		// StartShooting and StopShooting are called only when the desired state differs from the
		// shooter's current state.
		bool shouldFire = fireInput != 0;
		if (shooter != null && shooter.IsShooting() != shouldFire) {
			if (shouldFire) {
                shooter.StartShooting();
				shootingPointerController.SetShooting();
			} else {
                shooter.StopShooting();
                if (gestureUIShootTarget != null) {
                    shootingPointerController.SetTargetLocked();
                } else { 
				    shootingPointerController.SetAiming();
                }
			}
		}

		// Gesture movement heads straight for GestureUITargetPos across the ground plane at unit
		// speed. It stops once the 3D squared distance drops below 1.
		if (controlType == ControlType.GestureUI || controlType == ControlType.Easy) {
			if (GestureUITargetPos == null ||
				(targetSoldier.transform.position - GestureUITargetPos.Value).sqrMagnitude < 1) {
				GestureUITargetPos = null;
				motor.movementDirection = Vector3.zero;
			} else {
				Vector3 moveDir = GestureUITargetPos.Value - targetSoldier.transform.position;
				moveDir.y = 0;
				moveDir = moveDir.normalized;
				motor.movementDirection = moveDir;
			}
		} else if (controlType == ControlType.DualSticks) {
			// Input longer than 1 is normalized, so diagonals are no faster than straight moves.
			Vector3 movement = new Vector3(horizontalInput, 0, verticalInput);
			if (movement.sqrMagnitude > 1) {
				movement = movement.normalized;
			}
			motor.movementDirection = movement;
		} else if (controlType == ControlType.KeyboardMouse) {
			Vector3 movement;
			if (!mouseTurn) {
				// Tank mode: horizontal input turns the soldier 3° per frame per unit of input
				// unless Fire2 is held. Sideways movement comes from horizontal × Fire2 × 0.9, so
				// the soldier strafes only while Fire2 is held.
				if (horizontalInput != 0 && strafeInput == 0) {
					targetSoldier.transform.Rotate(0, horizontalInput * 3, 0);
				}
				movement = new Vector3(horizontalInput * strafeInput * 0.9f, 0, verticalInput);
			} else {
				movement = new Vector3(horizontalInput, 0, verticalInput);
			}
			// For example, horizontal 1, Fire2 1 and vertical 1 give (0.9, 0, 1). Its squared
			// length of 1.81 triggers normalization to about (0.669, 0, 0.743) before the vector
			// is turned into the soldier's local frame.
			if (movement.sqrMagnitude > 1) {
				movement = movement.normalized;
			}
			if (mouseTurn) {
				motor.movementDirection = movement;
			} else {
				Vector3 localMovementDirection = targetSoldier.transform.TransformDirection(movement);
				motor.movementDirection = localMovementDirection;
			}
		}
		
		if (controlType == ControlType.GestureUI || controlType == ControlType.Easy) {
            if (targetSoldier != null) {
                if (gestureUIShootTarget != null) {
                    // When the locked enemy dies or faints, the best enemy in front of the soldier
                    // becomes the new lock and the pointer slides over to it. If there is none,
                    // the soldier keeps looking toward the old target's position, and the lock is
                    // cleared below.
                    if (gestureUIShootSoldier.IsDead() || gestureUIShootSoldier.IsFainted()) {
                        // find another soldier to shoot at
						if (targetSoldier != null) {
							UpdateNearbyEnemies();
							FenvizoSoldier bestTarget = GetBestTargetEnemy(targetSoldier.transform.forward, null, nearbyEnemies);
							if (bestTarget != null) {
								// smooth animate target shooting direction and point shoot target towards this new target
								gestureUIShootTargetDirAnimateFrom = gestureUIShootTarget.transform.position;
								gestureUIShootTargetDirAnimateTime = Time.time;
								gestureUIShootSoldier = bestTarget;
								gestureUIShootTarget = bestTarget.gameObject;
							} else {
                                gestureUILookDirection = gestureUIShootTarget.transform.position - targetSoldier.transform.position;
                                gestureUIShootTargetDir = gestureUIShootTarget.transform.position - targetSoldier.transform.position;
                                gestureUILastLookChangeTime = Time.time;
							}
						}
                        if (gestureUIShootSoldier.IsDead() || gestureUIShootSoldier.IsFainted()) {
                            gestureUIShootTarget = null;
                            gestureUIShootSoldier = null;
                            gestureUIAimingMode = AimMode.Aiming;
                            shootingPointerController.SetAiming();
                        }
					} else {
						// The soldier faces the target minus half its own velocity direction. A
						// target at (0, 0, 10) while moving with velocity (3, 0, 0) gives a facing
						// of (-0.5, 0, 10).
						Vector3 targetDir = gestureUIShootTarget.transform.position - targetSoldier.transform.position;
						Vector3 targetVel = Vector3.zero;
						if (targetSoldier.GetComponent<Rigidbody>() != null) {
							targetVel = targetSoldier.GetComponent<Rigidbody>().velocity;
						}
						
						// compensate the player's own movement direction
						targetSoldier.GetComponent<MovementMotor>().facingDirection = targetDir - (0.5f * targetVel.normalized);
					}
				} else if (gestureUILookDirection != null) {
                    targetSoldier.GetComponent<MovementMotor>().facingDirection = gestureUILookDirection.Value;
				} else {
					// With neither a lock nor a look direction, the soldier faces where it is
					// walking.
					targetSoldier.GetComponent<MovementMotor>().facingDirection = targetSoldier.GetComponent<MovementMotor>().movementDirection;
				}
			}
		} else if (controlType == ControlType.DualSticks) {
			if (targetSoldier != null) {
				if (dualsticksTargetEnemy == null) {
					// With no enemy chosen, the right stick sets the facing directly in
					// camera-relative ground space.
					targetSoldier.GetComponent<MovementMotor>().facingDirection = x * screenMovementRight + y * screenMovementForward;
				} else {
					// Same half-velocity compensation as in gesture mode, applied to the chosen
					// dual-stick target.
					Vector3 targetDir = dualsticksTargetEnemy.transform.position - targetSoldier.transform.position;
					Vector3 targetVel = Vector3.zero;
					if (targetSoldier.GetComponent<Rigidbody>() != null) {
						targetVel = targetSoldier.GetComponent<Rigidbody>().velocity;
					}
					
					// compensate the player's own movement direction
					targetSoldier.GetComponent<MovementMotor>().facingDirection = targetDir - (0.5f * targetVel.normalized);
				}
			}
		}
		
		if (controlType == ControlType.KeyboardMouse && mouseTurn) {
			Vector3 mousePos = Input.mousePosition;
			// The mouse is projected onto the movement plane and the facing is flattened to
			// horizontal.
			Vector3 mouseToPlanePos = ScreenPointToWorldPointOnPlane(mousePos, playerMovementPlane, mainCamera);
			targetSoldier.GetComponent<MovementMotor>().facingDirection = mouseToPlanePos - targetSoldier.transform.position;
			targetSoldier.GetComponent<MovementMotor>().facingDirection.y = 0;
			
			// In mouse-turn mode, Fire2 switches to the next weapon once each time its value
			// changes to a new non-zero value.
			if (strafeInput != 0 && strafeInput != strafing) {
				targetSoldier.SelectNextWeapon(false);
			}
			strafing = strafeInput;
		}
		
		// Screenshots are skipped while a replacement soldier is pending at normal speed. The next
		// attempt is then scheduled 10 to 24 whole seconds later.
		if (nextScreenshotTime > 0 && Time.time > nextScreenshotTime && GameManager.Instance.autoBattleScreenshots) {
			if (NextTargetSoldier && Time.timeScale <= 1.0f) {
				// soldier is changing, do not photo yet
			} else {
				if (Share.Instance.BattleScreenshotsLeft()) {
					Share.Instance.CaptureBattleScreenshot(null);
				} else {
					nextScreenshotTime = -1;
				}
			}
			nextScreenshotTime = Time.time + UnityEngine.Random.Range(10, 25);
		}
	}
	
	private string FormatSkillHeading(FenvizoSoldier soldier) {
		// Builds "description: N kills" and wraps it in one pair of asterisks per skill level,
		// with spaces inside the first pair. At level 2, "Rank: 3 kills" becomes "** Rank: 3 kills
		// **". Level 0 leaves it unwrapped.
		if (soldier == null) {
			return string.Empty;
		}
		Shooter soldierShooter = soldier.gameObject.GetComponent<Shooter>();
		string skillDescription = GameManager.Instance.GetSkillDescription(soldier.GetSkill()) + ": " + soldierShooter.kills + " kills";
        for (int skillLevelNumber = GameManager.Instance.GetSkillLevelNumber(soldier.GetSkill()), i = 0; i < skillLevelNumber; ++i) {
            if (i == 0) {
                skillDescription = " " + skillDescription + " ";
            }
			skillDescription = "*" + skillDescription + "*";
		}
		return skillDescription;
	}
	
	/**
	 * Sets the shooting pointer (enemy target indicator, visualization of shooting direction) position according to mouse position.
	 */
	private void SetShootingPointerMouse() {
		// The pointer is placed where the mouse ray meets the movement plane, with no height lift.
		Vector2 mousePosition = Input.mousePosition;
		
		Vector3 targetPos = ScreenPointToWorldPointOnPlane(mousePosition, playerMovementPlane, mainCamera);
		shootingPointer.transform.position = targetPos;
	}

    /**
	 * Sets the shooting pointer (enemy target indicator, visualization of shooting direction) position according to gesture ui.
	 */
    private void SetShootingPointerGestureUI() {
        // The pointer is placed at the soldier's position plus the aim offset, lifted 0.3. After
        // an aim change it slides from the stored start point. With the default 0.1 s duration,
        // 0.05 s in puts it halfway.
        Vector3 shootingPointerPos = gestureUIShootTargetDir.Value + targetSoldier.transform.position;

        shootingPointerPos.y += 0.3f;

        if (gestureUIShootTargetDirAnimateTime >= 0) {
            if (gestureUIShootTargetDirAnimateFrom != null) {
                if (Time.time - gestureUIShootTargetAnimateDuration <= gestureUIShootTargetDirAnimateTime) {
                    float animProgressRatio = (Time.time - gestureUIShootTargetDirAnimateTime) / gestureUIShootTargetAnimateDuration;
                    shootingPointerPos = Vector3.Lerp(gestureUIShootTargetDirAnimateFrom.Value, shootingPointerPos, animProgressRatio);
                } else {
                    gestureUIShootTargetDirAnimateTime = -1.0f;
                }
            }
        }

        shootingPointer.transform.position = shootingPointerPos;
    }

	/**
	 * Sets the shooting pointer (enemy target indicator, visualization of shooting direction) position according to dual sticks.
	 */
	private void SetShootingPointerDualSticks(float rightJoystickX, float rightJoystickY) {
		// The pointer is hidden for a missing, dead or fainted soldier. Otherwise it marks the
		// chosen enemy, or a point 15 units ahead of the soldier.
		if (targetSoldier == null || targetSoldier.IsDead() || targetSoldier.IsFainted()) {
			shootingPointer.SetActive(false);
			return;
		}
		shootingPointer.SetActive(true);

		Vector3 shootingPointerPos;
        if (dualsticksTargetEnemy != null) {
            shootingPointerPos = dualsticksTargetEnemy.transform.position;
        } else {
			shootingPointerPos = 15 * targetSoldier.transform.forward + targetSoldier.transform.position;
		}
		shootingPointerPos.y += 0.3f;
        
        // After a target change, the pointer slides from dsOldShootingPointerPos over
        // dualsticksShootpointerAnimateDuration seconds. -1 marks the slide as done.
        if (dualsticksTargetEnemyChangeTime > 0) {
            if (Time.time - dualsticksTargetEnemyChangeTime < dualsticksShootpointerAnimateDuration) {
                float value = (Time.time - dualsticksTargetEnemyChangeTime) / dualsticksShootpointerAnimateDuration;
                shootingPointerPos = Vector3.Lerp(dsOldShootingPointerPos, shootingPointerPos, value);
            } else {
                dualsticksTargetEnemyChangeTime = -1.0f;
            }
        }
		
		shootingPointer.transform.position = shootingPointerPos;
	}
	
	/// <summary>
	/// For a live soldier the returned axes stay 0, and the effects appear in aim state and
	/// GestureUITargetPos. Only the dead-soldier path derives axes from the last move.
	/// </summary>
	private void ReadGestureUIInput(out float horizontalInput, out float verticalInput) {
		horizontalInput = 0;
		verticalInput = 0;

		if (targetSoldier != null && !targetSoldier.IsDead()) {
            // Dragging the aim: a move whose first step starts within 2 units of the aim point is
            // captured. While it continues, the aim follows the finger and any lock is cleared.
            // When the finger lifts, locking is tried at the release point. Clearing lastMove
            // keeps the drag from also walking.
            if (lastMove != null && gestureUIShootTargetDir != null) {
                if (gestureUIAimingMode == AimMode.Shooting || gestureUIAimingMode == AimMode.Aiming) {
                    Vector2 terrainMapScreenPosition = lastMove.lastTouch.position;
                    Vector3 terrainMapWorldPosition = ScreenPointToWorldPointOnPlane(terrainMapScreenPosition, playerMovementPlane, mainCamera);
                    Vector3 gestureWorldPosition = targetSoldier.transform.position + gestureUIShootTargetDir.Value;
                    float dist = Vector3.Distance(terrainMapWorldPosition, gestureWorldPosition);
                    if (dist < 2.0f && lastMove.moveCount == 1) {
                        draggingAimTargetGesture = lastMove;
                    }
                    if (draggingAimTargetGesture == lastMove) {
                        gestureUIShootTargetDir = terrainMapWorldPosition - targetSoldier.transform.position;
                        gestureUIShootTarget = null;
                        gestureUIShootSoldier = null;
                        gestureUILastLookChangeTime = Time.time;
                        gestureUILookDirection = gestureUIShootTargetDir;
                        if (lastMove.endTime != null) {
                            checkLockTargetOnEnemySoldier(terrainMapWorldPosition);
                            draggingAimTargetGesture = null;
                        }
                        buttonPressed = false;
                        lastMove = null;
                    }
				}
			}
			
			if (lastMove != null) {
				// Swipe to walk: speed is 80 × swipe length / screen width, capped at 20. For
				// example, 240 px on a 1920-wide screen gives 10 units. Screen x maps to world x
				// and screen y to world z.
				Vector2 totalDeltaPosition = lastMove.GetTotalDeltaPosition();
				float totalDuration = lastMove.GetTotalDeltaTime();

				float multiplier = 80;
				if (totalDuration == 0)
					totalDuration = 0.1f;

				float speed = (multiplier * (totalDeltaPosition.magnitude / (Screen.currentResolution.width)));
				if (speed > 20)
					speed = 20;

				Vector3 newPos = targetSoldier.transform.position;
				newPos.x += (totalDeltaPosition.normalized.x * speed);
				newPos.z += (totalDeltaPosition.normalized.y * speed);
				GestureUITargetPos = newPos;
				lastMove = null;	
			} else if (lastTap != null) {
				Vector2 terrainMapScreenPosition = lastTap.lastTouch.position;
				
				Vector3 terrainMapWorldPosition = ScreenPointToWorldPointOnPlane(terrainMapScreenPosition, playerMovementPlane, mainCamera);
				
				Vector2 distanceVector = new Vector2(targetSoldier.transform.position.x - terrainMapWorldPosition.x, targetSoldier.transform.position.z - terrainMapWorldPosition.z);
				float sqrDist = distanceVector.sqrMagnitude;
				
				// A tap within √2.5 ≈ 1.58 units of the soldier on the ground plane stops walking
				// and ends tap handling.
				if (sqrDist < 2.5f) {
					GestureUITargetPos = null;
				    lastTap = null;
					return;
				}

				if (!buttonPressed) {
					gestureUILookDirection = terrainMapWorldPosition - targetSoldier.transform.position;
					gestureUILastLookChangeTime = Time.time;
				}

				bool aimTargetSetThisTime = false;

				bool shootOnKeyDown = false;
				bool shootToggleOnTapCloseToAimTarget = false;

                // The first tap of a battle switches aiming on with no previous aim.
                if (gestureUIAimingMode == AimMode.Off) {
                    gestureUIAimingMode = AimMode.Aiming;
                    gestureUIShootTarget = null;
                    gestureUIShootSoldier = null;
                    gestureUIShootTargetDir = null;
                }

                // Previous aim and lock are kept so that a weapon-box tap can restore the lock and
                // the pointer can slide from the old aim point. The locking call after them looks
                // for the nearest enemy within 4.5 units of the tap.
                Vector3? prevAimDirection = gestureUIShootTargetDir;
				GameObject prevTarget = gestureUIShootTarget;
				FenvizoSoldier prevSoldier = gestureUIShootSoldier;
				
				// click on shoot target (again - continue shooting), stop shooting, start shooting
				checkLockTargetOnEnemySoldier(terrainMapWorldPosition);

				// A tapped enemy becomes the lock. Auto-fire may start at once, and the pointer
				// slides from the old aim point.
				if (gestureUIShootTarget != null) {
					aimTargetSetThisTime = true;

                    triggerAutoShootingOnTarget();

                    shootOnKeyDown = true;
                    if (prevAimDirection != null) {
                        gestureUIShootTargetDirAnimateFrom = prevAimDirection + targetSoldier.transform.position;
                        gestureUIShootTargetDirAnimateTime = Time.time;
                    }
                } else if (!buttonPressed && prevAimDirection != null) {
                    // A tap within 4.5 units of the previous aim point starts Shooting. If already
                    // Shooting, it marks the tap for the toggle check below.
                    Vector3 targetLocation = prevAimDirection.Value + targetSoldier.transform.position;

                    float targetLocationDist = Vector3.Distance(terrainMapWorldPosition, targetLocation);
                    if (targetLocationDist < 4.5f) {
                        if (gestureUIAimingMode == AimMode.Shooting) {
                            shootToggleOnTapCloseToAimTarget = true;
                        } else {
                            gestureUIAimingMode = AimMode.Shooting;
                            shootingPointerController.SetShooting();
                            shootOnKeyDown = true;
                        }
                    }
                    gestureUIShootTargetDirAnimateFrom = (prevAimDirection + targetSoldier.transform.position);
                    gestureUIShootTargetDirAnimateTime = Time.time;
                }

                // Weapon-box tap: among colliders within 3.7 units whose parent has a WeaponBox,
                // the nearest box by squared distance wins.
                if (!shootOnKeyDown && !buttonPressed) {
					Collider[] hitColliders = Physics.OverlapSphere(terrainMapWorldPosition, 3.7f);
					WeaponBox clickedWeaponBox = null;
					float closestHitDist = -1;
					foreach (Collider hitCollider in hitColliders) {
						GameObject hitGameObject = hitCollider.gameObject;
						Transform hitTransform = hitGameObject.transform;
						if (hitTransform.parent) {
							WeaponBox weaponBox = hitTransform.parent.gameObject.GetComponent<WeaponBox>();
							if (weaponBox != null) {
								float wbDist = (weaponBox.transform.position - terrainMapWorldPosition).sqrMagnitude;
								if (clickedWeaponBox == null || wbDist < closestHitDist) {
									clickedWeaponBox = weaponBox;
									closestHitDist = wbDist;
								}
							}
						}
					}
					// click on weapon box
					if (clickedWeaponBox != null) {
						Vector3 pos = clickedWeaponBox.transform.position;
						Vector3 boxOnPlane = new Vector3(pos.x, targetSoldier.transform.position.y, pos.z);
						Vector3 toBox = boxOnPlane - targetSoldier.transform.position;
						toBox.Normalize();
						// The walk target is 1 unit past the box at the soldier's height. With the
						// soldier at the origin and a box at (4, 2, 3), the target is (4.8, 0,
						// 3.6). A lock cleared by this tap is restored, and otherwise aiming is
						// dropped.
						GestureUITargetPos = boxOnPlane + 1f * toBox;
						
						if (gestureUIShootTarget == null && prevTarget != null) {
							gestureUIShootTarget = prevTarget;
							gestureUIShootSoldier = prevSoldier;
							shootingPointerController.SetTargetLocked();
						}
						
						if (gestureUIShootTarget == null) {
                            gestureUILookDirection = null;
                            gestureUIShootTargetDir = null;
							gestureUIAimingMode = AimMode.Aiming;
							shootingPointer.SetActive(false);
							shootingPointerController.SetAiming();
						}
						if (aimTargetSetThisTime && buttonPressed) {
							buttonPressed = false;
						}
						lastTap = null;
						return;
					}
				}
				
				// While Shooting, a further tap keeps Shooting only for a double tap near the
				// locked enemy (4.5 units) or near the aim point (3.5 units). Any other tap
				// returns to Aiming with the aim at the tap point.
				if (shootToggleOnTapCloseToAimTarget || (gestureUIAimingMode == AimMode.Shooting && !shootOnKeyDown)) {
					if (gestureUIShootTarget != null && lastTap != null && lastTap.lastTouch.tapCount > 1 && Vector3.Distance(terrainMapWorldPosition, gestureUIShootTarget.transform.position) < 4.5f) {
						// this just changed to target
						gestureUIAimingMode = AimMode.Shooting;
					} else if (gestureUIShootTarget == null && gestureUIShootTargetDir != null && lastTap != null && lastTap.lastTouch.tapCount > 1 && Vector3.Distance(terrainMapWorldPosition, gestureUIShootTargetDir.Value + targetSoldier.transform.position) < 3.5f) {
						// this just changed to angle
						gestureUIAimingMode = AimMode.Shooting;
					} else {
						gestureUIAimingMode = AimMode.Aiming;
						shootingPointerController.SetAiming();
						gestureUIShootTarget = null;
						gestureUIShootSoldier = null;
						gestureUIShootTargetDir = terrainMapWorldPosition - targetSoldier.transform.position;
					}
				}
				
				if (aimTargetSetThisTime && buttonPressed) {
					buttonPressed = false;
				}
				// Taps on buttons leave the pointer's visibility unchanged.
				if (!buttonPressed) {
					shootingPointer.SetActive(true);
				}
			}
		} else {
			// Legacy 3DTouch/controller reading.
			if (lastMove != null) {
				// Dead-soldier path: the last move's frame delta is inverted and divided by 25. A
				// delta of (50, -25) yields axes (-2, 1).
				horizontalInput = -lastMove.lastTouch.deltaPosition.x / 25.0f;
				verticalInput = -lastMove.lastTouch.deltaPosition.y / 25.0f;
				lastMove = null;
			}
		}
		
		if (lastTap != null) {
			lastTap = null;
		}
	}
	
	/// <summary>
	/// Mirrors ReadGestureUIInput with two differences. Swipe speed is measured against screen
	/// height rather than width, and the stop-near-soldier check is skipped when the tap landed on
	/// a button.
	/// </summary>
	private void ReadEasyUIInput(out float horizontalInput, out float verticalInput) {
		horizontalInput = 0;
		verticalInput = 0;
		
		if (targetSoldier != null && !targetSoldier.IsDead()) {
			if (lastMove != null && gestureUIShootTargetDir != null) {
				if (gestureUIAimingMode == AimMode.Shooting || gestureUIAimingMode == AimMode.Aiming) {
					Vector2 terrainMapScreenPosition = lastMove.lastTouch.position;
					Vector3 terrainMapWorldPosition = ScreenPointToWorldPointOnPlane(terrainMapScreenPosition, playerMovementPlane, mainCamera);
					Vector3 gestureWorldPosition = targetSoldier.transform.position + gestureUIShootTargetDir.Value;
					float dist = Vector3.Distance(terrainMapWorldPosition, gestureWorldPosition);
					if (dist < 2.0f && lastMove.moveCount == 1) {
						draggingAimTargetGesture = lastMove;
					}
					if (draggingAimTargetGesture == lastMove) {
						gestureUIShootTargetDir = terrainMapWorldPosition - targetSoldier.transform.position;
						gestureUIShootTarget = null;
						gestureUIShootSoldier = null;
						gestureUILastLookChangeTime = Time.time;
						gestureUILookDirection = gestureUIShootTargetDir;
						if (lastMove.endTime != null) {
							checkLockTargetOnEnemySoldier(terrainMapWorldPosition);
							draggingAimTargetGesture = null;
						}
						buttonPressed = false;
						lastMove = null;
					}
				}
			}
			
			if (lastMove != null) {
				Vector2 totalDeltaPosition = lastMove.GetTotalDeltaPosition();
				float totalDuration = lastMove.GetTotalDeltaTime();
				
				float multiplier = 80;
				if (totalDuration == 0)
					totalDuration = 0.1f;
				
				// For example, a 270 px swipe on a 1080-high screen gives 80 × 0.25 = 20, exactly
				// the cap.
				float speed = (multiplier * (totalDeltaPosition.magnitude / (Screen.currentResolution.height)));
				if (speed > 20)
					speed = 20;
				
				Vector3 newPos = targetSoldier.transform.position;
				newPos.x += (totalDeltaPosition.normalized.x * speed);
				newPos.z += (totalDeltaPosition.normalized.y * speed);
				GestureUITargetPos = newPos;
				lastMove = null;	
			} else if (lastTap != null) {
				Vector2 terrainMapScreenPosition = lastTap.lastTouch.position;
				
				Vector3 terrainMapWorldPosition = ScreenPointToWorldPointOnPlane(terrainMapScreenPosition, playerMovementPlane, mainCamera);
				
				Vector2 distanceVector = new Vector2(targetSoldier.transform.position.x - terrainMapWorldPosition.x, targetSoldier.transform.position.z - terrainMapWorldPosition.z);
				float sqrDist = distanceVector.sqrMagnitude;

				if (!buttonPressed) {
					if (sqrDist < 2.5f) {
						GestureUITargetPos = null;
						lastTap = null;
						return;
					}
				}
			
				if (!buttonPressed) {
					gestureUILookDirection = terrainMapWorldPosition - targetSoldier.transform.position;
					gestureUILastLookChangeTime = Time.time;
				}
			
				bool aimTargetSetThisTime = false;
			
				bool shootOnKeyDown = false;
				bool shootToggleOnTapCloseToAimTarget = false;
			
                if (gestureUIAimingMode == AimMode.Off) {
                    gestureUIAimingMode = AimMode.Aiming;
                    gestureUIShootTarget = null;
                    gestureUIShootSoldier = null;
                    gestureUIShootTargetDir = null;
                }
			
                Vector3? prevAimDirection = gestureUIShootTargetDir;
				GameObject prevTarget = gestureUIShootTarget;
				FenvizoSoldier prevSoldier = gestureUIShootSoldier;
				
				// click on shoot target (again - continue shooting), stop shooting, start shooting
				checkLockTargetOnEnemySoldier(terrainMapWorldPosition);
			
				if (gestureUIShootTarget != null) {
					aimTargetSetThisTime = true;
				
                    triggerAutoShootingOnTarget();
				
                    shootOnKeyDown = true;
                    if (prevAimDirection != null) {
                        gestureUIShootTargetDirAnimateFrom = prevAimDirection + targetSoldier.transform.position;
                        gestureUIShootTargetDirAnimateTime = Time.time;
                    }
                } else if (!buttonPressed && prevAimDirection != null) {
                    Vector3 targetLocation = prevAimDirection.Value + targetSoldier.transform.position;
				
                    float targetLocationDist = Vector3.Distance(terrainMapWorldPosition, targetLocation);
                    if (targetLocationDist < 4.5f) {
                        if (gestureUIAimingMode == AimMode.Shooting) {
                            shootToggleOnTapCloseToAimTarget = true;
                        } else {
                            gestureUIAimingMode = AimMode.Shooting;
                            shootingPointerController.SetShooting();
                            shootOnKeyDown = true;
                        }
                    }
                    gestureUIShootTargetDirAnimateFrom = (prevAimDirection + targetSoldier.transform.position);
                    gestureUIShootTargetDirAnimateTime = Time.time;
                }
			
                if (!shootOnKeyDown && !buttonPressed) {
					Collider[] hitColliders = Physics.OverlapSphere(terrainMapWorldPosition, 3.7f);
					WeaponBox clickedWeaponBox = null;
					float closestHitDist = -1;
					foreach (Collider hitCollider in hitColliders) {
						GameObject hitGameObject = hitCollider.gameObject;
						Transform hitTransform = hitGameObject.transform;
						if (hitTransform.parent) {
							WeaponBox weaponBox = hitTransform.parent.gameObject.GetComponent<WeaponBox>();
							if (weaponBox != null) {
								float wbDist = (weaponBox.transform.position - terrainMapWorldPosition).sqrMagnitude;
								if (clickedWeaponBox == null || wbDist < closestHitDist) {
									clickedWeaponBox = weaponBox;
									closestHitDist = wbDist;
								}
							}
						}
					}
					// click on weapon box
					if (clickedWeaponBox != null) {
						Vector3 pos = clickedWeaponBox.transform.position;
						Vector3 boxOnPlane = new Vector3(pos.x, targetSoldier.transform.position.y, pos.z);
						Vector3 toBox = boxOnPlane - targetSoldier.transform.position;
						toBox.Normalize();
						GestureUITargetPos = boxOnPlane + 1f * toBox;
						
						if (gestureUIShootTarget == null && prevTarget != null) {
							gestureUIShootTarget = prevTarget;
							gestureUIShootSoldier = prevSoldier;
							shootingPointerController.SetTargetLocked();
						}
						
						if (gestureUIShootTarget == null) {
                            gestureUILookDirection = null;
                            gestureUIShootTargetDir = null;
							gestureUIAimingMode = AimMode.Aiming;
							shootingPointer.SetActive(false);
							shootingPointerController.SetAiming();
						}
						if (aimTargetSetThisTime && buttonPressed) {
							buttonPressed = false;
						}
						lastTap = null;
						return;
					}
				}
			
				if (shootToggleOnTapCloseToAimTarget || (gestureUIAimingMode == AimMode.Shooting && !shootOnKeyDown)) {
					if (gestureUIShootTarget != null && lastTap != null && lastTap.lastTouch.tapCount > 1 && Vector3.Distance(terrainMapWorldPosition, gestureUIShootTarget.transform.position) < 4.5f) {
						// this just changed to target
						gestureUIAimingMode = AimMode.Shooting;
					} else if (gestureUIShootTarget == null && gestureUIShootTargetDir != null && lastTap != null && lastTap.lastTouch.tapCount > 1 && Vector3.Distance(terrainMapWorldPosition, gestureUIShootTargetDir.Value + targetSoldier.transform.position) < 3.5f) {
						// this just changed to angle
						gestureUIAimingMode = AimMode.Shooting;
					} else {
						gestureUIAimingMode = AimMode.Aiming;
						shootingPointerController.SetAiming();
						gestureUIShootTarget = null;
						gestureUIShootSoldier = null;
						gestureUIShootTargetDir = terrainMapWorldPosition - targetSoldier.transform.position;
					}
				}
				
				if (aimTargetSetThisTime && buttonPressed) {
					buttonPressed = false;
				}
				if (!buttonPressed) {
					shootingPointer.SetActive(true);
				}
			}
		} else {
			// Legacy 3DTouch/controller reading.
			if (lastMove != null) {
				horizontalInput = -lastMove.lastTouch.deltaPosition.x / 25.0f;
				verticalInput = -lastMove.lastTouch.deltaPosition.y / 25.0f;
				lastMove = null;
			}
		}
		
		if (lastTap != null) {
			lastTap = null;
		}
	}
	
	public static Vector3 PlaneRayIntersection(Plane plane, Ray ray)
	{
		// The result flag from Plane.Raycast is not checked. The point returned is ray.GetPoint of
		// whatever distance Raycast wrote, which is the ray origin for a parallel ray.
		float dist = 0f;
		plane.Raycast(ray, out dist);
		return ray.GetPoint(dist);
	}
	
	public static Vector3 ScreenPointToWorldPointOnPlane(Vector3 screenPoint, Plane plane, Camera camera) {
		// The ray is built from the static mainCamera field, so Start, OnEnable or BattleStart
		// must have set it before any projection.
		Ray ray = mainCamera.ScreenPointToRay(screenPoint);
		return PlaneRayIntersection(plane, ray);
	}
	
	public void TapHandler(int fingerId, int tapCount, GestureInfo gesture) {
		// Taps for which Dir.es.IsPointerOverGameObject returns true are dropped. Only the latest
		// remaining tap is kept until Update reads it.
		if (Dir.es.IsPointerOverGameObject(fingerId)) return;
		lastTap = gesture;
	}
	
	public void MoveHandler(int fingerId, GestureInfo gesture) {
		// Moves are not filtered by Dir.es. The latest move replaces lastMove, while touches keeps
		// the first gesture seen for each finger in this frame.
		lastMove = gesture;
		if (!touches.ContainsKey(fingerId)) {
			touches.Add(fingerId, gesture);
		}
	}
	
	public void PressHandler(int fingerId, GestureInfo gesture) {
		if (Dir.es.IsPointerOverGameObject(fingerId)) return;
		if (!touches.ContainsKey(fingerId)) {
			touches.Add(fingerId, gesture);
		}
	}
	
	public void ReleaseHandler(int fingerId, GestureInfo gesture) {
		if (!touches.ContainsKey(fingerId)) {
			touches.Add(fingerId, gesture);
		}
	}
	
	private void triggerAutoShootingOnTarget() {
        // In Aiming, fire starts once the soldier's forward is within 2.5° of the target. In
        // Shooting, a target that leaves the viewport by more than 10% on any side drops the lock
        // and leaves the soldier looking toward where it was.
        if (gestureUIShootTarget == null) return;

        if (gestureUIAimingMode == AimMode.Aiming && targetSoldier && !targetSoldier.IsDead() && !targetSoldier.IsFainted()) {
			Vector3 targetDir = targetSoldier.transform.forward;
			Vector3 shootDir = gestureUIShootTarget.transform.position - targetSoldier.transform.position;
			
			float angle = Vector3.Angle(targetDir, shootDir);

            if (angle < 0) {
                angle = -1 * angle;
            }
			
			if (angle < 2.5f) {
				gestureUIAimingMode = AimMode.Shooting;
			}
		} else if (gestureUIAimingMode == AimMode.Shooting) {
			Vector3 shootTargetPos = gestureUIShootTarget.transform.position;
            if (mainCamera == null) return;
			Vector3 vpPoint = mainCamera.WorldToViewportPoint(shootTargetPos);

			if (vpPoint.x < -0.1f || vpPoint.x > 1.1f || vpPoint.y < -0.1f || vpPoint.y > 1.1f) {
                gestureUIShootSoldier = null;
                gestureUIShootTarget = null;
                gestureUIAimingMode = AimMode.Aiming;
                shootingPointerController.SetAiming();
				if (shootingPointer) {
					shootingPointer.SetActive(false);
				}
				if (targetSoldier != null) {
                    gestureUILookDirection = shootTargetPos - targetSoldier.transform.position;
                    gestureUILastLookChangeTime = Time.time;
					gestureUIShootTarget = null;
                }
			}
		}
	}
	
	
	private void checkLockTargetOnEnemySoldier(Vector3 cursorWorldPosition) {
	
		// Bit mask for the "Fighters" layer. A layer index of 8 gives 256.
		int fightersLayerMask = 1 << LayerMask.NameToLayer("Fighters");
	
		float selDistSq = 0, distSq = 0, targetSelectionDistance = 4.5f;
		// The lock is cleared first, then the nearest live soldier of another army within 4.5
		// units of the point is chosen. The loop's local variable shadows the field, so
		// this.targetSoldier refers to the player's soldier.
		gestureUIShootTarget = null;
		gestureUIShootSoldier = null;
	
		Collider[] targets = Physics.OverlapSphere(cursorWorldPosition, targetSelectionDistance, fightersLayerMask);
		foreach (Collider target in targets) {
			GameObject targetObject = target.gameObject;
			FenvizoSoldier targetSoldier = targetObject.GetComponent<FenvizoSoldier>();
			if (targetSoldier != null && !targetSoldier.IsDead()) {
				if (targetSoldier != this.targetSoldier && targetSoldier.army != this.targetSoldier.army) {
					distSq = (targetObject.transform.position - cursorWorldPosition).sqrMagnitude;
					// find closest
					if (gestureUIShootTarget == null || distSq < selDistSq) {
						selDistSq = distSq;
						gestureUIShootTarget = targetObject;
						gestureUIShootSoldier = targetSoldier;
					}
				}
			}
		}
		
		// With no enemy found, the aim point moves to the given position unless a button is
		// pressed, and the pointer shows shooting or aiming to match the mode.
		if (gestureUIShootTarget == null) {
			if (buttonPressed) {
				return;
			}
			gestureUIShootTargetDir = cursorWorldPosition - targetSoldier.transform.position;
			if (gestureUIAimingMode == AimMode.Shooting) {
				shootingPointerController.SetShooting();
			} else {
				shootingPointerController.SetAiming();
			}
		} else {
			shootingPointerController.SetTargetLocked();
		}
	}
	
	private void SelectNextWeapon() {
		// Weapon changes are ignored while the soldier is fainted or dead. After a change the
		// weapon button is refreshed.
		if (targetSoldier.IsFainted() || targetSoldier.IsDead()) {
			return;
		}
		
		targetSoldier.SelectNextWeapon(false);
		UpdateWeaponButton();
	}
	
	private void SelectPrevWeapon() {
		if (targetSoldier.IsFainted() || targetSoldier.IsDead()) {
			return;
		}
		
		targetSoldier.SelectPreviousWeapon(false);
		UpdateWeaponButton();
	}
	
	private void buttonSelectedListener(GUITextureButton button) {
		String buttonName = button.gameObject.name;
		// Buttons are identified by GameObject name, matching the names Awake used to attach the
		// press listeners.
		if (buttonName == "WeaponNext") {
			SelectNextWeapon();
		} else if (buttonName == "WeaponPrev") {
			SelectPrevWeapon();
		}
	}
	
	private void weaponButtonPressedListener(GUITextureButton button) {
		weaponButton.weaponTextureButton.SetPressed(true);
	}
	
	private void weaponButtonReleasedListener(GUITextureButton button) {
		weaponButton.weaponTextureButton.SetPressed(false);
	}
	
	private GUITextureButton GetGUITextureButton(Vector3 screenPosition) {
		// Hit-tests the GUI layer. An element without a button but with a
		// GUITextureButtonTouchArea resolves to that area's target button, so enlarged touch areas
		// act as their buttons.
		GUIElement elem = guiLayer.HitTest(screenPosition);
		if (elem != null)
		{
			GUITextureButton button = elem.transform.gameObject.GetComponent<GUITextureButton>();
			if (button == null) {
				GUITextureButtonTouchArea touchArea = elem.transform.gameObject.GetComponent<GUITextureButtonTouchArea>();
				if (touchArea != null) {
					return touchArea.targetButton;
				}
			}
			return button;
		}
		return null;
	}

	private void UpdateNearbyEnemies() {
		int fightersLayerMask = 1 << LayerMask.NameToLayer("Fighters");

		// Gathers every live, non-fainted soldier of another army within
		// nearbyEnemiesObserveRadius, keyed by distance from the player's soldier.
		Collider[] soldierColliders = Physics.OverlapSphere(targetSoldier.transform.position, nearbyEnemiesObserveRadius, fightersLayerMask);
        
        nearbyEnemies.Clear();

        if (soldierColliders != null) {
			foreach (Collider c in soldierColliders) {
                GameObject soldierObj = c.gameObject;
                if (soldierObj != targetSoldier.gameObject) {

                    FenvizoSoldier newSoldier = soldierObj.GetComponent<FenvizoSoldier>();
                    
                    if (newSoldier == null) {
                        Debug.LogError("FenvizoInputController:UpdateNearbyEnemies - " + soldierObj + " did not contain FenvizoSoldier component");
                    } else {
                        if (newSoldier.IsDead() || newSoldier.IsFainted()) continue;
                        
                        if (newSoldier.army != targetSoldier.army) {
                            float dist = (targetSoldier.transform.position - newSoldier.transform.position).magnitude;
                            // Dictionary keys must be unique, so equal distances are nudged by
                            // 0.001 until free. Two enemies both at 12.0 are stored under 12.0 and
                            // 12.001.
                            while (nearbyEnemies.ContainsKey(dist)) {
                                dist += 0.001f;
                            }
                            nearbyEnemies.Add(dist, newSoldier);
                        }
                    }
                }
            }
        }
        
        lastNearbyEnemiesUpdateTime = Time.time;
	}

    private void UpdateDualsticksTargetEnemy(float rightJoystickX, float rightJoystickY) {

        Vector3 attackDirection = Vector3.zero;

        // Converts the right stick into a ground direction using the camera-yaw axes captured in
        // Start.
        attackDirection = rightJoystickX * screenMovementRight + rightJoystickY * screenMovementForward;
        
        if (dualsticksTargetEnemy != null) {
			// A dead or fainted target is dropped for this frame and the pointer slide is started.
			// The new choice happens on the next call.
			if (dualsticksTargetEnemy.IsDead() || dualsticksTargetEnemy.IsFainted()) {
                dualsticksTargetEnemyChangeTime = Time.time;
                dsOldShootingPointerPos = shootingPointer.transform.position;
				dualsticksTargetEnemy = null;
				return;
			}
		}

		// The current target is passed in so that it receives its scoring bonus. Every change,
		// including losing the target, records the slide start and the old pointer position.
		FenvizoSoldier bestTarget = GetBestTargetEnemy(attackDirection, dualsticksTargetEnemy, nearbyEnemies);
		if (bestTarget != null && bestTarget != dualsticksTargetEnemy) {
            dualsticksTargetEnemyChangeTime = Time.time;
            dsOldShootingPointerPos = shootingPointer.transform.position;
			dualsticksTargetEnemy = bestTarget;
		} else if (bestTarget == null && dualsticksTargetEnemy != null) {
            dualsticksTargetEnemyChangeTime = Time.time;
            dsOldShootingPointerPos = shootingPointer.transform.position;
			dualsticksTargetEnemy = null;
        }
	}

	private FenvizoSoldier GetBestTargetEnemy(Vector3 attackDirection, FenvizoSoldier currentTarget, Dictionary<float, FenvizoSoldier> nearbyEnemies) {
		FenvizoSoldier bestTarget = null;
		float bestTargetScore = 0;
		float bestTargetSateAddedMinimum = -1000;
		
		foreach (KeyValuePair<float, FenvizoSoldier> pair in nearbyEnemies) {
			FenvizoSoldier closeEnemy = pair.Value;
			if (!closeEnemy.IsDead() && !closeEnemy.IsFainted()) {
				Vector3 directionToEnemy = closeEnemy.transform.position - targetSoldier.transform.position;

				float distToEnemy = directionToEnemy.magnitude;
				// The angle limit is 40° minus the distance, but at least 25°. An enemy at 10
				// units may be up to 30° off the attack direction, and one at 20 units up to 25°.
				float aimAngleLimit = 40 - distToEnemy;

				if (aimAngleLimit < 25) {
					aimAngleLimit = 25;
				}

                float angleToTarget = Vector3.Angle(attackDirection, directionToEnemy);
				if (angleToTarget < aimAngleLimit) {
					// nearer target and closer to shooting direction is easier to hit
					float singleTargetScore = 0.0f - 14.0f * distToEnemy;
					// Each unit of distance costs 14 points and each degree of angle costs 20. An
					// unobstructed raycast from 0.4 above the soldier adds 100.
					singleTargetScore -= 20.0f * angleToTarget;

                    RaycastHit hit;
                    Vector3 shootFrom = targetSoldier.transform.position;
                    Vector3 shootPos = new Vector3(shootFrom.x, shootFrom.y + 0.4f, shootFrom.z);
                    Physics.Raycast(shootPos, directionToEnemy, out hit, distToEnemy * 2);
                    if (hit.transform == closeEnemy.transform) {
                        singleTargetScore += 100.0f;
                    }

					// player's current target has privilege
					if (closeEnemy == currentTarget) {
						// The current target gets 360 extra. A visible current target at 15 units
						// and 20° scores -210 - 400 + 100 + 360 = -150, and loses to a visible new
						// enemy at 10 units and 5° scoring -140.
						singleTargetScore += 360.0f;
						bestTargetSateAddedMinimum = singleTargetScore;
					}
					
					if (bestTarget == null || singleTargetScore > bestTargetScore) {
						bestTarget = closeEnemy;
						bestTargetScore = singleTargetScore;
					}
				}
			}
		}
		
		// Null when no live enemy falls inside its angle limit.
		return bestTarget;
	}
	
	private bool CheckForFriendsInLineOfFire() {
		if (targetSoldier == null) {
			return false;
		}

		// Both minimums start at 100, so the result is true only when a friend is counted nearer
		// than every counted enemy.
		float minEnemyDist = 100.0f, minFriendDist = 100.0f;
		
		foreach (FenvizoSoldier soldier in nearbySoldiers) {
			Vector3 dist = soldier.transform.position - targetSoldier.transform.position;
			float angle = Vector3.Angle(targetSoldier.transform.forward, dist);
			// Friends are compared by army team here, whereas the enemy searches compare by army.
			bool isFriend = soldier.army.team == targetSoldier.army.team;
			float distMag = dist.magnitude;
			
			// Three cones count a soldier as in the line of fire: within 5° at any range, within
			// 25° when closer than 5 units, and within 35° when closer than 2. For example, a
			// friend at 8 units and 3° with an enemy at 12 units and 2° cancels fire, while a
			// friend at 8 units and 30° does not count.
			if (angle < 5.0f) {
				if (isFriend && distMag < minFriendDist) {
					minFriendDist = distMag;
				} else if (!isFriend && distMag < minEnemyDist) {
					minEnemyDist = distMag;
				}
			} else if (dist.magnitude < 5.0f && angle < 25.0f) {
				if (isFriend && distMag < minFriendDist) {
					minFriendDist = distMag;
				} else if (!isFriend && distMag < minEnemyDist) {
					minEnemyDist = distMag;
				}
			} else if (dist.magnitude < 2.0f && angle < 35.0f) {
				if (isFriend && distMag < minFriendDist) {
					minFriendDist = distMag;
				} else if (!isFriend && distMag < minEnemyDist) {
					minEnemyDist = distMag;
				}
			}
		}
		
		return minFriendDist < minEnemyDist;
	}
	
	private void UpdateNearbySoldiers() {
		// The timestamp is written even when there is no soldier, which still throttles the next
		// call.
		latestNearbySoldiersUpdateTime = Time.time;
		
		float maxObserveDist = 20;
		nearbySoldiers.Clear();
		if (targetSoldier == null) {
			return;
		}
		Collider[] soldierColliders = Physics.OverlapSphere(targetSoldier.transform.position, maxObserveDist, GameManager.fighterLayerMask);
		foreach (Collider soldierCollider in soldierColliders) {
			GameObject soldierObject = soldierCollider.gameObject;
			if (soldierObject == targetSoldier.gameObject) {
				continue;
			}
			FenvizoSoldier soldier = soldierObject.GetComponent<FenvizoSoldier>();
			if (soldier.IsDead() || soldier.IsFainted()) {
				continue;
			}
			
			RaycastHit hit;
			Vector3 from = targetSoldier.transform.position;
			Vector3 headPos = new Vector3(from.x, from.y + 0.4f, from.z);
			// A soldier is kept only if the first hit of a ray from 0.4 above the player toward
			// it, within 20 units, is that soldier itself.
			Physics.Raycast(headPos, soldier.transform.position - headPos, out hit, maxObserveDist);
			if (hit.transform == soldier.transform) {
				nearbySoldiers.Add(soldier);
			}
		}
	}

	/**
	 * Add kill counter displaying +1 flying away text after each kill
	 */
	public void AddBattleKill(FenvizoSoldier deadSoldier, FenvizoSoldier killer) {
		// The kill count and the killer's playerKillStreak both go up by one. The "+1" text
		// animates from the dead soldier. The per-battle record holds the highest Shooter kill
		// count seen on any killer.
		BattleKills = BattleKills + 1;
		killer.playerKillStreak = killer.playerKillStreak + 1;

		// on kill flying text
		if (enemyKillTextPrefab) {
			GameObject flyingText = UnityEngine.Object.Instantiate(enemyKillTextPrefab);
			PickupTextController pickupText = flyingText.GetComponent<PickupTextController>();
			pickupText.SetText("+1");
			pickupText.StartAnimation(deadSoldier);
		}
		
		Shooter killerShooter = killer.gameObject.GetComponent<Shooter>();
		if (killerShooter != null) {
			if (killerShooter.kills > HighestSSKLastBattle) {
				HighestSSKLastBattle = killerShooter.kills;
				highestSSKSoldierRank = GameManager.Instance.GetSkillDescription(killer.GetSkill());
				highestSSKSoldier = killer;
			}
		} else {
			Debug.LogError("FenvizoInputController::AddBattleKill - shooter of killer soldier was null, can't update SSK");
		}
	}
	
	public void AddBattleDeath() {
		// Shows "Died!" over the controlled soldier and sends a design event carrying the running
		// death count for the battle.
		BattleDeaths = BattleDeaths + 1;
		if (diedTextPrefab) {
			GameObject flyingText = UnityEngine.Object.Instantiate(diedTextPrefab);
			PickupTextController pickupText = flyingText.GetComponent<PickupTextController>();
			pickupText.SetText("Died!");
			pickupText.StartAnimation(targetSoldier);
		}
		
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Player:Death", BattleDeaths);
	}
	
	private IEnumerator UpdateClosestEnemyVisualizations() {
		// Coroutine examining one live enemy every 0.03 s, round-robin. Up to 5 indicators are
		// active. When full, an enemy nearer than the farthest active one replaces it, and the
		// replaced indicator fades out.
		int enemySoldierIndex = 0;
		FenvizoArmy ardaleanArmy = GameManager.Instance.teamArdalean.ArmyInBattle;
		FenvizoArmy chedirreanArmy = GameManager.Instance.teamChedirrean.ArmyInBattle;
		// The enemy army is the battle army of whichever team is not the player's campaign team.
		FenvizoArmy enemyArmy = CampaignManager.Instance.playersTeam == GameManager.Instance.teamArdalean ? chedirreanArmy : ardaleanArmy;
		
		closestEnemyVisualizations.Clear();
		float maxVisualizedDistSq = 0;
		int maxVisualizations = 5;
		int activeVisualizations = 0;
		
		List<FenvizoSoldier> removedSoldierVisualizations = new List<FenvizoSoldier>();
		
		if (enemyArmy == null) {
			Debug.LogError("FenvizoInputController::UpdateClosestEnemyVisualizations - could not resolve enemy army!");
			yield break;
		}
		
		while (enabled) {
			lastEnemyVisualizationUpdateTime = Time.time;
			
			// With no soldier controlled, every active indicator is marked to fade, and no new
			// soldier is examined.
			if (Target == null) {
				foreach (ClosestSoldierVisualizationInfo info in closestEnemyVisualizations.Values) {
					if (info.inactivatedTime < 0) {
						info.inactivatedTime = Time.time;
						--activeVisualizations;
					}
				}
				yield return new WaitForSeconds(0.03f);
			} else {
				// The index wraps to 0 when it runs past the live count, which may shrink between
				// steps.
				if (enemySoldierIndex >= enemyArmy.GetLiveSoldiersOnField()) {
					enemySoldierIndex = 0;
				}
				
				FenvizoSoldier enemy = null;
				if (enemyArmy.GetLiveSoldiersOnField() > 0) {
					enemy = enemyArmy.GetLiveSoldier(enemySoldierIndex);
				}
				if (enemy == null) {
					yield return new WaitForSeconds(0.03f);
					++enemySoldierIndex;
					continue;
				}
				
				Vector3 distVect = (enemy.transform.position - targetSoldier.transform.position);
				float distSq = distVect.sqrMagnitude;
				if (closestEnemyVisualizations.ContainsKey(enemy)) {
					ClosestSoldierVisualizationInfo info = closestEnemyVisualizations[enemy];
					// Only entries still active (inactivatedTime not above 0) get a fresh
					// distance. Fading entries keep their last value.
					if (info.inactivatedTime <= 0) {
						info.distanceSq = distSq;
					}
				} else if (activeVisualizations < maxVisualizations) {
					// A new indicator is added only for a soldier currently off screen, since
					// on-screen soldiers yield no position.
					Vector2? newVisualizationScreenPos = CalculateVisualizationScreenPos(enemy);
					if (newVisualizationScreenPos != null) {
						closestEnemyVisualizations[enemy] = new ClosestSoldierVisualizationInfo(enemy, distSq, newVisualizationScreenPos.Value);
						++activeVisualizations;
					}
				} else if (distSq < maxVisualizedDistSq) {
					// maxVisualizedDistSq is the largest distance among active entries from the
					// previous sweep, so a newcomer must beat the farthest one to enter.
					Vector2? newVisualizationScreenPos = CalculateVisualizationScreenPos(enemy);
					if (newVisualizationScreenPos != null) {
						closestEnemyVisualizations[enemy] = new ClosestSoldierVisualizationInfo(enemy, distSq, newVisualizationScreenPos.Value);
						
						// deactivate furthest visualization to make place for the new one
						ClosestSoldierVisualizationInfo farthest = null;
						foreach (ClosestSoldierVisualizationInfo info in closestEnemyVisualizations.Values) {
							if (farthest == null || info.distanceSq > farthest.distanceSq) {
								if (info.inactivatedTime <= 0 && info.soldier != enemy) {
									farthest = info;
								}
							}
						}
						farthest.inactivatedTime = Time.time;
					}
				}
				++enemySoldierIndex;
				
				yield return new WaitForSeconds(0.03f);
			}
			
			// Sweep after each step. Entries faded for 0.3 s are removed. Active entries are
			// re-projected, and those now on screen or dead start fading. The farthest active
			// distance is recorded.
			removedSoldierVisualizations.Clear();
			maxVisualizedDistSq = 0;
			
			foreach (ClosestSoldierVisualizationInfo info in closestEnemyVisualizations.Values) {
				if (info.inactivatedTime > 0 && (Time.time - info.inactivatedTime) >= 0.3f) {
					removedSoldierVisualizations.Add(info.soldier);
					continue;
				}
				
				if (info.inactivatedTime <= 0) {
					FenvizoSoldier visualizedEnemy = info.soldier;
					Vector2? newVisualizationScreenPos = CalculateVisualizationScreenPos(visualizedEnemy);
					if (newVisualizationScreenPos == null || visualizedEnemy.IsDead()) {
						info.inactivatedTime = Time.time;
						--activeVisualizations;
					} else {
						info.visualizationScreenPos = newVisualizationScreenPos.Value;
						if (info.distanceSq >= maxVisualizedDistSq) {
							maxVisualizedDistSq = info.distanceSq;
						}
					}
				}
			}
			
			// Removal happens after the loop because a Dictionary cannot be modified while its
			// Values are being enumerated.
			for (int i = 0; i < removedSoldierVisualizations.Count; ++i) {
				closestEnemyVisualizations.Remove(removedSoldierVisualizations[i]);
			}
		}
		
		yield return false;
	}
	
	private IEnumerator UpdateClosestFriendVisualizations() {
		// Same round-robin algorithm as the enemy version, applied to the player's own team's
		// battle army, with its own dictionary and timestamp.
		int friendSoldierIndex = 0;
		FenvizoArmy ardaleanArmy = GameManager.Instance.teamArdalean.ArmyInBattle;
		FenvizoArmy chedirreanArmy = GameManager.Instance.teamChedirrean.ArmyInBattle;
		FenvizoArmy ownArmy = CampaignManager.Instance.playersTeam == GameManager.Instance.teamArdalean ? ardaleanArmy : chedirreanArmy;
		
		closestFriendVisualizations.Clear();
		float maxVisualizedDistSq = 0;
		int maxVisualizations = 5;
		int activeVisualizations = 0;
		
		List<FenvizoSoldier> removedSoldierVisualizations = new List<FenvizoSoldier>();
		
		if (ownArmy == null) {
			Debug.LogError("FenvizoInputController::UpdateClosestFriendVisualizations - could not resolve own army!");
			yield break;
		}
		
		while (enabled) {
			lastFriendVisualizationUpdateTime = Time.time;
			
			if (Target == null) {
				foreach (ClosestSoldierVisualizationInfo info in closestFriendVisualizations.Values) {
					if (info.inactivatedTime < 0) {
						info.inactivatedTime = Time.time;
						--activeVisualizations;
					}
				}
				yield return new WaitForSeconds(0.03f);
			} else {
				if (friendSoldierIndex >= ownArmy.GetLiveSoldiersOnField()) {
					friendSoldierIndex = 0;
				}
				
				FenvizoSoldier friend = null;
				if (ownArmy.GetLiveSoldiersOnField() > 0) {
					friend = ownArmy.GetLiveSoldier(friendSoldierIndex);
				}
				if (friend == null) {
					yield return new WaitForSeconds(0.03f);
					++friendSoldierIndex;
					continue;
				}
				
				Vector3 distVect = (friend.transform.position - targetSoldier.transform.position);
				float distSq = distVect.sqrMagnitude;
				if (closestFriendVisualizations.ContainsKey(friend)) {
					ClosestSoldierVisualizationInfo info = closestFriendVisualizations[friend];
					if (info.inactivatedTime <= 0) {
						info.distanceSq = distSq;
					}
				} else if (activeVisualizations < maxVisualizations) {
					Vector2? newVisualizationScreenPos = CalculateVisualizationScreenPos(friend);
					if (newVisualizationScreenPos != null) {
						closestFriendVisualizations[friend] = new ClosestSoldierVisualizationInfo(friend, distSq, newVisualizationScreenPos.Value);
						++activeVisualizations;
					}
				} else if (distSq < maxVisualizedDistSq) {
					Vector2? newVisualizationScreenPos = CalculateVisualizationScreenPos(friend);
					if (newVisualizationScreenPos != null) {
						closestFriendVisualizations[friend] = new ClosestSoldierVisualizationInfo(friend, distSq, newVisualizationScreenPos.Value);
						
						// deactivate furthest visualization to make place for the new one
						ClosestSoldierVisualizationInfo farthest = null;
						foreach (ClosestSoldierVisualizationInfo info in closestFriendVisualizations.Values) {
							if (farthest == null || info.distanceSq > farthest.distanceSq) {
								if (info.inactivatedTime <= 0 && info.soldier != friend) {
									farthest = info;
								}
							}
						}
						farthest.inactivatedTime = Time.time;
					}
				}
				++friendSoldierIndex;
				
				yield return new WaitForSeconds(0.03f);
			}
			
			removedSoldierVisualizations.Clear();
			maxVisualizedDistSq = 0;
			
			foreach (ClosestSoldierVisualizationInfo info in closestFriendVisualizations.Values) {
				if (info.inactivatedTime > 0 && (Time.time - info.inactivatedTime) >= 0.3f) {
					removedSoldierVisualizations.Add(info.soldier);
					continue;
				}
				
				if (info.inactivatedTime <= 0) {
					FenvizoSoldier visualizedFriend = info.soldier;
					Vector2? newVisualizationScreenPos = CalculateVisualizationScreenPos(visualizedFriend);
					if (newVisualizationScreenPos == null || visualizedFriend.IsDead()) {
						info.inactivatedTime = Time.time;
						--activeVisualizations;
					} else {
						info.visualizationScreenPos = newVisualizationScreenPos.Value;
						if (info.distanceSq >= maxVisualizedDistSq) {
							maxVisualizedDistSq = info.distanceSq;
						}
					}
				}
			}
			
			for (int i = 0; i < removedSoldierVisualizations.Count; ++i) {
				closestFriendVisualizations.Remove(removedSoldierVisualizations[i]);
			}
		}
		
		yield return false;
	}
	
	private Vector2? CalculateVisualizationScreenPos(FenvizoSoldier soldier) {
		// Returns null for a soldier strictly inside the screen. Otherwise it returns the point
		// where the line from the screen centre toward the soldier meets the screen edge, pushed
		// 15 px further out.
		Vector2 cursorScreenPosition = new Vector2(Screen.width / 2, Screen.height / 2);
		Vector3 cursorWorldPosition = ScreenPointToWorldPointOnPlane(cursorScreenPosition, playerMovementPlane, mainCamera);
		
		Vector3 soldierWorldPosition = soldier.transform.position;
		Vector3 cursorToSoldier = soldierWorldPosition - cursorWorldPosition;
		
		Vector2 soldierScreenPos = mainCamera.WorldToScreenPoint(soldierWorldPosition);
		if (soldierScreenPos.x > 0 && soldierScreenPos.x < Screen.width && soldierScreenPos.y > 0 && soldierScreenPos.y < Screen.height) {
			return null;
		}
		
		Vector2 relativeAngle = soldierScreenPos - cursorScreenPosition;
		
		// The offset is flipped when its screen y sign disagrees with whether the soldier lies
		// ahead of or behind the ground point under the screen centre along world z.
		if (soldier.transform.position.z < cursorWorldPosition.z && relativeAngle.y > 0) {
			relativeAngle = -relativeAngle;
		} else if (soldier.transform.position.z > cursorWorldPosition.z && relativeAngle.y < 0) {
			relativeAngle = -relativeAngle;
		}
		
		Vector2 relativeAngleNormalized = relativeAngle.normalized;
		
		float outsideRelXMaxRatio = Mathf.Abs(relativeAngle.x / (Screen.width / 2));
		float outsideRelYMaxRatio = Mathf.Abs(relativeAngle.y / (Screen.height / 2));
		
		Vector2 visualizationScreenPos;
		
		if (outsideRelXMaxRatio > outsideRelYMaxRatio) {
			// The dominant axis is scaled to the screen edge. On a 1920×1080 screen, a soldier at
			// (2400, 900) gives offset (1440, 360) with ratios 1.5 and 0.667. Dividing by 1.5
			// yields (1920, 780), and adding 15 × (0.970, 0.243) gives about (1934.6, 783.6).
			visualizationScreenPos = cursorScreenPosition + relativeAngle / outsideRelXMaxRatio + 15 * relativeAngleNormalized;
		} else {
			visualizationScreenPos = cursorScreenPosition + relativeAngle / outsideRelYMaxRatio + 15 * relativeAngleNormalized;
		}
		
		return visualizationScreenPos;
	}
#region skins and screenshot logic
	// do not rename
	public GUISkin menuSkin;
	
	/// <summary>
	/// -1 means no screenshot is scheduled. BattleStart schedules the first one only when automatic
	/// battle screenshots are on.
	/// </summary>
	private float nextScreenshotTime = -1;
	
	/// <summary>
	/// Stays 1 unless Start finds large fonts enabled. Both scale overloads multiply by it.
	/// </summary>
	private float largeMultiplier = 1;
#endregion

	private bool autoFire = true;
}
