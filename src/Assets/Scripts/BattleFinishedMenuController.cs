/*
 * Shows the end-of-battle results and cycles the battle screenshots from Share.Instance behind
 * them. ActivateWindow primes the screenshot cycle and starts a coroutine that darkens the camera
 * glow. The first Update then fills the counters and the won or lost section once, and every
 * Update after that advances the screenshot background with black cross-fades. Continue closes the
 * window and hands over to GameManager.WrapUpBattle.
 */
using System.Collections;
using ElriNex;
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class BattleFinishedMenuController : MenuController {

	public Text	headingText;
	public CounterField killsCounter;
	public CounterField lossesCounter;

	public GameObject wonSection;
	public GameObject leaderSurvivedSection;
	public Text	leaderSurvivedHeading;
	public Text	leaderPromotionText;
	public Text	skillsImprovedText;
	public GameObject leaderLostSection;
	public CounterField goldLootCounter;
	public CounterField diamondLootCounter;
	public GameObject lostSection;

	public RawImage backgroundRawImage;
	public Image fadeBlackImage;
	public Button shareButton;
	public Button continueButton;
	public Text screenshotText;

	public float screenshotShowInterval = 3.5f;
	public float screenshotFadeTime = 0.25f;
	public Color menuGlowTint = Color.black;

	/// <summary>
	/// Latched by Update after UpdateTexts has run, so the results come from the first frame only.
	/// </summary>
	private bool textsUpdated = false;
	/// <summary>
	/// Counts screenshot switches; no cross-fade happens while it is 1, so the first screenshot
	/// appears without fading in.
	/// </summary>
	private int screenshotShowCount = 0;
	/// <summary>
	/// 1-based index into Share.Instance.battleScreenshots; 0 means no image is shown.
	/// </summary>
	private int showingScreenshot = 0;
	private float currentScreenshotStartTime = 0;
	private bool screenshotsReleased = false;

	public override void ActivateWindow ()
	{
		base.ActivateWindow ();

		// One below the count, so the first switch lands on the last screenshot: with 3
		// screenshots it goes 3, 1, 2, 3. With 0 screenshots it starts at -1, and the first switch
		// lands on 0, the no-image case.
		showingScreenshot = Share.Instance.battleScreenshotsCount - 1;
		// Putting the start one second ahead makes the shown duration negative on the first
		// UpdateBackground call within that second, which forces an immediate switch.
		currentScreenshotStartTime = Time.realtimeSinceStartup + 1.0f;

		shareButton.gameObject.SetActive(true);
		continueButton.gameObject.SetActive (true);
		screenshotText.gameObject.SetActive(false);
		fadeBlackImage.enabled = false;
		backgroundRawImage.enabled = false;

		StartCoroutine (SuppressGlowRoutine ());
	}

	/// <summary>
	/// Lerps the camera's GlowEffect tint to menuGlowTint over moveAnimationTime in real time, so
	/// Time.timeScale does not affect it, then sets the exact target.
	/// </summary>
	IEnumerator SuppressGlowRoutine() {

		var glow = Dir.Cam.GetComponent<GlowEffect> ();
		Color OriginalGlowTint = glow.glowTint;

		float animStartTime = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - animStartTime < moveAnimationTime) {
			var t = (Time.realtimeSinceStartup - animStartTime) / moveAnimationTime;
			glow.glowTint = Color.Lerp (OriginalGlowTint, menuGlowTint, t);
			yield return true;
		}
		glow.glowTint = menuGlowTint;
		yield break;
	}

	public void Continue() {
		DeactivateWindow ();
		GameManager.Instance.WrapUpBattle ();
	}

	public void ShareScreenshot() {
		GameAnalytics.NewDesignEvent ("Share:Results");
		Share.Instance.ShareScreenshot ();
	}

	/// <summary>
	/// Paired with OnScreenshotDone, which reverses exactly these three changes.
	/// </summary>
	public void OnScreenshot() {
		shareButton.gameObject.SetActive(false);
		continueButton.gameObject.SetActive (false);
		screenshotText.gameObject.SetActive(true);
	}

	public void OnScreenshotDone() {
		shareButton.gameObject.SetActive(true);
		continueButton.gameObject.SetActive (true);
		screenshotText.gameObject.SetActive(false);
	}

	private void UpdateTexts ()
	{
		FenvizoArmy playersArmy = Dir.cm.playersTeam.ArmyInBattle;
		FenvizoArmy otherArmy = Dir.cm.GetOpposingTeam ().ArmyInBattle;

		string teamName = Dir.cm.playersTeam.teamName;

		// Kills and losses are soldiers no longer alive: an enemy army of 40 with 28 alive gives
		// 12 kills.
		killsCounter.CountTarget = otherArmy.SoldierCount - otherArmy.LiveSoldiers;
		lossesCounter.CountTarget = playersArmy.SoldierCount - playersArmy.LiveSoldiers;

		if (!GameManager.Instance.IsBattleDone ()) {
			headingText.text = "Battle On";
			wonSection.SetActive (false);
			lostSection.SetActive (false);
		} else {
			FenvizoTeam winningTeam = GameManager.Instance.GetWinningTeam ();

			if (winningTeam == Dir.cm.playersTeam) {
				if (Dir.gm.CurrentMode == GameManager.GameMode.CampaignBattle) {
					headingText.text = teamName + " " + playersArmy.ArmyNumber + " WON!";
				} else {
					headingText.text = teamName + " WON!";
				}
				wonSection.SetActive (true);
				lostSection.SetActive (false);

				// Did the leader survive?
				if (Dir.ic.BattleDeaths == 0) {
					leaderSurvivedSection.SetActive (true);
					leaderLostSection.SetActive (false);

					// Did the leader level up?
					float newSkill = playersArmy.PlayersSoldier.GetSkill ();
					// Levels are compared, not raw skill values, so a gain within the same level
					// is no promotion.
					float newSkillLevel = Dir.gm.GetSkillLevel (newSkill);
					float oldSkill = Dir.ic.battleStartSkill;
					float oldSkillLevel = Dir.gm.GetSkillLevel (oldSkill);

					if (Dir.ic.BattleKills > 0) {
						leaderSurvivedHeading.text = "The Hero Scored " + Dir.ic.BattleKills + "!";
					} else {
						leaderSurvivedHeading.text = "The Hero Prevails!";
					}

					// Only one of the two texts ends up active: skillsImprovedText when the level
					// is unchanged, leaderPromotionText when it changed. SetActive is called only
					// when the state differs.
					if (skillsImprovedText.gameObject.activeInHierarchy != (newSkillLevel == oldSkillLevel)) {
						skillsImprovedText.gameObject.SetActive (newSkillLevel == oldSkillLevel);
					}
					
					if (leaderPromotionText.gameObject.activeInHierarchy == (newSkillLevel == oldSkillLevel)) {
						leaderPromotionText.gameObject.SetActive (newSkillLevel != oldSkillLevel);
					}
					
					if (newSkillLevel != oldSkillLevel) {
						leaderPromotionText.text = "Promoted to " + GameManager.Instance.GetSkillDescription (newSkill);
					}


				} else {
					leaderSurvivedSection.SetActive (false);
					leaderLostSection.SetActive (true);
				}

				// Any mode other than campaign or quick game logs an error and leaves the gold
				// counter unchanged.
				if (Dir.gm.CurrentMode == GameManager.GameMode.CampaignBattle) {
					goldLootCounter.CountTarget = Dir.cm.GetGoldRewardFromBattle ();
				} else if (Dir.gm.CurrentMode == GameManager.GameMode.QuickGameBattle) {
					goldLootCounter.CountTarget = Dir.qmm.GetGoldReward ();
				} else {
					Debug.LogError ("BattleFinishedMenuController::Update - invalid game mode " + Dir.gm.CurrentMode);
				}

				diamondLootCounter.CountTarget = Dir.cm.GetDiamondRewardFromBattle (false);
			} else {
				if (Dir.gm.CurrentMode == GameManager.GameMode.CampaignBattle) {
					headingText.text = teamName + " " + playersArmy.ArmyNumber + " LOST!";
				} else {
					headingText.text = teamName + " LOST!";
				}
				wonSection.SetActive (false);
				lostSection.SetActive (true);
			}
		}
	}

	void Update ()
	{
		if (currentOperation == WindowController.WindowOperation.deactivating) {
			return;
		}

		if (!textsUpdated) {
			UpdateTexts ();
			textsUpdated = true;
		}

		UpdateBackground ();
	}

	/// <summary>
	/// The shown duration is the smaller of the time since the switch and the time left in the
	/// interval. With 3.5 s it is 0.1 at both 0.1 s and 3.4 s, and -0.1 at 3.6 s, which triggers
	/// the next switch.
	/// </summary>
	private void UpdateBackground() {
		float screenshotShownDuration = Mathf.Min (Time.realtimeSinceStartup - currentScreenshotStartTime,
			currentScreenshotStartTime + screenshotShowInterval - Time.realtimeSinceStartup);

		// Screenshots are released?
		if (showingScreenshot > 0 
			&& !Share.Instance.battleScreenshots [showingScreenshot - 1].IsCreated ()) {

			// Once a shown screenshot is no longer created, screenshotsReleased latches and every
			// later switch shows no image.
			screenshotShownDuration = -1.0f;
			screenshotsReleased = true;
		}

		if (screenshotShownDuration < 0.0f) {

			currentScreenshotStartTime = Time.realtimeSinceStartup;
			screenshotShownDuration = 0.0f;
			++showingScreenshot;
			if (showingScreenshot > Share.Instance.battleScreenshotsCount) {
				showingScreenshot = 1;
			}
			++screenshotShowCount;

			// If screenshots are released show no screenshot
			if (screenshotsReleased) {
				showingScreenshot = 0;
			}

			if (showingScreenshot == 0) {
				backgroundRawImage.material.mainTexture = null;
				fadeBlackImage.enabled = true;
				backgroundRawImage.enabled = false;
			} else {
				
				fadeBlackImage.enabled = true;
				backgroundRawImage.enabled = true;
				backgroundRawImage.texture = Share.Instance.battleScreenshots [showingScreenshot - 1];
				backgroundRawImage.material.mainTexture = Share.Instance.battleScreenshots [showingScreenshot - 1];
			}
		}
		// The black alpha is 1 - duration / fade time: with 0.25 s it is fully black at a switch,
		// 0.5 at 0.125 s and clear from 0.25 s, mirrored before the next switch.
		if (screenshotShownDuration < screenshotFadeTime 
			&& screenshotShowCount > 1
			&& !screenshotsReleased
			&& Share.Instance.battleScreenshotsCount > 1) {
			
			fadeBlackImage.enabled = true;

			float blackAlpha = screenshotShownDuration / screenshotFadeTime;
			Color blackColor = Color.black;
			blackColor.a = 1.0f - blackAlpha;
			
			fadeBlackImage.canvasRenderer.SetColor (blackColor);
		} else {
			// This also undoes the enable done at each switch.
			fadeBlackImage.enabled = false;
		}
	}
}
