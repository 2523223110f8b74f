/*
 * Runs the pre-battle screen. ActivateWindow points control and the map camera at the player's
 * army, fills the leader's level displays and may offer a rewarded video for extra soldiers.
 * Update refreshes the counts and skill texts each frame and reflects the loading state on the
 * buttons. Continue, also bound to Escape, starts the battle through a delayed InitBattle.
 */
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;

public class BattleStartingMenuController : MenuController
{
	/// <summary>
	/// Static and set true after every activation, so the video offer is rolled only once unless
	/// other code sets it back to false.
	/// </summary>
	public static bool FreeSoldiersFlipDone { get; set; }

	public CounterField	    leftCount;
	public CounterField	    rightCount;
	public Text             leftSkill;
	public Text             rightSkill;
	public Text             loadingText;
	public GameObject	    soldierSection;
	/// <summary>
	/// Caches the last skill shown so the text is rebuilt only on change; the first frame fills it
	/// unless the skill is exactly 0.
	/// </summary>
	public float			shownSoldierSkill = 0;
	public Text			    soldierSkill;
	public UILevelDisplay	shootingLevelDisplay;
	public UILevelDisplay	dexterityLevelDisplay;
	public UILevelDisplay	survivalLevelDisplay;
	public GameObject	    videoAvailableSection;
	public Button		    startButton;
	public Button		    reinforcementsButton;

	private bool	battleLoading = false;
	/// <summary>
	/// Soldiers granted per finished video, and also the headroom below maxSoldiers the offer
	/// needs.
	/// </summary>
	private int	    videoExtraSoldiers = 7;
	/// <summary>
	/// Static: cleared by a finished video and set again by Continue.
	/// </summary>
	private static bool videoAdsAllowed = true;

	public override void ActivateWindow ()
	{
		base.ActivateWindow ();

		FenvizoArmy playersArmy = Dir.cm.playersTeam.ArmyInBattle;
		FenvizoArmy otherArmy = Dir.cm.GetOpposingTeam ().ArmyInBattle;

		Dir.sic.Target = playersArmy;

		// Disable auto focus on army while battle starting menu is open
		Dir.sic.allowAutofocusOnNextArmy = false;
		Dir.sic.armyControlMode = StrategicInputController.ArmyControlMode.NoControl;

		ElriNex.Singleton<MapCameraController>.Instance.SetTarget (playersArmy.gameObject.transform);

		FenvizoSoldier playerSoldier = playersArmy.PlayersSoldier;
		shootingLevelDisplay.Level = Dir.gm.GetSkillLevelNumber (playerSoldier.Shooter.GetSkill ());
		survivalLevelDisplay.Level = Dir.gm.GetSkillLevelNumber (playerSoldier.Health.GetSkill ());
		// The dexterity display shows the mean of the shooting and survival levels.
		dexterityLevelDisplay.Level = (shootingLevelDisplay.Level + survivalLevelDisplay.Level) / 2;

		int armySizeDiff = otherArmy.SoldierCount - playersArmy.SoldierCount;
		float percentage = Random.Range (0.0f, 1.0f);
		// The offer chance grows with the enemy's size lead: 60 enemies against 40 gives 0.25 +
		// 0.0025 × 20 = 0.30, and 40 against 60 gives 0.20.
		float soldiersRatio = 0.25f + 0.0025f * armySizeDiff;
		if (playersArmy.SoldierCount <= playersArmy.maxSoldiers - videoExtraSoldiers 
			&& Dir.adm.VideoAvailable 
			&& videoAdsAllowed
			&& percentage < soldiersRatio
			&& !BattleStartingMenuController.FreeSoldiersFlipDone) {
			videoAvailableSection.SetActive (true);
			soldierSection.SetActive (false);
		} else {
			videoAvailableSection.SetActive (false);
			soldierSection.SetActive (true);
		}
		// Removed in DeactivateWindow; unbalanced pairs would add soldiers more than once per
		// video.
		Dir.adm.VideoFinishedHandlers += OnVideoAdFinished;

		BattleStartingMenuController.FreeSoldiersFlipDone = true;
	}

	public override void DeactivateWindow ()
	{
		base.DeactivateWindow ();

		Dir.adm.VideoFinishedHandlers -= OnVideoAdFinished;

		gameObject.SetActive (false);
	}

	public void ShowVideo ()
	{
		Dir.adm.ShowVideoAd ();
	}

	private void OnVideoAdFinished ()
	{
		Dir.cm.playersTeam.ArmyInBattle.AddSoldiers (videoExtraSoldiers);
		videoAvailableSection.SetActive (false);
		soldierSection.SetActive (true);
		videoAdsAllowed = false;
	}

	public void CloseAdSection ()
	{
		videoAvailableSection.SetActive (false);
		soldierSection.SetActive (true);
	}

	public void Continue ()
	{
		// Blocks a second InitBattle from repeated clicks or Escape presses, and lets Update show
		// the loading text and lock the buttons during the 0.1 s delay.
		if (battleLoading) return;
		battleLoading = true;
        videoAdsAllowed = true;
		Dir.sic.HideArmyPointer ();
		// Invoked by method name, so renaming InitBattle breaks this call without a compile error.
		Dir.cm.Invoke ("InitBattle", 0.1f);
	}

	public void Reinforcements ()
	{
		Dir.mm.ShowReinforcementsMenu ();
	}
	
	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Escape)) {
			Continue ();
			return;
		}

		FenvizoArmy playersArmy = Dir.cm.playersTeam.ArmyInBattle;
		FenvizoArmy otherArmy = Dir.cm.GetOpposingTeam ().ArmyInBattle;

		// Without both armies nothing can be filled, so the frame is skipped after logging.
		if (playersArmy == null || otherArmy == null) {
			Debug.LogError ("BattleStartingMenuController::ActivateWindow - Players army in battle " + playersArmy + " or enemy army " + otherArmy + " null, can't set menu.");
			return;
		}
		
		leftCount.CountTarget = playersArmy.SoldierCount;
		rightCount.CountTarget = otherArmy.SoldierCount;

		leftSkill.text = Dir.gm.GetSkillDescription (playersArmy.GetAverageSkill ());
		rightSkill.text = Dir.gm.GetSkillDescription (otherArmy.GetAverageSkill ());

		FenvizoSoldier playerSoldier = playersArmy.PlayersSoldier;
		if (shownSoldierSkill != playerSoldier.GetSkill ()) {
			shownSoldierSkill = playerSoldier.GetSkill ();
			soldierSkill.text = Dir.gm.GetSkillDescription (playerSoldier.GetSkill ()) 
				+ ", " + playerSoldier.Shooter.kills + " kills";
		}

	// Hide/view Loading text	
		if (battleLoading == true) {
			loadingText.gameObject.SetActive (true);
			
			// Both buttons follow startButton's state and change only when it differs.
			if (startButton.interactable) {
				reinforcementsButton.interactable = false;
				startButton.interactable = false;
			}
		} else {
			loadingText.gameObject.SetActive (false);
			
			if (!startButton.interactable) {
				reinforcementsButton.interactable = true;
				startButton.interactable = true;
			}
		}
	}
}
