/*
 * Lets the player set a public name and country and shows which of Facebook, GameCenter and Google
 * Play Games are linked to the current player, then leaves to a menu chosen by the game mode.
 * ActivateWindow sets the background opacity and fills the fields through SetMenu. Update polls
 * every frame: it registers account and player callbacks once, swaps the service buttons for a
 * logging-in row while there is no session, validates the typed name to toggle Continue and pick a
 * hint, and opens the account issue menu when conflicting credentials exist. The registered
 * callbacks refresh the fields through SetMenu and are removed in OnDestroy.
 */
using ElriNex;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using GameAnalyticsSDK;

public class PlayerProfileMenuController : MenuController 
{
	public Image backgroundImage;

	public InputField nameInputField;

	public RectTransform someButtonRow;
	public RectTransform loggingInRow;

	public Button fbAvailableButton;
	public Button fbNotAvailableButton;
	public Button fbEnabledButton;

	public Button gcAvailableButton;
	public Button gcNotAvailableButton;
	public Button gcEnabledButton;

	public Button gpgAvailableButton;
	public Button gpgNotAvailableButton;
	public Button gpgEnabledButton;

	public Button continueButton;

	public Text nameHint;

	bool callbacksRegistered = false;

	public Image countryButtonImage;
	public Text countryButtonText;

	public override void ActivateWindow()
	{
		base.ActivateWindow();
		Color colorProper = backgroundImage.color;
		// Fully opaque in StartMenu, QuickMatch and QuickGameBattle; every other mode gets alpha
		// 0.75, so what lies behind the menu shows through.
		if(Dir.gm.CurrentMode == GameManager.GameMode.StartMenu || Dir.gm.CurrentMode == GameManager.GameMode.QuickMatch || Dir.gm.CurrentMode == GameManager.GameMode.QuickGameBattle)
			backgroundImage.canvasRenderer.SetColor(new Color(colorProper.r, colorProper.g, colorProper.b, 1f));
		else
			backgroundImage.canvasRenderer.SetColor(new Color(colorProper.r, colorProper.g, colorProper.b, 0.75f));

		SetMenu();
	}

	/// <summary>
	/// The name field gets the first candidate that passes IsOkUsername, in the order PublicName,
	/// fbName, gcName, gpgName; e.g. PublicName "Guest42" fails the guest rule, so a valid fbName
	/// "Ace" is shown instead. If none pass, the field keeps its current text.
	/// </summary>
	void SetMenu()
	{
		// Update input box...
		if(IsOkUsername(Dir.Player.PublicName))
			nameInputField.text = Dir.Player.PublicName;
		else if(IsOkUsername(Dir.Player.fbName))
			nameInputField.text = Dir.Player.fbName;
		else if(IsOkUsername(Dir.Player.gcName))
			nameInputField.text = Dir.Player.gcName;
		else if(IsOkUsername(Dir.Player.gpgName))
			nameInputField.text = Dir.Player.gpgName;

		// Update country button...
		Sprite flag = PhocaFlags.GetCountryFlagSprite(Dir.Player.CountryCode);
		// With no flag sprite for the code, the raw country code is shown as text instead.
		if(flag == null)
		{
			countryButtonImage.enabled = false;
			countryButtonText.text = Dir.Player.CountryCode;
		}
		else
		{
			countryButtonImage.enabled = true;
			countryButtonImage.sprite = flag;
			countryButtonText.text = string.Empty;
		}
	}

	void Update()
	{
		// Registration happens lazily on the first Update, and the flag keeps the handlers from
		// being added twice.
		if(!callbacksRegistered)
			RegisterCallbacks();
		
		// A missing session is treated as still logging in, so the service buttons stay hidden
		// until one exists.
		if (Dir.Player.ActiveSession == null)
		{
			// Update login symbols...
			someButtonRow.gameObject.SetActive(false);
			loggingInRow.gameObject.SetActive(true);
		}
		else
		{
			// Update login symbols...
			someButtonRow.gameObject.SetActive(true);
			loggingInRow.gameObject.SetActive(false);
			UpdateSomeButtons();
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Cancel();
		}

		// An empty, unfocused field is refilled from PublicName, but only when that name does not
		// start with "Guest" (case-sensitive here).
		if(!nameInputField.isFocused && string.IsNullOrEmpty(nameInputField.text) 
			&& !Dir.Player.PublicName.StartsWith("Guest"))
			nameInputField.text = Dir.Player.PublicName;

		// The first matching reason sets the hint: "ab" gives "Too short name!", "guest1" gives
		// "No guests! :)". A prefix such as "GUEST1" fails IsOkUsername, which ignores case, but
		// matches neither hint check and ends on "Invalid name!".
		if (IsOkUsername(nameInputField.text))
		{
			if(!continueButton.interactable)
				continueButton.interactable = true;
			if(nameHint.gameObject.activeInHierarchy)
				nameHint.gameObject.SetActive(false);
		}
		else
		{
			if(continueButton.interactable)
				continueButton.interactable = false;
			// The hint is shown only for non-empty text, so a cleared field shows no complaint.
			if(!nameHint.gameObject.activeInHierarchy && !string.IsNullOrEmpty(nameInputField.text))
				nameHint.gameObject.SetActive(true);

			if(string.IsNullOrEmpty(nameInputField.text))
			{
				if(nameHint.gameObject.activeInHierarchy)
					nameHint.gameObject.SetActive(false);
			}
			else if(NameHasInvalidCharacters(nameInputField.text))
			{
				nameHint.text = "Only latin letters!";
			}
			else if(nameInputField.text.StartsWith("Guest") || nameInputField.text.StartsWith("guest"))
			{
				nameHint.text = "No guests! :)";
			}
			else if(nameInputField.text.Length < 3)
			{
				nameHint.text = "Too short name!";
			}
			else if(nameInputField.text.Length > 11)
			{
				nameHint.text = "Too long name!";
			}
			else
			{
				nameHint.text = "Invalid name!";
			}
		}

		// Checked every frame, so the redirect happens as soon as conflicting credentials appear.
		if(!Collections.IsNullOrEmpty(Dir.Player.conflictingCredentials))
		{
			Dir.mm.ShowAccountIssueMenu();
		}
	}

	void RegisterCallbacks()
	{
		Dir.am.CredentialAddFailedCallbacks += CredentialAddFailedCallback;
		Dir.am.LoginCallbacks += PlayerLoggedInCallback;
		Dir.am.CredAddedCallbacks += CredAddedCallback;
		Dir.gm.PlayerChangedCallbacks += PlayerChangedCallback;
		callbacksRegistered = true;
	}

	void RemoveCallbacks()
	{
		Dir.am.CredentialAddFailedCallbacks -= CredentialAddFailedCallback;
		Dir.am.LoginCallbacks -= PlayerLoggedInCallback;
		Dir.am.CredAddedCallbacks -= CredAddedCallback;
		Dir.gm.PlayerChangedCallbacks -= PlayerChangedCallback;
		callbacksRegistered = false;
	}

	/// <summary>
	/// Casts the request to CredentialAddRequest.
	/// </summary>
	void CredentialAddFailedCallback(AccountRequest req)
	{
		CredentialAddRequest cr = (CredentialAddRequest)req;
	}

	void PlayerLoggedInCallback(WebAccount account)
	{
		SetMenu();
	}

	void CredAddedCallback(WebAccount account, Credential cred)
	{
		// SetMenu runs 0.1 seconds later through Invoke, which looks the method up by its name
		// string; renaming SetMenu would break this call without a compile error.
		Invoke("SetMenu", 0.1f);
	}

	void PlayerChangedCallback()
	{
		SetMenu();
	}

	/// <summary>
	/// Handlers are removed only if they were registered.
	/// </summary>
	void OnDestroy()
	{
		if(callbacksRegistered)
			RemoveCallbacks();
	}

	/// <summary>
	/// Each service shows its enabled button when the player holds that service's id, otherwise the
	/// buttons chosen in its else branch.
	/// </summary>
	void UpdateSomeButtons()
	{
		// Update facebook status
		if(Dir.Player.fbId != null)
		{
			fbEnabledButton.gameObject.SetActive(true);
			fbAvailableButton.gameObject.SetActive(false);
			fbNotAvailableButton.gameObject.SetActive(false);
		}
		else
		{
			fbEnabledButton.gameObject.SetActive(false);
			fbAvailableButton.gameObject.SetActive(true);
			fbNotAvailableButton.gameObject.SetActive(false);
		}
		
		// Update GameCenter status
		if(Dir.Player.gcId != null)
		{
			gcEnabledButton.gameObject.SetActive(true);
			gcAvailableButton.gameObject.SetActive(false);
			gcNotAvailableButton.gameObject.SetActive(false);
		}
		else
		{
			gcEnabledButton.gameObject.SetActive(false);
			gcAvailableButton.gameObject.SetActive(false);
			gcNotAvailableButton.gameObject.SetActive(false);
		}

		// Update GPG status
		if(Dir.Player.gpgId != null)
		{
			gpgEnabledButton.gameObject.SetActive(true);
			gpgAvailableButton.gameObject.SetActive(false);
			gpgNotAvailableButton.gameObject.SetActive(false);
		}
		else
		{
			gpgEnabledButton.gameObject.SetActive(false);
			gpgAvailableButton.gameObject.SetActive(true);
			gpgNotAvailableButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// A valid name is saved and announced through OnPlayerUpdated before leaving: Settings from
	/// the start menu, Tops otherwise. An invalid name is logged and handled like Cancel.
	/// </summary>
	public void Continue()
	{
		if(IsOkUsername(nameInputField.text))
		{
			Dir.Player.PublicName = nameInputField.text;
			Dir.gm.OnPlayerUpdated();
			GameAnalytics.NewDesignEvent("PlayerProfileMenu:Continue");
			if (Dir.gm.CurrentMode == GameManager.GameMode.StartMenu)
			{
				Dir.mm.ShowSettingsMenu();
			}
			else
			{
				Dir.mm.ShowTopsMenu();
			}
		}
		else
		{
			Debug.LogError("PlayerProfileMenu::Continue - tried to continue while name input is invalid '" + nameInputField.text + "'!");
			Cancel();
		}
	}
	
	/// <summary>
	/// Modes without a branch here, QuickGameBattle among them, log an error and fall back to the
	/// start menu.
	/// </summary>
	public void Cancel()
	{
		if (Dir.gm.CurrentMode == GameManager.GameMode.StartMenu)
		{
			Dir.mm.ShowSettingsMenu();
		}
		else if (Dir.gm.CurrentMode == GameManager.GameMode.CampaignStrategy)
		{
			Dir.mm.DisableMenus();
		}
		else if(Dir.gm.CurrentMode == GameManager.GameMode.QuickMatch)
		{
			Dir.mm.ShowQuickMatchMenu();
		}
		else
		{
			Debug.LogError("PlayerProfileMenuController::Continue - game mode is " + Dir.gm.CurrentMode + "!! Can't continue properly, showing start menu!");
			Dir.mm.ShowStartMenu(null);
		}
	}

	/// <summary>
	/// Each login or logout hands the current player to Dir.sm; the buttons then follow from the
	/// player's ids on the next Update.
	/// </summary>
	public void LoginFacebook()
	{
		Dir.sm.EnableFB(Dir.Player);
		GameAnalytics.NewDesignEvent("PlayerProfileMenu:LoginFacebook");
	}
	
	public void LogoutFacebook()
	{
		Dir.sm.DisableFB(Dir.Player);
		GameAnalytics.NewDesignEvent("PlayerProfileMenu:LogoutFacebook");
	}

	public void LoginGooglePlayGames()
	{
		Dir.sm.EnableGPG(Dir.Player);
		GameAnalytics.NewDesignEvent("PlayerProfileMenu:LoginGooglePlayGames");
	}
	
	public void LogoutGooglePlayGames()
	{
		Dir.sm.DisableGPG(Dir.Player);
		GameAnalytics.NewDesignEvent("PlayerProfileMenu:LogoutGooglePlayGames");
	}

	public void LoginGameCenter()
	{
		Dir.sm.EnableGC(Dir.Player);
		GameAnalytics.NewDesignEvent("PlayerProfileMenu:LoginGameCenter");
	}
	
	public void LogoutGameCenter()
	{
		Dir.sm.DisableGC(Dir.Player);
		GameAnalytics.NewDesignEvent("PlayerProfileMenu:LogoutGameCenter");
	}

	/// <summary>
	/// A character counts as invalid when the game font has no glyph for it; null or empty text has
	/// none.
	/// </summary>
	static bool NameHasInvalidCharacters(string name)
	{
		if(string.IsNullOrEmpty(name))
			return false;

		foreach(char c in name.ToCharArray())
		{
			if(!GameManager.Instance.gameFont.HasCharacter(c))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Valid means 3 to 11 characters, every one present in the game font, and no "guest" prefix in
	/// any case: "Bob" passes, "Guestly" and a 12-letter name fail.
	/// </summary>
	public static bool IsOkUsername(string name)
	{
		return !string.IsNullOrEmpty(name) 
			&& name.Length >= 3 && name.Length <= 11 
				&& !NameHasInvalidCharacters(name)
					&& !name.StartsWith("guest", true, CultureInfo.InvariantCulture);
	}

	public void OnNameEditDone()
	{
		if(IsOkUsername(nameInputField.text))
		{
			// Save valid new username!
			Dir.Player.PublicName = nameInputField.text.Replace("\n", string.Empty);
			Dir.gm.OnPlayerUpdated();
		}

		GameAnalytics.NewDesignEvent("PlayerProfileMenu:OnNameEditDone");
	}

	public void ChooseNationality()
	{
		Dir.mm.ShowNationalitySelectionMenu();
	}

	public void ContinueDisabledPressed()
	{
		// If the field is empty, the next Update hides this hint again.
		nameHint.gameObject.SetActive(true);
	}

}
