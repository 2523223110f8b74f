/*
 * Gives static access to shared managers and scene objects from anywhere in the game. Most getters
 * fill a private cache on first use from Singleton<T>.Instance, and only when Singleton<T>.Exists.
 * They return null until that instance exists and try again on each call. Other members are plain
 * stored references that other code must assign through the setter before reading. Camera and
 * AudioListener are looked up in the scene, and a destroyed UnityEngine.Object compares equal to
 * null, so those caches refill after the object is gone.
 */
#define SOCIAL_SHARING_ENABLED
#define CAMPAIGN_ENABLED

using UnityEngine;
using ElriNex;
using MiniJSON;

public static class Dir
{
    /// <summary>
    /// Cached GameManager; null until the singleton exists.
    /// </summary>
    private static GameManager _gm;
    public static GameManager gm
    {
        get
        {
            if (_gm == null && Singleton<GameManager>.Exists)
            {
                _gm = Singleton<GameManager>.Instance;
            }
	        return Dir._gm;
        }
    }

    private static Camera _cam;
    public static Camera Cam
    {
        get
        {
            if (_cam == null)
            {
                // If no camera is found, the cache stays null and Camera.main is asked again on
                // the next call.
                _cam = Camera.main;
            }
            return _cam;
        }
    }
    
    private static AudioListener _al;
    public static AudioListener al
	{
		get
		{
			if (_al == null)
			{
                // Found by the GameObject name "AudioListener"; while it is missing, every call
                // logs an error and returns null.
                GameObject go = GameObject.Find("AudioListener");
                if (go == null)
                {
                    Debug.LogError("Dir::al_get - AudioListener GameObject not found from scene.");
                }
                else
                {
                    _al = go.GetComponent<AudioListener>();
                }
			}
			return Dir._al;
		}
    }

    private static Translation _t;
    /// <summary>
    /// No lookup; stays null until something assigns it.
    /// </summary>
    public static Translation t
    {
        get { return Dir._t; }
        set { Dir._t = value; }
    }

    private static AccountManager _am;
    public static AccountManager am
    {
        get
        {
            if (_am == null && Singleton<AccountManager>.Exists)
            {
                _am = Singleton<AccountManager>.Instance;
            }
	        return Dir._am;
        }
        // A set value is kept while it is non-null; the getter falls back to the singleton only
        // when the field is null.
        set { Dir._am = value; }
    }

    private static CampaignManager _cm;
    public static CampaignManager cm
    {
        get {
            if (_cm == null && Singleton<CampaignManager>.Exists)
            {
                _cm = Singleton<CampaignManager>.Instance;
            }
            return Dir._cm;
        }
        set { Dir._cm = value; }
    }

    private static QuickMatchManager _qmm;
    public static QuickMatchManager qmm
    {
        get { return Dir._qmm; }
        set { Dir._qmm = value; }
    }

    private static HighscoresManager _hsm;
    public static HighscoresManager hsm
    {
        get { return Dir._hsm; }
        set { Dir._hsm = value; }
    }

    private static FacebookManager _fbm;
    public static FacebookManager fbm
    {
        get
        {
            if (_fbm == null && Singleton<FacebookManager>.Exists)
            {
                _fbm = Singleton<FacebookManager>.Instance;
            }
            return Dir._fbm;
        }
    }

    private static GCManager _gcm;
    public static GCManager gcm
    {
        get
        {
            if (_gcm == null && Singleton<GCManager>.Exists)
            {
                _gcm = Singleton<GCManager>.Instance;
            }
            return Dir._gcm;
        }
    }

    private static GPGManager _gpgm;
    public static GPGManager gpgm
    {
        get
        {
            if (_gpgm == null && Singleton<GPGManager>.Exists)
            {
                _gpgm = Singleton<GPGManager>.Instance;
            }
            return Dir._gpgm;
        }
    }

    private static GameController _gc;
    public static GameController gc
    {
        get
        {
            if (_gc == null && Singleton<GameController>.Exists)
            {
                _gc = Singleton<GameController>.Instance;
            }
            return Dir._gc;
        }
    }

    private static MenuManager _mm;
    public static MenuManager mm
    {
        get
        {
            if (_mm == null && Singleton<MenuManager>.Exists)
            {
                _mm = Singleton<MenuManager>.Instance;
            }
	        return Dir._mm;
        }
        set { Dir._mm = value; }
    }

    private static OurPlayerInfo _player;
    public static OurPlayerInfo Player
    {
        get { return Dir._player; }
        set { Dir._player = value; }
    }
    
    private static SocialManager _sm;
    public static SocialManager sm
    {
        get { return Dir._sm; }
        set { Dir._sm = value; }
    }

    private static FenvizoInputController _ic;
    public static FenvizoInputController ic
    {
        get { 
            if (_ic == null && Singleton<FenvizoInputController>.Exists)
            {
                _ic = Singleton<FenvizoInputController>.Instance;
            }
            return Dir._ic; 
        }
        set { Dir._ic = value; }
    }

    private static StrategicInputController _sic;
    public static StrategicInputController sic
    {
        get
        {
            if (_sic == null && Singleton<StrategicInputController>.Exists)
            {
                // Exists is checked on Singleton<StrategicInputController>, but the instance is
                // read from StrategicInputController.Instance.
                _sic = StrategicInputController.Instance;
            }
            return Dir._sic;
        }
        set { Dir._sic = value; }
    }
    
    private static FenvizoMap _map;
    public static FenvizoMap map
    {
        get {
            if (_map == null && Singleton<FenvizoMap>.Exists)
            {
                _map = Singleton<FenvizoMap>.Instance;
            }
            return _map; 
        }
        set { _map = value; }
    }

    private static Share _share;
    public static Share share
    {
        get {
            if (_share == null)
            {
                // Unlike the Singleton-based getters, there is no Exists check; Share.Instance is
                // taken whenever the cache is null.
                _share = Share.Instance;
            }
            return _share; 
        }
    }

    private static StrategyHUD _shud;
    public static StrategyHUD shud { get { return Dir._shud; } set { Dir._shud = value; } }

    private static BattleHUD _bhud;
    public static BattleHUD bhud { get { return Dir._bhud; } set { Dir._bhud = value; } }

    /// <summary>
    /// Auto-property with no lookup; null until assigned.
    /// </summary>
    public static IAPManager iap { get; set; }

    private static UnityEngine.EventSystems.EventSystem _es;
    public static UnityEngine.EventSystems.EventSystem es { get { return _es; } set { _es = value; } }

    private static AdManager _adm;
    public static AdManager adm {
        get {
            if (_adm == null)
            {
                // Like share, read from AdManager.Instance with no Exists check; the setter lets
                // other code replace it.
                _adm = AdManager.Instance;
            }
            return _adm; 
        }
        set { Dir._adm = value; }
    }
}
