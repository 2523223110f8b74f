/*
 * Central game-flow singleton that survives every scene load. Awake starts a routine that waits
 * for Dir.Cam, builds the persistent managers into Dir, starts login for the player, and shows the
 * start menu. LoadLevel triggers OnLevelWasLoaded, which sets up the strategy or menu state for
 * menu scenes and the battle state for any other scene. CurrentMode pairs each battle mode with
 * its strategy mode, and the init methods move it between the two. During a battle a coroutine
 * tunes each level's live-soldier cap from measured FPS; CanSpawnSoldier reads that cap, and
 * OnTeamLost freezes play, records statistics and shows the results. Player changes go through one
 * serialized save-then-sync coroutine.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class GameManager : ElriNex.Singleton<GameManager>
{
    public enum BattleScreenshotMode { Off, On, Auto }
	/// <summary>
	/// Cycled by ToggleTestMode in declared order. Any value but Off makes InitBattleMode resolve
	/// the battle with DoFastSimulation. Winning and Losing let only one side attack and always
	/// hit; Chance behaves like Off inside the simulation, with random attackers and
	/// counterattacks.
	/// </summary>
	public enum TestMode { Off, Winning, Losing, Chance }
    /// <summary>
    /// The battle modes pair with strategy modes: CampaignStrategy with CampaignBattle and
    /// QuickMatch with QuickGameBattle. InitBattleMode maps each pair to its battle member, and
    /// InitStrategicMode and WrapUpBattle map it back, so a battle started from StartMenu has no
    /// pair and only gets logged.
    /// </summary>
    public enum GameMode { StartMenu, CampaignStrategy, CampaignBattle, QuickMatch, QuickGameBattle}

	/// <summary>
	/// Passed as appVersion to the web account and score objects, set as the analytics build, and
	/// used in GetFullVersion.
	/// </summary>
	private string gameVersion = "1.6.2";
    /// <summary>
    /// SetDefaultFPS applies this rate for every mode. The soldier-cap coroutine also uses it as
    /// its FPS target, treating readings below this minus 2 (28 for 30) as too slow.
    /// </summary>
    public int targetFPSMobile = 30;
    public int targetFPSPC = 60;
	/// <summary>
	/// Applied only through SetMenuFPS.
	/// </summary>
	public int targetFPSGUI = 60;

    /// <summary>
    /// Starting cap for a level name that MaintainLevelMaxLiveSoldierCount has not seen yet.
    /// GetMaxLiveSoldierCount also returns it for such levels.
    /// </summary>
    private int levelDefaultMaxSoldiers = 30;
    /// <summary>
    /// Floor for the per-level cap. The coroutine lowers a cap only while it is above this value,
    /// and GetMaxLiveSoldierCount clamps up to it.
    /// </summary>
    private int minimumLiveSoldierLimit = 20;

    /// <summary>
    /// When true, GetFullVersion appends " DEVELOPMENT".
    /// </summary>
    private bool developmentVersion = false; // false in build

    /// <summary>
    /// Matched against each Translation component's languageCode in InitTranslations; "en" is the
    /// fallback.
    /// </summary>
    public string languageCode = "en";
    public Font gameFont = null;
    public int  guiMaxY;
    /// <summary>
    /// Stays 0 until StartRoutine sets the single bit of the "Fighters" layer; for example, layer 9
    /// gives 512.
    /// </summary>
    public static LayerMask fighterLayerMask = 0;

    public int maxSoldiersInGame = 100;
    public int maxInitialSoldiers = 100;
    public int minInitialSoldiers =  50;
    public int maxWinnerAddSoldiers = 8;
    public int maxLoserAddSoldiers = 16;

    public BattleScreenshotMode settingsBattleScreenshotMode = BattleScreenshotMode.Auto;
    public bool autoBattleScreenshots = true;
    public float autoBattleScreenshotTimeLimit = 0.35f;

    // Ask for user's app rating at most every gameStartCount
    public bool askRating = true;
    // Ask for user's app rating as early as askRatingMinPlayingTimeSeconds
    public int askRatingMinPlayingTimeSeconds = 300;
    // Total count of game starts.
    public int gameStartCount = 0;

    /// <summary>
    /// GetAdHeight scales this by LargeFontMultiplier and truncates, so 75 × 1.5 = 112.5 gives 112.
    /// </summary>
    private int adHeight = 75; // Android

    private float     fullscreenAdShowTime = 0;

    //***********READ THIS WHEN ADDING FILES******************
    //prefabs and scripts, that need (re)creation after scene change, are originally created in startmenu prefab. 
    //These need to have DontDestroyOnLoad and singleton implementation.
    //(do NOT put prefabs to here if you add/change them in scene. They are lost.)
    //after these are made they must be destroyed whenever main menu is created.
    //************************************************************

    public float FullscreenAdShowTime
    {
        get
        {
            return fullscreenAdShowTime; 
        }
    }

    public float FullscreenAdShowMinDuration
    {
        get // 4.9f - hard coded in framework...
        {
            return 4.9f;
        }
    }

    public string GameVersion { get { return this.gameVersion; } }

    /// <summary>
    /// Set by UpdatePlayerStats: true only when the player's team wins. A tie or loss sets false.
    /// AskAppRating requires it.
    /// </summary>
    public bool LastBattleWon { get; private set; }
    /// <summary>
    /// Set once by OnObsoleteClientNotified and never cleared here.
    /// </summary>
    public bool ObsoleteClientNotified { get; private set; }
    /// <summary>
    /// Set by OnObsoleteClient, which StartRoutine registers on Dir.am's ObsoleteClientCallbacks.
    /// </summary>
    public bool ObsoleteClient { get; private set; }

    public float SkillLevelRookie { get { return skillLevelRookie; } }
    public float SkillLevelSeasoned { get { return skillLevelSeasoned; } }
    public float SkillLevelVeteran { get { return skillLevelVeteran; } }
    public float SkillLevelElite { get { return skillLevelElite; } }
    public float SkillLevelCommando { get { return skillLevelCommando; } }
    public float SkillLevelHero { get { return skillLevelHero; } }

    public GraphicsLevelType GraphicsLevel
    {
        get
        {
            return this.graphicsLevel;
        }
        set
        {
            this.graphicsLevel = value;
        }
    }

    public Texture2D cameraFadeTexture;

    public FenvizoTeam teamArdalean;
    public FenvizoTeam teamChedirrean;
    private GameObject teamArdaleanObj;
    private GameObject teamChedirreanObj;
    /// <summary>
    /// Ascending upper bounds of the skill bands shared by GetSkillLevel, GetSkillDescription,
    /// GetSkillLevelDescription and GetSkillLevelNumber. A skill belongs to the first bound it is
    /// strictly below, and anything at or above 0.9 falls in the last band.
    /// </summary>
    float skillLevelRookie = 0.2f;
    float skillLevelSeasoned = 0.4f;
    float skillLevelVeteran = 0.6f;
    float skillLevelElite = 0.8f;
    float skillLevelCommando = 0.9f;
    float skillLevelHero = 1.0f;

    private GameMode _currentMode;
    public GameMode CurrentMode
    {
        get
        {
            return this._currentMode;
        }
        // Only code in this class changes the mode. Assigning the current value returns early, and
        // there is no other side effect besides storing it.
        private set
        {
            if (value == this._currentMode)
            {
                return;
            }
            this._currentMode = value;
        }
    }

	/// <summary>
	/// StartRoutine loads each weapon's texture and then sorts this list with
	/// Weapon.CompareByOrder, so later iteration follows that order. GetWeapon searches it linearly
	/// by weaponId.
	/// </summary>
	public List<Weapon> allWeapons;
	
	/// <summary>
	/// Each prefab below is instantiated exactly once in StartRoutine, stored in Dir or a local,
	/// and marked DontDestroyOnLoad. The translations prefab is not instantiated; its components
	/// are read directly.
	/// </summary>
	public Translation translationsPrefab;
	public FenvizoInputController inputControllerPrefab;
	public StrategicInputController strategicInputControllerPrefab;
	public FenvizoMap fenvizoMapPrefab;
	public MenuManager menuManagerPrefab;
	public EventSystem eventSystemPrefab;
	public CampaignManager campaignManagerPrefab;
	public ElriNex.AccountManager accountManagerPrefab;
    public ElriNex.WebAccounts webAccountsPrefab;
    public ElriNex.WebScores webScoresPrefab;
	public StrategyHUD strategyHUDPrefab;
	public BattleHUD battleHUDPrefab;
	public IAPManager iapManagerPrefab;
	public AdManager adManagerPrefab;
	public QuickMatchManager qmmPrefab;
	public SocialManager socialManagerPrefab;
	public HighscoresManager highscoresManagerPrefab;

	/// <summary>
	/// Set when the rating menu is shown; nothing here resets it, so AskAppRating returns false for
	/// the rest of the run.
	/// </summary>
	private bool ratingAsked = false;

    private GraphicsLevelType graphicsLevel = GraphicsLevelType.High;

    public enum GraphicsLevelType {Normal, High};

    /// <summary>
    /// Filled by InitBattleMode from the LevelPlayableArea collider, or a 200×0×200 box at the
    /// origin when that is missing.
    /// </summary>
    [HideInInspector]
    public Bounds levelBounds;

    public TestMode testMode = TestMode.Off;

    /// <summary>
    /// Computed once in StartRoutine. It is exposed only when it exceeds 1, which also switches
    /// largeFonts on.
    /// </summary>
    private float largeFontMultiplier = 1.0f;
    bool largeFonts = false;
    public bool LargeFonts { get { return largeFonts; } }

    // Float with which font and rect sizes are multiplied in large DPI displays.
    public float LargeFontMultiplier
    {
        get
        {
            if (!largeFonts)
            {
                return 1f;
            }
            return largeFontMultiplier;
        }
    }

    /// <summary>
    /// Invoked by ChangeMainPlayer after Dir.Player is swapped and before the change is saved.
    /// </summary>
    public System.Action PlayerChangedCallbacks;
    
    public FenvizoTeam TeamArdalean
    {
        get
        {
            return this.teamArdalean;
        }
        private set
        {
            this.teamArdalean = value;
        }
    }

    public FenvizoTeam TeamChedirrean
    {
        get
        {
            return this.teamChedirrean;
        }
        private set
        {
            this.teamChedirrean = value;
        }
    }
    
    /// <summary>
    /// Reset to false by InitBattleMode and set true by the first OnTeamLost. It ends the
    /// soldier-cap coroutine. It also stays true across the following menu load, where it allows
    /// the interstitial ad.
    /// </summary>
    bool battleDone = false;
    /// <summary>
    /// Keyed by loaded scene name. Because this object persists, caps learned in one battle carry
    /// into later battles on the same level for the rest of the run.
    /// </summary>
    public Dictionary<string, int> levelMaxLiveSoldiers = new Dictionary<string, int>();

    /// <summary>
    /// Cleared on every menu scene load and set at the end of InitStrategicMode; StartCampaign and
    /// StartQuickMatch re-run that init when it is false.
    /// </summary>
    private bool strategicModeInitialized = false;

    /// <summary>
    /// The FramesPerSecond component on this same object; its readFPS and updateInterval drive the
    /// soldier-cap coroutine.
    /// </summary>
    private FramesPerSecond fpsCounter;
    private string loadLevelName = null;

    /// <summary>
    /// Counts battles since launch, so the control-type analytics event is sent only after the
    /// first one.
    /// </summary>
    private int gameSessionBattleCount = 0;

    /// <summary>
    /// Scaled once in StartRoutine when large fonts apply, e.g. 20 × 1.5 = 30, and copied into each
    /// style from GetSmallButtonStyle.
    /// </summary>
    int smallButtonFontSize = 20;

    public bool keyControlsAvailable = false;

    /// <summary>
    /// Zero means Screen.dpi has not been read yet; the DPI getter fills it on first use.
    /// </summary>
    private float _dpi = 0f;

    public bool StrategicObjectsEnabled
    {
        get
        {
            // && binds tighter than ||, so this is true when the start menu is enabled and busy in
            // StartMenu mode, or when battleStartingMenu is enabled in any mode, or when the mode
            // is CampaignStrategy.
            if (CurrentMode == GameMode.StartMenu
                && Dir.mm.IsMenuEnabled(Dir.mm.startMenu) && Dir.mm.startMenu.currentOperation != ElriNex.WindowController.WindowOperation.none
                || Dir.mm.IsMenuEnabled(Dir.mm.battleStartingMenu)
                || CurrentMode == GameMode.CampaignStrategy
                )
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Returns the first weapon with a matching id, or logs an error and returns null when none
    /// matches.
    /// </summary>
    public Weapon GetWeapon(int id)
    {
        foreach (Weapon w in this.allWeapons)
        {
            if (w.weaponId == id)
            {
                return w;
            }
        }
        
        Debug.LogError("GameManager::GetWeapon - weapon not found with id " + id);
        return null;
    }

    public void UnlockWeapon(Weapon weapon)
    {
        // The check uses the player's diamond count before any deduction; with too few, nothing is
        // changed. For example, 120 diamonds and a cost of 100 leaves 20.
        if (Dir.Player.Diamonds < weapon.diamondCost)
        {
            Debug.LogError("GameManager::UnlockWeapon - player " + Dir.Player + " has less diamonds than cost "
                + weapon.diamondCost + " of " + weapon.name + ". Not adding.");
            return;
        }
        Dir.Player.Diamonds = Dir.Player.Diamonds - weapon.diamondCost;
        Dir.Player.AddUnlockedWeapon(weapon.weaponId);
        // After the unlock is recorded, the weapon is handed to the player's campaign team.
        // OnPlayerUpdated then saves and, if needed, syncs the new balance.
        Dir.cm.playersTeam.FirstDeliverWeapons(weapon);
        OnPlayerUpdated();
    }

    private void SetMenuFPS()
    {
        Application.targetFrameRate = targetFPSGUI;
    }

    private void SetDefaultFPS()
    {
        Application.targetFrameRate = targetFPSMobile;
    }
    
    public bool IsDevelopmentVersion()
    {
        return this.developmentVersion;
    }

    public int GetAdHeight()
    {
        // Scales the fixed ad height the same way fonts are scaled, so taller text layouts reserve
        // a proportionally taller ad strip.
        return (int)(adHeight * LargeFontMultiplier);
    }

    public OurPlayerInfo GetNewPlayer()
    {
        OurPlayerInfo newInfo = new OurPlayerInfo();
        // Random.Range with int arguments excludes the upper bound, so the suffix runs from 0 to
        // 9999999.
        newInfo.PublicName = "Guest " + Random.Range(0, 10000000);
        newInfo.CountryCode = Dir.gm.GetDefaultCountryCode();
        return newInfo;
    }

    // Use this for initialization
    void Awake()
    {
        // Setup runs in a coroutine so it can wait frames for Dir.Cam before touching anything
        // that depends on it.
        StartCoroutine(this.StartRoutine());
    }

	IEnumerator StartRoutine()
	{
        // Yields one frame at a time until Dir.Cam is assigned; no manager is created before that.
        while (Dir.Cam == null)
        {
            yield return true;
        }

        CurrentMode = GameMode.StartMenu;

        // The login branch at the end of this routine tests this new object's credentials and
        // name.
        Dir.Player = GetNewPlayer();
        guiMaxY = Screen.height;
        // Keeping this object alive across scene loads lets OnLevelWasLoaded and this class's
        // coroutines keep running between menus and battles.
        DontDestroyOnLoad(transform.gameObject);
        fighterLayerMask = 1 << LayerMask.NameToLayer("Fighters");

        SetDefaultFPS();        
            
        foreach (Weapon w in allWeapons)
        {
			w.LoadTexture();
		}
        allWeapons.Sort(Weapon.CompareByOrder);

        keyControlsAvailable = false;

        // Example: DPI 320 on a 1080-pixel-high screen fails the first three tiers and matches the
        // 1.5 tier, so largeFonts turns on and small buttons grow from 20 to 30.
        largeFontMultiplier = FontSizeMultiplier(DPI, Screen.height);
        if (largeFontMultiplier > 1)
        {
            largeFonts = true;
        }
        if (largeFonts)
        {
            smallButtonFontSize = (int)(LargeFontMultiplier * smallButtonFontSize);
        }

        //** START MENU **********************************
        Dir.am = Instantiate(this.accountManagerPrefab);
        // Every account callback is registered before the login or registration requests later in
        // this routine, so their results always reach these handlers.
        Dir.am.PlayerUpdatedCallbacks += OnAccountUpdated;
        Dir.am.AnotherPlayerCallbacks += OnAnotherPlayer;
        Dir.am.LoginFailedCallbacks += OnLoginFailed;
        Dir.am.LoginCallbacks += OnPlayerLoggedIn;
        Dir.am.ObsoleteClientCallbacks += OnObsoleteClient;
        DontDestroyOnLoad(Dir.am);
        
        Dir.sm = Instantiate(this.socialManagerPrefab);
        DontDestroyOnLoad(Dir.sm);

		// The event system and the next objects are persisted through their GameObjects, because
		// their components alone would not carry the scene objects across loads.
		Dir.es = Instantiate(this.eventSystemPrefab);
		DontDestroyOnLoad(Dir.es.gameObject);
		
		Dir.mm = Instantiate(this.menuManagerPrefab);
		DontDestroyOnLoad(Dir.mm.gameObject);
		
		Dir.ic = Instantiate(this.inputControllerPrefab);
		// Created inactive; InitBattleMode enables it for a battle, and SuppressBattleMode
		// disables it again.
		Dir.ic.gameObject.SetActive(false);
		DontDestroyOnLoad(Dir.ic.gameObject);

        Dir.map = Instantiate(this.fenvizoMapPrefab);
        Dir.map.name = "MAP";
        // Init and callback registration run while the map is still active; it is then hidden
        // until InitStrategicMode shows it in campaign strategy.
        Dir.map.Init();
        Dir.map.RegisterCallbacks();
        Dir.map.gameObject.SetActive(false);
		DontDestroyOnLoad(Dir.map.gameObject);

        Dir.sic = Instantiate(this.strategicInputControllerPrefab);
        // Same pattern as the map: initialized and registered, then hidden until InitStrategicMode
        // activates it in campaign strategy.
        Dir.sic.Init();
        Dir.sic.RegisterCallbacks();
        Dir.sic.gameObject.SetActive(false);
		DontDestroyOnLoad(Dir.sic.gameObject);
		
        Dir.iap = Instantiate(this.iapManagerPrefab);
        // Purchasing is initialized as soon as the IAP manager exists, before any menu is shown.
        Dir.iap.InitializePurchasing();
        DontDestroyOnLoad(Dir.iap);

        Dir.cm = Instantiate(this.campaignManagerPrefab);
        Dir.cm.Init();
		DontDestroyOnLoad(Dir.cm.gameObject);

		ElriNex.WebAccounts wa = Instantiate(this.webAccountsPrefab);
        // Both web clients get the game version before they are persisted.
        wa.appVersion = this.GameVersion;
		DontDestroyOnLoad(wa);

		ElriNex.WebScores ws = Instantiate(this.webScoresPrefab);
        ws.appVersion = this.GameVersion;
		DontDestroyOnLoad(ws); 

        Dir.shud = Instantiate(this.strategyHUDPrefab);
        // Callbacks are registered before Init here, and the HUD stays hidden until
        // InitStrategicMode calls ActivateWindow.
        Dir.shud.RegisterCallbacks();
        Dir.shud.Init();
        Dir.shud.gameObject.SetActive(false);
        DontDestroyOnLoad(Dir.shud);

        Dir.bhud = Instantiate(this.battleHUDPrefab);
        Dir.bhud.RegisterCallbacks();
        Dir.bhud.gameObject.SetActive(false);
        DontDestroyOnLoad(Dir.bhud);

        Dir.adm = Instantiate(this.adManagerPrefab);
        // Both handlers schedule menu music: after 10 s when the ad was shown and after 0.5 s when
        // it failed. This is needed because the ad path in OnLevelWasLoaded skips starting music.
        Dir.adm.InterstitialShownHandlers += OnInterstitialShown;
        Dir.adm.InterstitialShowFailedHandlers += OnInterstitialShowFailed;
        DontDestroyOnLoad(Dir.adm);

        Dir.qmm = Instantiate(this.qmmPrefab);
        DontDestroyOnLoad(Dir.qmm);

        Dir.hsm = Instantiate(this.highscoresManagerPrefab);
        DontDestroyOnLoad(Dir.hsm);

        // Runs after all managers exist and before InitStrategicMode, which reads the MusicPlayer
        // singleton.
        RemoveDuplicateMusicPlayer();

        // Order matters: translations are set before any menu text, SuppressBattleMode needs
        // Dir.ic created above, and InitStrategicMode uses Dir.sic, Dir.map, Dir.mm and Dir.shud.
        InitTranslations();
		InitParticleSystem();
		SuppressBattleMode();
        InitStrategicMode();

        fpsCounter = this.transform.GetComponent<FramesPerSecond>();
        if (fpsCounter == null)
        {
            Debug.LogError("GameManager::StartRoutine - could not set FPS counter as component was not found!");
        }

        // The analytics build array holds the version twice.
        GameAnalyticsSDK.GameAnalytics.SettingsGA.Build = new string[] { GameVersion, GameVersion };

        // A player with credentials either logs in with the first effective credential or, when a
        // session already exists, is just added as active. A player without credentials but with a
        // name is registered as a new account with the session cleared. A player with neither gets
        // no account call.
        if (Dir.Player.HasEffectiveCredentials())
        {
            if (Dir.Player.ActiveSession == null)
            {
                Dir.am.LoginPlayer(Dir.Player, Dir.Player.effectiveCredentials[0]);
            }
            else
            {
                Dir.am.AddActivePlayer(Dir.Player);
            }
            if (!string.IsNullOrEmpty(Dir.Player.fbId))
            {
                Dir.sm.EnableFB(Dir.Player);
            }
            if (!string.IsNullOrEmpty(Dir.Player.gcId))
            {
                // GC detection happens automatically with iOS SDK.
            }
            if (!string.IsNullOrEmpty(Dir.Player.gpgId))
            {
                Dir.sm.EnableGPG(Dir.Player);
            }
        }
        else if (!string.IsNullOrEmpty(Dir.Player.PublicName))
        {
            Dir.Player.session = null;
            Dir.am.RegisterAccount(Dir.Player);
        }
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("GameRun", gameStartCount);
        // The start menu is shown last, after the login or registration request has been sent.
        ShowStartMenu();
    }

    public string GetOS()
    {
        // Returns the same platform string on every device.
        string platform = "Android";
        return platform;
    }

    /// <summary>
    /// Takes the first run of digits in SystemInfo.operatingSystem, e.g. "Android OS 9 / API-28"
    /// gives 9. It falls back to 7 when there are no digits or the digits overflow int.parse.
    /// </summary>
    public int GetIosVersion()
    {
        string os = SystemInfo.operatingSystem.ToString();
        string version = System.Text.RegularExpressions.Regex.Match(os, @"\d+").ToString();
        if (!string.IsNullOrEmpty(version))
        {
            int numVersion;
            bool parseSucceeded = int.TryParse(version, out numVersion);
            if (parseSucceeded)
            {
                return numVersion;
            }
            Debug.LogError("GameManager::GetIosVersion - could not parse integer from '" + version + "'.");
        }
        else
        {
            Debug.LogError ("GameManager::GetIosVersion - could not find first number from OS string '" + os + "'.");
        }
        return 7;
    }

    public void ChangeMainPlayerWithCredential(ElriNex.Credential cred)
    {
        // The credential is attached to a fresh guest, which is made Dir.Player before LoginPlayer
        // runs. This matters because OnLoginFailed ignores failures for any account that is not
        // the current Dir.Player.
        OurPlayerInfo newMain = GetNewPlayer();
        newMain.AddAddqCredential(cred);
        ChangeMainPlayer(newMain);
        Dir.am.LoginPlayer(newMain, cred);
    }

    /// <summary>
    /// Swaps the main player. The new one is added to Dir.am's active players before the old one is
    /// removed, then the callbacks fire and OnPlayerUpdated saves and syncs the result.
    /// </summary>
    public void ChangeMainPlayer(OurPlayerInfo newMainPlayer)
    {
        OurPlayerInfo oldMain = Dir.Player;
        Dir.Player = newMainPlayer;
        Dir.Player.UnlockedWeapons = Dir.Player.UnlockedWeapons;
        // Only an empty country code is replaced; an existing one from the account is kept.
        if (string.IsNullOrEmpty(Dir.Player.CountryCode))
        {
            Dir.Player.CountryCode = GetDefaultCountryCode();
        }
        if (Dir.Player.ActiveSession != null)
        {
            Dir.am.AddActivePlayer(Dir.Player);
        }
        if (oldMain != null)
        {
            Dir.am.RemoveActivePlayer(oldMain);
        }
        if (PlayerChangedCallbacks != null)
        {
            PlayerChangedCallbacks();
        }
        OnPlayerUpdated();
    }

    public string GetDefaultCountryCode()
    {
        string countryCode = null;
        // Reads java.util.Locale.getDefault().getCountry() through the Android Java bridge. The
        // using blocks dispose the Java references, and an empty result falls back to "US".
        using (AndroidJavaClass localeClass = new AndroidJavaClass("java.util.Locale"))
        {
            using (AndroidJavaObject locale = localeClass.CallStatic<AndroidJavaObject>("getDefault", new object[0]))
            {
                countryCode = locale.Call<string>("getCountry", new object[0]);
            }
        }
        if (string.IsNullOrEmpty(countryCode))
        {
            countryCode = "US";
        }
        return countryCode;
    }

    public static TextureFormat GetResourceTextureFormat()
    {
        return TextureFormat.RGB565;
    }

    public float DPI
    {
        get
        {
            // Screen.dpi is read once. If it is 0, the fallback below is stored instead, so the
            // value is never read again.
            if (_dpi == 0f)
            {
                _dpi = Screen.dpi;
                if (_dpi == 0)
                {
                    // Assume DPI of Samsung Galaxy S7 edge.
                    _dpi = 219f;
                }
            }
            return _dpi;
        }
    }

    /// <summary>
    /// The first matching tier wins, from largest to smallest: dpi 420 on a 1920-high screen gives
    /// 2.0, dpi 280 at 800 gives 1.2, dpi 210 at 640 gives 1.1, and anything at 200 dpi or below
    /// gives 1. The height tests read Screen.height.
    /// </summary>
    public static float FontSizeMultiplier(float dpi, int screenHeight)
    {
        if (dpi >= 500 && Screen.height >= 1400)
        {
            return 2.9f;
        }
        else if (dpi >= 250 && Screen.height >= 1400)
        {
            return 2.0f;
        }
        else if (dpi > 300 && Screen.height > 1100)
        {
            return 1.75f;
        }
        else if (dpi >= 250 && Screen.height > 920)
        {
            return 1.5f;
        }
        else if (dpi > 250 && Screen.height > 700)
        {
            return 1.2f;
        }
        else if (dpi > 200 && Screen.height >= 600)
        {
            // OnePlus One, Galaxy S6
            if (dpi > 300)
            {
                return 1.2f;
            }
            return 1.1f;
        }
        return 1f;
    }

    private void InitTranslations()
    {
        string backupLangCode = "en";
        Translation backupTranslation = null;
        Dir.t = null;
        // Reads the components on the prefab asset itself. If two share a code, the last one wins,
        // and if neither the chosen code nor "en" exists, Dir.t stays null.
        Translation[] translations = translationsPrefab.GetComponents<Translation>();
        foreach (Translation t in translations)
        {
            if (t.languageCode == languageCode)
            {
                Dir.t = t;
            }
            if (t.languageCode == backupLangCode)
            {
                backupTranslation = t;
            }
        }
        if (Dir.t == null)
        {
            Dir.t = backupTranslation;
            Debug.LogError("GameManager::InitTranslations - Translation not found with lang code " + languageCode + ", set to default " + backupTranslation);
        }
    }

    public void ShowStartMenu()
    {
        CurrentMode = GameMode.StartMenu;
        Dir.mm.ShowStartMenu();
    }

    public void StartCampaign()
    {
        // The mode changes before menus are swapped, so code reacting to the menu change already
        // sees CampaignStrategy.
        CurrentMode = GameMode.CampaignStrategy;
        SetDefaultFPS();
        Dir.mm.DisableMenus();
        Dir.cm.ShowMenus();
        if (!strategicModeInitialized)
        {
            InitStrategicMode();
        }
        // DayStart is run on this object rather than the campaign manager, and only until the
        // campaign's startup operations are marked done.
        if (!ElriNex.Singleton<CampaignManager>.Instance.campaingStartupOperationsDone)
        {
            StartCoroutine(ElriNex.Singleton<CampaignManager>.Instance.DayStart());
        }
    }

    public void StartQuickMatch()
    {
        CurrentMode = GameMode.QuickMatch;
        SetDefaultFPS();

        // The quick-match manager is initialized before the checks below, which call its
        // GetEnemyWeapons.
        Dir.qmm.Init();
        if (!strategicModeInitialized)
        {
            InitStrategicMode();
        }

        // Check if there are new weapons unlocked.
        if (Dir.Player.QMNumber != 0
            && !ElriNex.Collections.SameContents((Dir.qmm.GetEnemyWeapons(Dir.Player.QMNumber)),
                    (Dir.qmm.GetEnemyWeapons(Dir.Player.QMNumber - 1)))
            )
        {
            List<Weapon> list = Dir.qmm.GetEnemyWeapons(Dir.Player.QMNumber);
            Dir.mm.ShowEnemyUnlockedWeaponMenu(list[list.Count - 1]);
        }
        // Check if there are new weapons from campaign mode unlocked.
        else if (Dir.cm.NewAvailableWeapons.Count > 0)
        {
            Dir.cm.EnableWeaponAvailableMenu(Dir.cm.NewAvailableWeapons[Dir.cm.NewAvailableWeapons.Count - 1]);
        }
        else if (AskAppRating())
        {
            this.ratingAsked = true;
            Dir.mm.ShowAskRatingMenu();
        }
        else
        {
            Dir.mm.ShowQuickMatchMenu();
        }
    }

    public void StartQuickMatchBattle(FenvizoArmy ardaleanArmy, FenvizoArmy chedirreanArmy)
    {
        CurrentMode = GameMode.QuickGameBattle;
        // The match counter advances and the quick-match fields reset before the battle starts;
        // OnPlayerUpdated saves this state first.
        Dir.Player.QMNumber++;
        Dir.Player.QMSoldiers = 1;
        Dir.Player.QMEnemies = null;
        OnPlayerUpdated();

        SetDefaultFPS();
        Dir.cm.StartQuickBattle(ardaleanArmy, chedirreanArmy);
    }

    public float GetCurrentFPS()
    {
        return this.fpsCounter.readFPS;
    }

    void PlaceSoldiersToSpawnAreas()
    {
        // A coin flip picks which spawn group the Ardalean army gets: a draw above 0.5 sends it to
        // group 2, and the Chedirrean army always gets the other group.
        float rand = Random.Range(0.0f, 1.0f);
        int spawnAreaToFirstArmy = 1;
        if (rand > 0.5)
        {
            spawnAreaToFirstArmy = 2;
        }
        int spawnAreaToSecondArmy = 2;
        if (spawnAreaToFirstArmy == 2)
        {
            spawnAreaToSecondArmy = 1;
        }

        GameObject[] allSpawns;
        // Spawns are recognized only by the Respawn tag plus the exact names Team1Spawn and
        // Team2Spawn; other tagged objects are logged and ignored.
        allSpawns = GameObject.FindGameObjectsWithTag("Respawn");
        int team1Spawns = 0;
        int team2Spawns = 0;
        foreach (GameObject respawn in allSpawns)
        {
            if (respawn.name.CompareTo("Team1Spawn") == 0)
            {
                ++team1Spawns;
            }
            else if (respawn.name.CompareTo("Team2Spawn") == 0)
            {
                ++team2Spawns;
            }
            else
            {
                Debug.LogWarning("GameManager: unregognized object " + respawn.name + " tagged as Respawn");
            }
        }
        // If either group is empty, no soldier is placed at all and the armies are left unplaced.
        if (team1Spawns == 0 || team2Spawns == 0)
        {
            Debug.LogError("GameManager: no spawns defined for either team 1:" + team1Spawns + " or team2:" + team2Spawns);
            Debug.LogError("Cannot place soldiers!");
            return;
        }

        //** Create gameobject lists so they can be processed independently.
        GameObject[] team1Spawnlist = new GameObject[team1Spawns];
        // A first pass counts the spawns to size the arrays, and a second pass fills them.
        GameObject[] team2Spawnlist = new GameObject[team2Spawns];
        // The counters are reset here and reused as write indices for the second pass.
        team1Spawns = team2Spawns = 0;
        foreach (GameObject respawn in allSpawns)
        {
            if (respawn.name.CompareTo("Team1Spawn") == 0)
            {
                team1Spawnlist.SetValue(respawn, team1Spawns++);
            }
            else if (respawn.name.CompareTo("Team2Spawn") == 0)
            {
                team2Spawnlist.SetValue(respawn, team2Spawns++);
            }
        }
        //** Start the coroutines.
        StartCoroutine(TeamArdalean.ArmyInBattle.PlaceSoldiersToSpawnAreas(spawnAreaToFirstArmy == 1 ? team1Spawnlist : team2Spawnlist));
        StartCoroutine(TeamChedirrean.ArmyInBattle.PlaceSoldiersToSpawnAreas(spawnAreaToSecondArmy == 1 ? team1Spawnlist : team2Spawnlist));
    }

    void InitParticleSystem()
    {
        // Looks for the emitter by name in the scene loaded at startup. Once found, it is stored
        // in the static bullet field and persisted so later scenes keep it.
        GameObject emitterObject = GameObject.Find("SparkEmitter");
        if (emitterObject != null)
        {
            EmitterController emitter = emitterObject.GetComponent<EmitterController>();
            if (emitter == null)
            {
                Debug.LogWarning("FenvizoManager : SparkEmitter does not contain EmitterController!");
            }
            else
            {
                OrdinaryBullet.sparkEmitterController = emitter;
                DontDestroyOnLoad(emitterObject);
            }
        }
        else
        {
            Debug.LogWarning("FenvizoController : SparkEmitter not found from scene!");
        }
    }

    IEnumerator FreeUnusedAssets()
    {
        // The unload is waited on first, so the managed collection afterwards also reclaims memory
        // released by it.
        AsyncOperation async = Resources.UnloadUnusedAssets();
        while (!async.isDone)
        {
            yield return async;
        }
        System.GC.Collect();
    }

    private void OnLevelWasLoaded(int level)
    {
        // Scene names containing "Menu" or "GameStart" take the menu path; every other scene is
        // treated as a battle.
        string levelName = Application.loadedLevelName;

        // Runs on every scene load, on both paths.
        StartCoroutine(FreeUnusedAssets());
		
        if (levelName.IndexOf("Menu") != -1 || levelName.IndexOf("GameStart") != -1)
        {
			strategicModeInitialized = false;
			SuppressBattleMode();
            // The ad is shown only to players without purchases, after a finished battle, and on a
            // later launch or after 300 real seconds. That path passes false so menu music is left
            // to the ad callbacks.
            if (!Dir.Player.HasPurchases && battleDone
                && (this.gameStartCount >= 1 || Time.realtimeSinceStartup > 300f))
            {
                Dir.adm.ShowInterstitialAd();
                InitStrategicMode(false);
            }
            else
            {
                // Without an ad, the rating prompt may be shown before strategy mode is
                // re-initialized and menu music starts.
                if (AskAppRating())
                {
                    this.ratingAsked = true;
                    Dir.mm.ShowAskRatingMenu();
                }
                InitStrategicMode();
            }
        }
        else //level gets loaded for battle
        {
            // Mirrors the mapping InitBattleMode repeats. A battle scene loaded from StartMenu
            // matches neither pair and keeps its mode.
            if (CurrentMode == GameMode.CampaignStrategy || CurrentMode == GameMode.CampaignBattle)
            {
                CurrentMode = GameMode.CampaignBattle;
            }
            else if (CurrentMode == GameMode.QuickMatch || CurrentMode == GameMode.QuickGameBattle)
            {
                CurrentMode = GameMode.QuickGameBattle;
            }
            else
            {
                Debug.LogError("GameManager::OnLevelWasLoaded - level " + levelName + " loaded while current mode is " + CurrentMode + ", can't change mode!");
            }
            InitBattleMode();
        }
    }

    /// <summary>
    /// The name is stored, and Unity's load then triggers OnLevelWasLoaded here, because this
    /// object persists.
    /// </summary>
    public void LoadLevel(string levelName)
    {
        loadLevelName = levelName;
        Application.LoadLevel(levelName);
    }
    
    private void InitStrategicMode(bool startMenuMusic = true)
    {
        // Leaves any battle mode for its strategy pair; StartMenu and the strategy modes stay as
        // they are.
        if (CurrentMode == GameMode.QuickGameBattle)
        {
            CurrentMode = GameMode.QuickMatch;
        }
        else if (CurrentMode == GameMode.CampaignBattle)
        {
            CurrentMode = GameMode.CampaignStrategy;
        }
        SetDefaultFPS();
		
		// Clears any target left on Dir.sic from before.
		Dir.sic.Target = null;
		
        // The map, Dir.sic and the strategy HUD come up only in campaign strategy with no menu
        // open; otherwise they stay as they were.
        if (!Dir.mm.IsAnyMenuActive() && CurrentMode == GameMode.CampaignStrategy)
        {
            Dir.map.gameObject.SetActive(true);
            Dir.sic.enabled = true;
            Dir.sic.gameObject.SetActive(true); //useless and it gets screwed up in battle mode
            Dir.shud.ActivateWindow();
        }

        // If menu music is not already playing, the current music fades over 0.5 s. Menu music is
        // then started 1 s later, by name through Invoke, unless startMenuMusic is false.
        if (!ElriNex.Singleton<MusicPlayer>.Instance.IsPlayingMenuMusic())
        {
            ElriNex.Singleton<MusicPlayer>.Instance.FadeOut(0.5f);

            if (startMenuMusic)
            {
                ElriNex.Singleton<MusicPlayer>.Instance.Invoke("StartMenuMusic", 1.0f);
            }
        }
        // Marked only after everything above has run.
        strategicModeInitialized = true;
    }

    private void InitBattleMode()
    {
        if (CurrentMode == GameMode.CampaignStrategy || CurrentMode == GameMode.CampaignBattle)
        {
            CurrentMode = GameMode.CampaignBattle;
        }
        else if (CurrentMode == GameMode.QuickMatch || CurrentMode == GameMode.QuickGameBattle)
        {
            CurrentMode = GameMode.QuickGameBattle;
        }
        else
        {
            Debug.LogError("GameManager::InitBattleMode - invalid game mode " + Dir.gm.CurrentMode);
        }
        SetDefaultFPS();

		// Must be reset before MaintainLevelMaxLiveSoldierCount starts below, whose loop exits at
		// once while battleDone is true.
		battleDone = false;

        ElriNex.Singleton<Share>.Instance.AllocateTextures();
		
		Resume3DSounds();

        GameObject playArea = GameObject.Find("LevelPlayableArea");
        if (playArea == null)
        {
            Debug.LogError("GameManager::InitBattleMode - no LevelPlayableArea defined in level.");
        }
        // Without a playable-area object or its collider, bounds fall back to a flat 200×200
        // square centred on the origin.
        if (playArea == null || playArea.GetComponent<Collider>() == null)
        {
            Debug.LogError("GameManager::InitBattleMode - LevelPlayableArea did not have a collider! Setting 200x200 area to origo.");
            levelBounds = new Bounds(Vector3.zero, new Vector3(200, 0, 200));
        }
        else
        {
            this.levelBounds = playArea.GetComponent<Collider>().bounds;
        }
		
        // Static counter reset so explosion lights from the previous battle do not count against
        // this one.
        ExplosionAffector.activeExplosionLightCount = 0;

		teamArdalean.EnableBattleMode();
		teamChedirrean.EnableBattleMode();
		
		FenvizoArmy playersArmy = ElriNex.Singleton<CampaignManager>.Instance.playersTeam.ArmyInBattle;

        //** Select sole soldier for this player.
        if (playersArmy.PlayersSoldier == null)
        {
			// A soldier is picked only when the army has none assigned yet.
			playersArmy.AssignBestSoldierForPlayer();
        }
		
		//** Start automatic spawn coroutine and place initial soldiers
        PlaceSoldiersToSpawnAreas();

		// ** Assign selected soldier last so IF they die immediately displayed death statistics are correct
		// ** (as they rely on selectedSoldier to have correct team).
		AssignSoldierForPlayer(playersArmy.PlayersSoldier);
        
        // The camera and input controller are enabled only after soldiers are placed and the
        // player's soldier is assigned.
        ElriNex.Singleton<CameraController>.Instance.enabled = true;

        // ** Init input controller and enable it.
        Dir.ic.enabled = true;
        // The GameObject is activated as well, because SuppressBattleMode deactivates both the
        // component and its object.
        Dir.ic.gameObject.SetActive(true);
		Dir.ic.BattleStart();
		
		// ** Start battle music
        ElriNex.Singleton<MusicPlayer>.Instance.FadeOut(0.5f);
        // The coroutine is keyed by the loaded scene name, the same key GetMaxLiveSoldierCount
        // reads.
        StartCoroutine(MaintainLevelMaxLiveSoldierCount(Application.loadedLevelName));

        // In test mode the finished menu appears at once, camera and input stay off, music fades,
        // and the battle is resolved by simulation instead of play.
        if (this.testMode != TestMode.Off)
        {
            Dir.mm.ShowBattleFinishedMenu();
            ElriNex.Singleton<CameraController>.Instance.enabled = false;
            Dir.ic.enabled = false;

            ElriNex.Singleton<MusicPlayer>.Instance.FadeOut(0.4f);

            EnterFastSimulation();
        }	
		else
		{
			ElriNex.Singleton<MusicPlayer>.Instance.Invoke("StartBattleMusic", 1.0f);
		}

        // Points of interest from earlier battles are cleared before menus close and play begins.
        PointsOfInterest.Clear();

        Dir.mm.DisableMenus();
    }

	/// <summary>
	/// Each updateInterval while a battle runs, the score for the current live count is reset
	/// whenever the count changes. It gains 1 when FPS is at or above target−2 and loses 10 when
	/// below. At +40 with the field at the cap, the cap rises by 1; at −40 it drops by 1 while
	/// above the floor. With a target of 30, 40 smooth intervals at a full cap of 30 raise it to
	/// 31, and four slow ones lower it to 29.
	/// </summary>
	IEnumerator MaintainLevelMaxLiveSoldierCount(string levelName)
	{
		float currentPerformanceScore = 0.0f;
		int currentScoreLiveSoldiers = 0;
        if (!this.levelMaxLiveSoldiers.ContainsKey(levelName))
        {
            this.levelMaxLiveSoldiers[levelName] = this.levelDefaultMaxSoldiers;
        }

		while (!battleDone)
		{
			int targetFPS = this.targetFPSPC;

            // ** Don't use standalone targets for mobile platforms. However, use them for computers
            // ** no matter what the platform is, as users might run Unity inside an emulator.
            targetFPS = this.targetFPSMobile;
			
			int soldiersOnField = teamArdalean.ArmyInBattle.GetLiveSoldiersOnField() + teamChedirrean.ArmyInBattle.GetLiveSoldiersOnField();
			int currentSoldierLimit = this.levelMaxLiveSoldiers[levelName];
            // Do not adjust soldier limits when in slow motion.
			if (Time.timeScale != 1.0f)
			{
				yield return true;
			}
			// ** Scenarios to wait for next check:
			// * We have less soldiers than before and FPS is high already
			else if (soldiersOnField < currentScoreLiveSoldiers && fpsCounter.readFPS > (targetFPS - 2))
			{
                yield return new WaitForSeconds(this.fpsCounter.updateInterval);
			}
			// * Level refinement completed, don't process anymore
			else if (soldiersOnField > currentSoldierLimit)
			{
                yield return new WaitForSeconds(this.fpsCounter.updateInterval);
			}
			else
			{
				if (soldiersOnField != currentScoreLiveSoldiers)
				{
					currentPerformanceScore = 0.0f;
					currentScoreLiveSoldiers = soldiersOnField;
				}
				if (this.fpsCounter.readFPS < (targetFPS - 2))
				{
					currentPerformanceScore -= 10.0f;
				}
				else
				{
					currentPerformanceScore++;
				}
				if (currentPerformanceScore >= 40 && soldiersOnField >= currentSoldierLimit)
				{
					// The score is not reset after a change, so while the count stays the same,
					// each later interval that still meets a threshold can adjust the cap again.
					this.levelMaxLiveSoldiers[levelName] = currentSoldierLimit + 1;
				}
				else if (currentPerformanceScore <= -40 && soldiersOnField <= currentSoldierLimit && currentSoldierLimit > this.minimumLiveSoldierLimit)
				{
					this.levelMaxLiveSoldiers[levelName] = currentSoldierLimit - 1;
				}
                yield return new WaitForSeconds(this.fpsCounter.updateInterval);
			}
		}
	}
	
	public int GetCurrentLiveSoldierCount()
	{
		int ardaleanSoldiersOnField = this.teamArdalean.ArmyInBattle.GetLiveSoldiersOnField();
		int chedirreanSoldiersOnField = this.teamChedirrean.ArmyInBattle.GetLiveSoldiersOnField();
		return ardaleanSoldiersOnField + chedirreanSoldiersOnField;
	}
	
	/// <summary>
	/// Unseen levels get the default, and stored caps are clamped to at least
	/// minimumLiveSoldierLimit, e.g. a stored 18 reads as 20.
	/// </summary>
	public int GetMaxLiveSoldierCount()
	{
		string levelName = Application.loadedLevelName;
		if (!this.levelMaxLiveSoldiers.ContainsKey(levelName))
		{
			return this.levelDefaultMaxSoldiers;
		}
		return Mathf.Max(this.levelMaxLiveSoldiers[levelName], this.minimumLiveSoldierLimit);
	}
	
	/// <summary>
	/// Refuses when the combined live count reaches the cap. Otherwise the side with fewer or equal
	/// live soldiers may spawn, and the larger side may spawn only when the other has nothing left
	/// to spawn. With 12 Ardalean and 10 Chedirrean under a cap of 30, Chedirrean may spawn, and
	/// Ardalean only once Chedirrean's GetSoldiersToSpawn is 0. On a tie both may.
	/// </summary>
	public bool CanSpawnSoldier(FenvizoArmy army)
	{
		FenvizoArmy ardaleanArmy = this.teamArdalean.ArmyInBattle;
		FenvizoArmy chedirreanArmy = this.teamChedirrean.ArmyInBattle;
		int ardaleanLiveSoldiers = ardaleanArmy.GetLiveSoldiersOnField();
		int ardaleanSoldiersLeft = ardaleanArmy.GetSoldiersToSpawn();
		int chedirreanLiveSoldiers = chedirreanArmy.GetLiveSoldiersOnField();
		int chedirreanSoldiersLeft = chedirreanArmy.GetSoldiersToSpawn();
		int totalLiveSoldiers = ardaleanLiveSoldiers + chedirreanLiveSoldiers;
		if (totalLiveSoldiers >= GetMaxLiveSoldierCount())
		{
			return false;
		}
		if (ardaleanLiveSoldiers <= chedirreanLiveSoldiers && army == ardaleanArmy)
		{
			return true;
		}
		if (chedirreanLiveSoldiers <= ardaleanLiveSoldiers && army == chedirreanArmy)
		{
			return true;
		}
		if (chedirreanSoldiersLeft == 0 && army == ardaleanArmy)
		{
			return true;
		}
		if (ardaleanSoldiersLeft == 0 && army == chedirreanArmy)
		{
			return true;
		}
		return false;
	}
	
	public int InitialSpawnSoldiers()
	{
		// Integer division: a cap of 31 gives 15 initial soldiers.
		return this.GetMaxLiveSoldierCount() / 2;
	}
	
	private void SuppressBattleMode() 
	{
		// Unity's object test skips teams that are unassigned or destroyed.
		if (teamArdalean)
		{
			teamArdalean.SuppressBattleMode ();
		}
		if (teamChedirrean)
		{
			teamChedirrean.SuppressBattleMode ();
		}

        // The battle camera and input controller are turned off whenever battle mode is
        // suppressed.
        ElriNex.Singleton<CameraController>.Instance.enabled = false;

        Dir.ic.enabled = false;
		Dir.ic.gameObject.SetActive(false);
	}

    private void UpdatePlayerStats()
    {
        Dir.Player.kills += Dir.ic.BattleKills;
        Dir.Player.sessionKills += Dir.ic.BattleKills;
        Dir.Player.deaths += Dir.ic.BattleDeaths;
        Dir.Player.sessionDeaths += Dir.ic.BattleDeaths;
        // The ratio divides by at least 1, so 7 session kills with 0 deaths reports 7.
        float sessionDeaths = Mathf.Max(Dir.Player.sessionDeaths, 1);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Player:KillsToDeathsRatio", (Dir.Player.sessionKills / sessionDeaths));
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Player:BattlesTotal", Dir.Player.battlesTotal);
        // A win counts only when the player's team is the single team with live soldiers. A tie
        // covers both teams alive and both empty, and counts as not won.
        if (GetWinningTeam() == ElriNex.Singleton<CampaignManager>.Instance.playersTeam)
        {
            this.LastBattleWon = true;
            Dir.Player.battlesWon++;
            Dir.Player.sessionBattlesWon++;
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BattleEnd:Won", Dir.Player.sessionBattlesTotal);
        }
        else if (GetWinningTeam() != null)
        {
            this.LastBattleWon = false;
            Dir.Player.battlesLost++;
            Dir.Player.sessionBattlesLost++;
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BattleEnd:Lost", Dir.Player.sessionBattlesTotal);
        }
        else
        {
            this.LastBattleWon = false;
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BattleEnd:Tie", Dir.Player.sessionBattlesTotal);
        }

        gameSessionBattleCount++;
        // Control-type analytics are sent only for the first battle since launch.
        if (gameSessionBattleCount == 1)
        {
            if (Dir.ic.InputControlType == FenvizoInputController.ControlType.GestureUI)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BattleControlType:GestureUI", gameStartCount);
            }
            else if (Dir.ic.InputControlType == FenvizoInputController.ControlType.DualSticks)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BattleControlType:DualSticks", gameStartCount);
            }
            else if (Dir.ic.InputControlType == FenvizoInputController.ControlType.KeyboardMouse)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BattleControlType:KeyboardMouse", gameStartCount);
            }
        }
        Dir.Player.battlesTotal++;
        Dir.Player.sessionBattlesTotal++;
        // Casualties of both armies are added to the player's totals; either army missing is
        // logged, and that part is skipped.
        FenvizoArmy playersArmy = ElriNex.Singleton<CampaignManager>.Instance.playersTeam.ArmyInBattle;
        FenvizoArmy enemyArmy = ElriNex.Singleton<CampaignManager>.Instance.GetOpposingTeam().ArmyInBattle;
        if (playersArmy != null)
        {
            Dir.Player.teamDeaths += playersArmy.GetCurrentCasualties();
            Dir.Player.sessionTeamDeaths += playersArmy.GetCurrentCasualties();
        }
        else
        {
            Debug.LogError("GameManager::UpdatePlayerStats - could not resolve player's army!");
        }
        if (enemyArmy != null)
        {
            Dir.Player.TeamKills += enemyArmy.GetCurrentCasualties();
            Dir.Player.sessionTeamKills += enemyArmy.GetCurrentCasualties();
            // An ElriNex.RenletecException from reading or storing the unsent kills is swallowed,
            // leaving those stats as they were; the other stats above are already updated.
            try
            {
                int unsentKills = Dir.Player.UnsentTeamKills == null ? 0 : Dir.Player.UnsentTeamKills.ReadValue(null);
                Dir.Player.UnsentTeamKills = unsentKills + enemyArmy.GetCurrentCasualties();
            }
            catch (ElriNex.RenletecException)
            {
            }
        }
        else
        {
            Debug.LogError("GameManager::UpdatePlayerStats - could not resolve enemy army!");
        }

        // Highscore handling and social achievements run after all counters are updated.
        Dir.hsm.HandleResult();

        Dir.sm.SendSocialAchievements(Dir.Player);
    }

    public void AbortBattle()
    {
        // Each soldier in the player's army that is still alive gets zero health, is marked dead,
        // and is passed to the army's death handler, the same way a combat death is.
        FenvizoArmy army = Dir.cm.playersTeam.ArmyInBattle;
        for (int i = 0; i < army.SoldierCount; i++)
        {
            FenvizoSoldier soldier = army.GetSoldier(i);
            if (!soldier.IsDead())
            {
                soldier.Health.health = 0f;
                soldier.SetDead();
                soldier.army.OnSoldierDeath(soldier.gameObject);
            }
        }
    }

    public void OnTeamLost()
    {
        // Only the first call per battle acts, so a second losing report cannot run the end
        // routine twice.
        if (battleDone)
        {
            return;
        }
        battleDone = true;

        Silence3DSounds();

        StartCoroutine(OnTeamLostRoutine());
    }

    IEnumerator OnTeamLostRoutine()
    {
        // The screenshot is requested, and the routine waits for at least one end of frame so the
        // capture happens before time is frozen and the results menu covers the view.
        int startFrame = Time.frameCount;
        ElriNex.Singleton<Share>.Instance.CaptureBattleFinishedScreenshot(null);
        yield return new WaitForEndOfFrame();
        while (Time.frameCount - startFrame < 1)
        {
            yield return new WaitForEndOfFrame();
        }

        SetTimeScale(0f);

        Dir.ic.enabled = false;
        // The controlled soldier is detached from input. If still alive, it is handed back to its
        // AI below so the battlefield stays consistent behind the menu.
        FenvizoSoldier soldier = Dir.ic.Target;
        Dir.ic.Target = null;
        if (teamArdalean.ArmyInBattle != null)
        {
            // Soldier skills are updated before UpdatePlayerStats and before the results menu
            // reads them.
            teamArdalean.ArmyInBattle.UpdateSoldierSkills();
        }
        if (teamChedirrean.ArmyInBattle != null)
        {
            teamChedirrean.ArmyInBattle.UpdateSoldierSkills();
        }
        UpdatePlayerStats();

        if (soldier != null && !soldier.IsDead())
        {
            soldier.gameObject.GetComponent<SoldierAIController>().enabled = true;
            soldier.gameObject.GetComponent<SoldierAIController>().ResetState();
        }

        ElriNex.Singleton<CameraController>.Instance.enabled = false;
        Dir.mm.ShowBattleFinishedMenu();
    }

    public FenvizoTeam GetWinningTeam()
    {
        FenvizoTeam ret = null;
        // Returns null, and logs, when both armies still have live soldiers; it also returns null
        // when neither has any.
        if (teamArdalean.ArmyInBattle.LiveSoldiers > 0 && teamChedirrean.ArmyInBattle.LiveSoldiers > 0)
        {
            Debug.LogError("GameManager::GetWinningTeam - Both teams have live soldiers. Returning null!");
        }
        else if (teamArdalean.ArmyInBattle.LiveSoldiers > 0)
        {
            ret = teamArdalean;
        }
        else if (teamChedirrean.ArmyInBattle.LiveSoldiers > 0)
        {
            ret = teamChedirrean;
        }
        return ret;
    }

    public FenvizoTeam GetLosingTeam()
    {
        FenvizoTeam winningTeam = GetWinningTeam();
        if (winningTeam == null)
        {
            return null;
        }
        // Defined only when exactly one team has live soldiers; otherwise null, like the winning
        // team.
        return winningTeam == teamArdalean ? teamChedirrean : teamArdalean;
    }

    public void WrapUpBattle()
    {
        ElriNex.Singleton<MusicPlayer>.Instance.MusicRepeatOff();
        // Moves a battle mode back to its strategy pair, then lets the matching manager process
        // the outcome; a StartMenu mode is only logged.
        if (CurrentMode == GameMode.CampaignBattle || CurrentMode == GameMode.CampaignStrategy)
        {
            CurrentMode = GameMode.CampaignStrategy;
            Dir.cm.ProcessBattleEndSituation();
        }
        else if (CurrentMode == GameMode.QuickGameBattle || CurrentMode == GameMode.QuickMatch)
        {
            CurrentMode = GameMode.QuickMatch;
            Dir.qmm.ProcessBattleEndSituation();
        }
        else
        {
            Debug.LogError("GameManager::WrapUpBattle - invalid game mode " + Dir.gm.CurrentMode);
        }
    }

    public void AssignSoldierForPlayer(FenvizoSoldier assignedSoldier)
    {
        // Input and camera both follow this soldier, and its AI is switched off. OnTeamLostRoutine
        // re-enables the AI when the battle ends.
        Dir.ic.Target = assignedSoldier;

        ElriNex.Singleton<CameraController>.Instance.Target = assignedSoldier.transform;
        assignedSoldier.gameObject.GetComponent<SoldierAIController>().enabled = false;
    }

    public void PauseSimulation()
    {
        SetTimeScale(0f);
    }

    public void ResumeSimulation()
    {
        SetTimeScale(1f);
    }

    public void EnterFastSimulation()
    {
        // Input and 3D sound are cut and music repeat is turned off before the simulation loop
        // starts.
        Dir.ic.enabled = false;
        Silence3DSounds();
        ElriNex.Singleton<MusicPlayer>.Instance.MusicRepeatOff();
        StartCoroutine(DoFastSimulation());
    }

    public void SetTimeScale(float newTimeScale)
    {
        Time.timeScale = newTimeScale;
    }

    public IEnumerator DoFastSimulation()
    {
        // The main camera is moved far away for the whole simulation and restored afterwards, so
        // nothing is rendered from the field meanwhile.
        Vector3 cameraOrigPosition = Camera.main.transform.position;
        Camera.main.transform.position = new Vector3(10000f, -10000f, 10000f);
        FenvizoArmy playersArmy = ElriNex.Singleton<CampaignManager>.Instance.playersTeam.ArmyInBattle;
        FenvizoArmy enemyArmy = ElriNex.Singleton<CampaignManager>.Instance.GetOpposingTeam().ArmyInBattle;
        if (playersArmy == null || enemyArmy == null)
        {
            Debug.LogError("GameManager::DoFastSimulation - players army " + playersArmy + " or enemy army " + enemyArmy + " is null! Returning.");
            yield break;
        }

        // Near-zero time scale keeps the physical battle almost still while this loop decides
        // combat, one exchange per frame.
        SetTimeScale(0.001f);
        while (true)
        {
            int liveSoldiersPlayer = playersArmy.LiveSoldiers;
            int liveSoldiersEnemy = enemyArmy.LiveSoldiers;
            if (liveSoldiersPlayer == 0 || liveSoldiersEnemy == 0)
            {
                break;
            }
            // The attacker index spans both armies: with 10 player and 6 enemy soldiers it runs
            // 0–15, and 12 selects enemy soldier 2. Winning restricts it to the player's range and
            // Losing to the enemy's.
            int attackingSoldierNr = Random.Range(0, liveSoldiersPlayer + liveSoldiersEnemy);
            if (this.testMode == TestMode.Winning)
            {
                attackingSoldierNr = Random.Range(0, liveSoldiersPlayer);
            }
            else if (this.testMode == TestMode.Losing)
            {
                attackingSoldierNr = Random.Range(liveSoldiersPlayer, liveSoldiersPlayer + liveSoldiersEnemy);
            }
            FenvizoSoldier attackingSoldier = null;
            FenvizoSoldier defendingSoldier = null;
            if (attackingSoldierNr < liveSoldiersPlayer)
            {
                attackingSoldier = playersArmy.GetLiveSoldier(attackingSoldierNr);
                defendingSoldier = enemyArmy.GetLiveSoldier(Random.Range(0, liveSoldiersEnemy));
            }
            else
            {
                attackingSoldier = enemyArmy.GetLiveSoldier(attackingSoldierNr - liveSoldiersPlayer);
                defendingSoldier = playersArmy.GetLiveSoldier(Random.Range(0, liveSoldiersPlayer));
            }
            // A soldier not yet on the field is placed into its spawn area before fighting.
            if (!attackingSoldier.gameObject.activeInHierarchy)
            {
                attackingSoldier.army.StartCoroutine(attackingSoldier.army.PlaceSoldierToSpawnArea(attackingSoldier, false));
            }
            if (!defendingSoldier.gameObject.activeInHierarchy)
            {
                defendingSoldier.army.StartCoroutine(defendingSoldier.army.PlaceSoldierToSpawnArea(defendingSoldier, false));
            }
			if (!defendingSoldier.IsDead() && defendingSoldier.gameObject.activeInHierarchy)
			{
				FastSimulateAttack(attackingSoldier, defendingSoldier);
			}
            else
            {
                Debug.LogWarning("GameManager::DoFastSimulation - received bad soldier while asked for live one! Dead: " + defendingSoldier.IsDead() + ", active: " + defendingSoldier.gameObject.activeInHierarchy
                    + ", enemy live: " + liveSoldiersEnemy + ", own live: " + liveSoldiersPlayer);
            }
            // Outside Winning and Losing, a surviving defender strikes back with 90% chance.
            if (!defendingSoldier.IsDead() && Random.Range(0.0f, 1.0f) < 0.9f && this.testMode != TestMode.Winning && this.testMode != TestMode.Losing)
            {
                if (defendingSoldier.gameObject.activeInHierarchy)
                {
                    FastSimulateAttack(defendingSoldier, attackingSoldier);
                }
                else
                {
                    Debug.LogWarning("GameManager::DoFastSimulation - defending soldier was inactive and not dead!");
                }
            }
            yield return true;
        }

        // Both armies are deactivated, and camera, time scale and sound are restored before the
        // results menu.
        playersArmy.SoldiersActive = false;
        enemyArmy.SoldiersActive = false;
        Camera.main.transform.position = cameraOrigPosition;
        SetTimeScale(1f);

        Resume3DSounds();

        Dir.mm.ShowBattleFinishedMenu();
    }

    private void FastSimulateAttack(FenvizoSoldier attackingSoldier, FenvizoSoldier defendingSoldier)
    {
        float attackSkill = attackingSoldier.GetSkill();
        float defendSkill = defendingSoldier.GetSkill();
        // With skills in 0–1, the chance spans 0.5–1.0: attacker 0.8 against defender 0.4 gives
        // 0.75 + 0.1 = 0.85.
        float hitProbability = 0.75f + 0.25f * (attackSkill - defendSkill);
        if (this.testMode == TestMode.Winning || this.testMode == TestMode.Losing)
        {
            hitProbability = 1.0f;
        }
        if (Random.Range(0.0f, 1.0f) < hitProbability)
        {
            // Damage is uniform in 1–150; Winning always deals 100.
            float damageAmount = Random.Range(1.0f, 150.0f);
            if (this.testMode == TestMode.Winning)
            {
                damageAmount = 100.0f;
            }
            // This is the direction from attacker to defender, not a world position, and it is
            // passed to Health.OnDamage as the impact argument.
            Vector3 impactPoint = defendingSoldier.transform.position - attackingSoldier.transform.position;
            defendingSoldier.gameObject.GetComponent<Health>().OnDamage(damageAmount, 0f, 0f, impactPoint, attackingSoldier.gameObject);
        }
    }

    public bool IsBattleDone()
    {
        return battleDone;
    }

	private void Silence3DSounds()
	{
        // Moves Dir.al to y = 10000; Resume3DSounds moves it to y = −10000.
        Dir.al.gameObject.transform.position = new Vector3(0, 10000, 0);
	}

	private void Resume3DSounds()
	{
        Dir.al.gameObject.transform.position = new Vector3(0, -10000, 0);
	}

    public void ShowInGameMenu()
    {
        StartCoroutine(ShowInGameMenuRoutine());
    }

    public void ShowControlsSelectMenu()
    {
        StartCoroutine(ShowControlsSelectMenuRoutine());
    }

    IEnumerator ShowInGameMenuRoutine()
    {
        Silence3DSounds();
        int startFrame = Time.frameCount;
        // Waits for at least one end of frame before freezing time and showing the menu.
        while (Time.frameCount - startFrame < 1)
        {
            yield return new WaitForEndOfFrame();
        }

        SetTimeScale(0f);
        Dir.ic.TouchControlsVisible = false;
        Dir.mm.ShowInGameMenu();
    }

    IEnumerator ShowControlsSelectMenuRoutine()
    {
        Silence3DSounds();
        int startFrame = Time.frameCount;
        while (Time.frameCount - startFrame < 1)
        {
            yield return new WaitForEndOfFrame();
        }

        SetTimeScale(0f);
        Dir.ic.TouchControlsVisible = false;
        Dir.mm.ShowControlsSelectMenu();
    }

    public void ResumeGame()
    {
        // Undoes both pause routines: time runs again, menus close, Dir.al moves back, and touch
        // controls reappear.
        SetTimeScale(1f);
        Dir.mm.DisableMenus();
        Resume3DSounds();
        Dir.ic.TouchControlsVisible = true;
        Dir.ic.gameObject.SetActive(true);
    }

    public void ToggleTestMode()
    {
        // Cycles Off → Winning → Losing → Chance → Off.
        if (this.testMode == TestMode.Off)
        {
            this.testMode = TestMode.Winning;
        }
        else if (this.testMode == TestMode.Winning)
        {
            this.testMode = TestMode.Losing;
        }
        else if (this.testMode == TestMode.Losing)
        {
            this.testMode = TestMode.Chance;
        }
        else
        {
            this.testMode = TestMode.Off;
        }
    }

    public void OpenRating()
    {
		Application.OpenURL("market://details?id=com.selsaren.fenvizo");
        // After the store page opens, AskAppRating returns false for the rest of the run.
        askRating = false;
    }

    public bool AskAppRating()
    {
        {
            // Requires a won last battle and no earlier prompt this run. Later launches also need
            // askRatingMinPlayingTimeSeconds of scaled game time; the first launch needs 900 s.
            // Time.time does not advance while the time scale is 0.
            if (this.gameStartCount > 0)
            {
                if (Time.time > this.askRatingMinPlayingTimeSeconds)
                {
                    if (this.LastBattleWon
                        && !this.ratingAsked
                        )
                    {
                        return this.askRating;
                    }
                }
            }
            else if (this.gameStartCount == 0 && Time.time > 900f && this.LastBattleWon && !this.ratingAsked)
            {
                return this.askRating;
            }
        }
        return false;
    }
    
    public string GetVersion()
    {
        return this.gameVersion;
    }

    public string GetFullVersion()
    {
        // Version, then the platform tag, then the development suffix when set.
        string ret = this.gameVersion;
        ret += " (Android)";
        if (this.developmentVersion)
        {
            ret += " DEVELOPMENT";
        }
        return ret;
    }

    public GUIStyle GetSmallButtonStyle()
    {
        // Each call builds a new style copied from the current skin's button, so callers can
        // change it freely.
        GUIStyle ret = new GUIStyle(GUI.skin.button);
        ret.fontSize = smallButtonFontSize;
        return ret;
    }
    
    /// <summary>
    /// Returns the upper bound of the skill's band, and the bounds are strict: 0.15 gives 0.2, 0.2
    /// gives 0.4, and 0.95 gives 1.0.
    /// </summary>
    public float GetSkillLevel(float skill)
    {
        if (skill < skillLevelRookie)
        {
            return skillLevelRookie;
        }
        else if (skill < skillLevelSeasoned)
        {
            return skillLevelSeasoned;
        }
        else if (skill < skillLevelVeteran)
        {
            return skillLevelVeteran;
        }
        else if (skill < skillLevelElite)
        {
            return skillLevelElite;
        }
        else if (skill < skillLevelCommando)
        {
            return skillLevelCommando;
        }
        else
        {
            return skillLevelHero;
        }
    }

    public string GetSkillDescription(float skill)
    {
        if (skill < skillLevelRookie)
        {
            return Dir.t.Localize("rookie");
        }
        else if (skill < skillLevelSeasoned)
        {
            return Dir.t.Localize("seasoned");
        }
        else if (skill < skillLevelVeteran)
        {
            return Dir.t.Localize("veteran");
        }
        else if (skill < skillLevelElite)
        {
            return Dir.t.Localize("elite");
        }
        else if (skill < skillLevelCommando)
        {
            return Dir.t.Localize("commando");
        }
        else
        {
            return Dir.t.Localize("hero");
        }
    }

    /// <summary>
    /// Star counts per band are 1, 2, 3, 4, 6 and 8, using the same bounds as GetSkillLevel.
    /// </summary>
    public string GetSkillLevelDescription(float skill)
    {
        if (skill < skillLevelRookie)
        {
            return "*";
        }
        else if (skill < skillLevelSeasoned)
        {
            return "**";
        }
        else if (skill < skillLevelVeteran)
        {
            return "***";
        }
        else if (skill < skillLevelElite)
        {
            return "****";
        }
        else if (skill < skillLevelCommando)
        {
            return "******";
        }
        else
        {
            return "********";
        }
    }

    /// <summary>
    /// Band index 0–5, using the same strict bounds; e.g. 0.55 gives 2.
    /// </summary>
    public int GetSkillLevelNumber(float skill)
    {
        if (skill < skillLevelRookie)
        {
            return 0;
        }
        else if (skill < skillLevelSeasoned)
        {
            return 1;
        }
        else if (skill < skillLevelVeteran)
        {
            return 2;
        }
        else if (skill < skillLevelElite)
        {
            return 3;
        }
        else if (skill < skillLevelCommando)
        {
            return 4;
        }
        else
        {
            return 5;
        }
    }

    void RemoveDuplicateMusicPlayer()
    {
        // Looks for two root objects by absolute path. When both exist, it destroys the one that
        // is not the MusicPlayer singleton instance; if the singleton is neither or both, both are
        // kept.
        Transform mpTrans = this.transform.Find("/MusicPlayer");
        if (mpTrans)
        {
            MusicPlayer mp = mpTrans.gameObject.GetComponent<MusicPlayer>();
            Transform mps2Trans = this.transform.Find("/MusicPlayerGameStart");
            if (mp && mps2Trans)
            {
                MusicPlayer mp2 = mps2Trans.GetComponent<MusicPlayer>();
                if (mp2 == ElriNex.Singleton<MusicPlayer>.Instance
                    && mp != ElriNex.Singleton<MusicPlayer>.Instance)
                {
                    Destroy(mpTrans.gameObject);
                }
                else if (mp2 != ElriNex.Singleton<MusicPlayer>.Instance
                    && mp == ElriNex.Singleton<MusicPlayer>.Instance)
                {
                    Destroy(mps2Trans.gameObject);
                }
            }
        }
    }

    public void ToggleGraphicsLevel()
    {
        if (this.graphicsLevel == GraphicsLevelType.Normal)
        {
            this.graphicsLevel = GraphicsLevelType.High;
        }
        else
        {
            this.graphicsLevel = GraphicsLevelType.Normal;
        }
    }

	public bool TouchControlsAvailable()
	{
		return true;
	}

    public bool KeyboardControlsAvailable()
    {
        return false;
    }

    public void OpenPrivacyPolicy()
    {
        Application.OpenURL("http://www.studio.example/privacypolicy.php");
    }

    public void CheckControlSanity()
    {
    }

    public void QuitApplication()
    {
        // Blocks until a running save finishes before quitting, so the config is written first.
        if (SaveLoad.IsSaveInProgress())
        {
            SaveLoad.WaitForSaveToFinish();
        }
		Application.Quit();
    }

    public void OpenSelsarenGames()
    {
        // The analytics event is sent before the store is opened.
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("SelsarenGames", gameStartCount);
        Application.OpenURL("market://search?q=pub:Selsaren");
    }

    public void OpenUpdate()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("OpenUpdate:" + GameVersion, gameStartCount);
        Application.OpenURL("market://details?id=com.selsaren.fenvizo");
    }

	public void OpenGameFacebookPage()
	{
		string pageId = "FACEBOOK_PAGE_ID";
		string pageUrlPart = "FenvizoGame";

		// An analytics event is logged, then Dir.share opens the page using both identifiers.
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("OpenFacebook:Fenvizo");

		Dir.share.LaunchFacebook(pageUrlPart, pageId); 
	}

    //fired by AccountManager to everyone
    public void OnPlayerUpdated()
    {
        // Each call starts its own routine; HandlePlayerUpdatesRoutine makes them run one after
        // another.
        StartCoroutine(HandlePlayerUpdatesRoutine());
    }

    //AccountManager fires directly to every non-local account, gamemanager routes Player's updates from here to the on* based accountmanager call.
    public void OnAccountUpdated(ElriNex.WebAccount account)
    {
        StartCoroutine(HandlePlayerUpdatesRoutine());
    }

    /// <summary>
    /// Shared lock for HandlePlayerUpdatesRoutine. A waiting routine checks it once per second, and
    /// because coroutines resume one at a time, only one can take it.
    /// </summary>
    bool _handlingPlayerUpdate = false;
    IEnumerator HandlePlayerUpdatesRoutine()
    {
        //make sure that the process is finished before editing any bit it saves.
        while (_handlingPlayerUpdate)
        {
            yield return new WaitForSeconds(1);
        }
        _handlingPlayerUpdate = true;

        // The config is saved, and the routine polls every 0.1 s until the save ends. A sync runs
        // only when there are server changes and an active session, and it is awaited before the
        // lock is released.
        SaveLoad.SaveConfig();

        while (SaveLoad.IsSaveInProgress())
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (Dir.Player.HasChangesToServer())
        {
            if (Dir.Player.ActiveSession != null)
            {
                yield return StartCoroutine(Dir.am.PlayerSyncRoutine(Dir.Player));
            }
        }

        _handlingPlayerUpdate = false;
        yield break;
    }
    
    //Another existing player with this credential, show combining options
    private void OnAnotherPlayer(ElriNex.WebAccount localAccount, ElriNex.Credential cred, ElriNex.WebAccount remoteAccount)
    {
        // Only the matching social manager fills the remote info. A local player with no social
        // ids has its progress moved into the remote account, keeping its purchase value if the
        // remote has none; the remote account becomes main with a random secret key credential,
        // and the local one goes to ObsoleteRoutine. Otherwise the player chooses in the combine
        // menu.
        OurPlayerInfo localPlayerInfo;
        localPlayerInfo = (OurPlayerInfo)localAccount;
        OurPlayerInfo remotePlayerInfo = new OurPlayerInfo(remoteAccount);

        if (cred.Method == ElriNex.AuthMethod.Facebook)
        {
            Dir.fbm.UpdatePlayerBasicInfo(remotePlayerInfo);
        }
        else if (cred.Method == ElriNex.AuthMethod.GameCenter)
        {
            Dir.gcm.UpdatePlayerBasicInfo(remotePlayerInfo);
        }
        else if (cred.Method == ElriNex.AuthMethod.GooglePlayGames)
        {
            Dir.gpgm.UpdatePlayerBasicInfo(remotePlayerInfo);
        }
        if (localPlayerInfo.fbId == null && localPlayerInfo.gcId == null && localPlayerInfo.gpgId == null)
        {
            // Old (current) Player did not have any social authentication type, apparently. So we want to
            // ignore the oldies and treat them as obsolete. Setup is fresh otherwise.
            remotePlayerInfo.AddProgress(localPlayerInfo.GetProgress());
            if (!remotePlayerInfo.HasPurchases && localPlayerInfo.HasPurchases)
            {
                remotePlayerInfo.PurchaseValue = localPlayerInfo.PurchaseValue;
            }
            ChangeMainPlayer(remotePlayerInfo);
            Dir.Player.AddAddqCredential(ElriNex.SecretKeyCredential.Randomized);
            OnPlayerUpdated();
            StartCoroutine(Dir.am.ObsoleteRoutine(localPlayerInfo));
            // Old account's progress is brought to new.
        }
        else
        {
            // This seems to be an account that we do not want to keep touching.
            Dir.mm.ShowPlayerCombineMenu(localPlayerInfo, cred, remotePlayerInfo);
        }
    }

    private void OnLoginFailed(ElriNex.AccountRequest req)
    {
        ElriNex.LoginRequest loginReq = (ElriNex.LoginRequest)req;
        OurPlayerInfo localPlayerInfo = (OurPlayerInfo)loginReq.LocalAccount;
        // Failures for any account other than the current main player are ignored.
        if (localPlayerInfo != Dir.Player)
        {
            return;
        }

        switch (loginReq.Result)
        {
            case ElriNex.WebApiRequest.RequestResult.ServerError:
                {
                    // A rejected credential moves from effective to invalid. If none remain, the
                    // player is re-registered with id and session cleared; otherwise login retries
                    // with the next first credential. Other server errors do nothing.
                    if (loginReq.ServerError == ElriNex.WebApiRequest.ServerErrorCode.InvalidCredentials)
                    {
                        localPlayerInfo.RemoveEffectiveCredential(loginReq.Cred);
                        localPlayerInfo.AddInvalidCredential(loginReq.Cred);
                        if (!localPlayerInfo.HasEffectiveCredentials())
                        {
                            // Old one was bad: Try again!
                            localPlayerInfo.PublicId = null;
                            localPlayerInfo.session = null;
                            Dir.am.RegisterAccount(localPlayerInfo);
                        }
                        else
                        {
                            Dir.am.LoginPlayer(localPlayerInfo, localPlayerInfo.effectiveCredentials[0]);
                        }
                    }
                }
                break;
            case ElriNex.WebApiRequest.RequestResult.AccountConflict:
                {
                    // The current progress is taken as a difference from the last synced state, or
                    // from null when there is none. The server account becomes main with the
                    // credential and session, gains that diamond difference, and gets server then
                    // local unlocked weapon ids merged with the flag set.
                    OurPlayerInfo newMainPlayer = null;
                    if (Dir.Player.lastSyncState != null)
                    {
                        newMainPlayer = new OurPlayerInfo(Dir.Player.lastSyncState);
                    }
                    OurPlayerInfo curPlayerDiff = Dir.Player.GetProgress(newMainPlayer);
                    newMainPlayer = new OurPlayerInfo(loginReq.ServerAccount);
                    newMainPlayer.AddEffectiveCredential(loginReq.Cred);
                    newMainPlayer.session = loginReq.Session;
                    newMainPlayer.Diamonds += curPlayerDiff.Diamonds;
                    List<int> unlocked = new List<int>();
                    ElriNex.ICollectionExtensions.AddRange(unlocked, newMainPlayer.UnlockedWeapons, true);
                    ElriNex.ICollectionExtensions.AddRange(unlocked, Dir.Player.UnlockedWeapons, true);
                    newMainPlayer.UnlockedWeapons = ElriNex.ICollectionExtensions.AsArray(unlocked);
                    ChangeMainPlayer(newMainPlayer);
                }
                break;
            default:
                break;
        }
    }

    //This player has logged in, add it to active players
    public void OnPlayerLoggedIn(ElriNex.WebAccount player)
    {
        // Only the current main player is added to the active players.
        if (player == Dir.Player)
        {
            Dir.am.AddActivePlayer(player);
        }
    }

    public void ShowTops()
    {
        // Players without an acceptable name see the profile menu instead of the top list.
        if (PlayerProfileMenuController.IsOkUsername(Dir.Player.PublicName))
        {
            Dir.mm.ShowTopsMenu();
        }
        else
        {
            Dir.mm.ShowProfileMenu();
        }
    }

    public void OnObsoleteClient()
    {
        this.ObsoleteClient = true;
    }

    public void OnObsoleteClientNotified()
    {
        this.ObsoleteClientNotified = true;
    }

    private void OnInterstitialShown()
    {
        // After a shown ad, menu music waits 10 s; after a failed one, 0.5 s.
        ElriNex.Singleton<MusicPlayer>.Instance.Invoke("StartMenuMusic", 10f);
    }

    private void OnInterstitialShowFailed()
    {
        ElriNex.Singleton<MusicPlayer>.Instance.Invoke("StartMenuMusic", 0.5f);
    }
}
