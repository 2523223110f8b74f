/*
 * Draws the end-of-battle results panel with immediate-mode GUI every frame. It shows an optional
 * black fade, a chosen screenshot as a full-screen background, the outcome, both sides' losses
 * and, on a player win, the gold, diamond, survival and level-up rewards. Buttons and screenshot
 * thumbnails appear only once the battle is done and no screenshot is pending.
 * SetWaitForScreenshot hides them, and BattleFinishedScreenshotDone pauses the simulation and
 * shows them again; OnGUI also stops waiting five seconds after the menu was enabled. Continue, by
 * button or Escape, hides the menu and asks GameManager to wrap up the battle.
 */
using UnityEngine;
using System.Collections;

public class BattleFinishedMenu : Singleton<BattleFinishedMenu>
{
	public GUISkin menuSkin;
	public Texture backgroundTexture;
	public float backgroundFadeoutTime = 0.5f;
	/// <summary>
	/// Screenshot picked from the thumbnails. It is drawn full-screen behind the panel and cleared
	/// each time the menu is enabled.
	/// </summary>
	private Texture backgroundScreenshotTexture;
	/// <summary>
	/// Time.time of the last enable; five seconds after it, OnGUI stops waiting for a screenshot.
	/// </summary>
	private float enableTime;
	/// <summary>
	/// Alpha of the black overlay, from 0 (hidden) to 1 (opaque), driven by the iTween value tweens
	/// through SetFadeValue.
	/// </summary>
	private float backgroundFadeAlpha;
	/// <summary>
	/// While true, the action buttons and thumbnails are not drawn.
	/// </summary>
	private bool waitForScreenshot;
	private bool drawFadeTexture;
	public Texture bonusMedalTexture;
	private bool fadeIn = true;
	
	void Awake()
	{
		// Keeps the menu object alive across scene loads.
		DontDestroyOnLoad(gameObject);
	}
	
	void OnEnable()
	{
        enableTime = Time.time;

        backgroundScreenshotTexture = null;
	}
	
	public void BattleFinishedScreenshotDone()
	{
		// Once the results screenshot has been taken, the simulation is paused and the buttons may
		// be drawn again.
		Singleton<GameManager>.Instance.PauseSimulation();

        waitForScreenshot = false;
	}

	public void SetWaitForScreenshot()
	{
		waitForScreenshot = true;
	}
	
	public void FadeToBlack()
	{
		// Starts fully clear so the tween always runs from 0 to 1, even if an earlier fade stopped
		// part-way.
		backgroundFadeAlpha = 0;
		
		Hashtable ht = new Hashtable();
		ht.Add("name", "FadeAnimation");
		ht.Add("onupdate", "SetFadeValue");
		ht.Add("from", 0.0f);
		ht.Add("to", 1.0f);
		ht.Add("time", 0.4f);
		ht.Add("ignoretimescale", true);
		// iTween calls SetFadeValue on this object every update with values from 0 to 1 over 0.4
		// s; ignoretimescale keeps it running while the simulation is paused.
		iTween.ValueTo(gameObject, ht);
	}
	
	public void FadeInBackground()
	{
		// Reverse of FadeToBlack: starts opaque and tweens to clear over 0.4 s.
		backgroundFadeAlpha = 1;

		Hashtable ht = new Hashtable();
		ht.Add("name", "FadeAnimation");
		ht.Add("onupdate", "SetFadeValue");
		ht.Add("from", 1.0f);
		ht.Add("to", 0.0f);
		ht.Add("time", 0.4f);
		ht.Add("ignoretimescale", true);
		iTween.ValueTo(gameObject, ht);
	}
	
	void DrawFade()
	{
		// Draws only when the overlay is visible and a texture is assigned. The texture is tinted
		// black at the fade alpha, and GUI.color is put back so later drawing is not darkened.
		if(backgroundFadeAlpha > 0 && backgroundTexture != null)
		{
			Color color = GUI.color;
			GUI.color = new Color(0, 0, 0, backgroundFadeAlpha);
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), backgroundTexture);
			GUI.color = color;
		}
	}
	
	public void FadeIn()
	{
	}
	
	void SetFadeValue(float value)
	{
		backgroundFadeAlpha = value;
	}
	
	void OnGUI()
	{
		// Draw order sets layering: the fade first, then the screenshot background, then the panel
		// on top.
		DrawFade();
		
		if(backgroundScreenshotTexture != null)
		{
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), backgroundScreenshotTexture);
		}
		
		GUISkin previousSkin = GUI.skin;
		GUI.skin = menuSkin;
		
		int fontSize = 16;
		
		// Adjusts the skin's Label style to centred 16-point text, which the labels and thumbnail
		// buttons below use.
		GUIStyle style = GUI.skin.GetStyle("Label");
		style.alignment = TextAnchor.UpperCenter;
		style.fontSize = fontSize;
		
		// Get bonus gold and medals.
		float bonusGold = 0;
		int bonusMedalHeight = 0;
		// The survival bonus is read before the box is laid out so the box can grow by 30 px for
		// the medal row; 420 then becomes 450.
		if(Singleton<GameManager>.Instance.IsBattleDone())
		{
			bonusGold = Singleton<CampaignManager>.Instance.GetSurvivalBonusGoldRewardFromBattle();
			if(bonusGold > 0)
			{
				bonusMedalHeight = 30;
			}
		}
		
		// Box
		int boxWidth = 400;
		int boxHeight = 420 + bonusMedalHeight;
		// Centres the box on screen, for example at x 760 and y 315 on 1920x1080 with a bonus.
		// Every rect until EndGroup is relative to this group.
		GUI.BeginGroup(new Rect((Screen.width / 2) - (boxWidth / 2), (Screen.height / 2) - (boxHeight / 2), boxWidth, boxHeight));
 		GUI.Box(new Rect(0, 0, boxWidth, boxHeight), "Battle Stats");
		
		string winner;
		if(!Singleton<GameManager>.Instance.IsBattleDone())
		{
			winner = "Battle is on!";
		}
		else
		{
			// A null winning team means neither army survived.
			FenvizoTeam winningTeam = Singleton<GameManager>.Instance.GetWinningTeam();
			if(winningTeam == null)
			{
				winner = "Both armies destroyed!";
			}
			else if(winningTeam == Singleton<CampaignManager>.Instance.playersTeam)
			{
				winner = "Victory!";
			}
			else
			{
				winner = "Battle lost";
			}
		}
		
		int startRow = 40;
		int rowSpacing = 15;
		int col =  0;
		GUI.Label(new Rect(col, startRow, boxWidth, 50), winner);
		startRow += rowSpacing * 2;
		
		// Soldier counts.
		FenvizoArmy playerArmy = Singleton<CampaignManager>.Instance.playersTeam.ArmyInBattle;
		FenvizoArmy opposingArmy = Singleton<CampaignManager>.Instance.GetOpposingTeam().ArmyInBattle;
		
		Color previousColor = GUI.color;
		float tintAmount = 0.9f;
		// Dims the text to 90% grey while keeping the current alpha; the colour is put back before
		// the buttons are drawn.
		GUI.color = new Color(tintAmount, tintAmount, tintAmount, previousColor.a);
		
		// Losses are the starting count minus survivors, so an army of 50 with 38 alive gives "You
		// lost 12 soldiers".
		string msg = "You lost " + (playerArmy.SoldierCount - playerArmy.LiveSoldiers) + " soldiers";
		string msg2 = "Enemy lost " + (opposingArmy.SoldierCount - opposingArmy.LiveSoldiers) + " soldiers";
		GUI.Label(new Rect(col, startRow, boxWidth, 40), msg);
		startRow += rowSpacing;
		GUI.Label(new Rect(col, startRow, boxWidth, 40), msg2);
		startRow += rowSpacing;
		
		// Rewards.
		if(Singleton<GameManager>.Instance.IsBattleDone())
		{
			FenvizoTeam winningTeam = Singleton<GameManager>.Instance.GetWinningTeam();
			if(winningTeam == Singleton<CampaignManager>.Instance.playersTeam)
			{
				startRow += rowSpacing;
				
				msg = "Takeaway From Battle";

                GUI.Label(new Rect(col, startRow, boxWidth, 40), msg);
                startRow += (int)(1.5f * rowSpacing);

                msg = "Gold: " + Singleton<CampaignManager>.Instance.GetGoldRewardFromBattle().ToString("0");
                GUI.Label(new Rect(col, startRow, boxWidth, 40), msg);
                startRow += rowSpacing;

                msg = "Diamonds: " + Singleton<CampaignManager>.Instance.GetDiamondRewardFromBattle(false);
                GUI.Label(new Rect(col, startRow, boxWidth, 40), msg);
                startRow += rowSpacing;

				// Shown only above a hundredth of a gold, not merely above zero.
				if(bonusGold > .01f)
				{
					startRow += (int)(rowSpacing * 0.75);
					
					msg = "Survival Bonus: +" + bonusGold.ToString("0") + " Gold";
					GUI.Label(new Rect(col, startRow, boxWidth, 40), msg);
					
					int medalWidth = 80;
					// The medals go 20 px above the bonus line, 80 px square at x 15 and x 305,
					// one on each side of the text.
					int medalHeight = startRow - 20;
					GUI.Label(new Rect(col + 15, medalHeight, medalWidth, medalWidth), bonusMedalTexture);
					GUI.Label(new Rect(col + 305, medalHeight, medalWidth, medalWidth), bonusMedalTexture);
					
					startRow += (int)(rowSpacing * 1.2);
				}

                int diamondLevelUpBonus = Singleton<CampaignManager>.Instance.GetLevelUpBonusDiamondRewardFromBattle();
                if(diamondLevelUpBonus > 0)
                {
                    GameObject soldierGameObject = playerArmy.playersSoldier;
                    FenvizoSoldier soldier = soldierGameObject.GetComponent<FenvizoSoldier>();
                    float skill = soldier.GetSkill();
                    string txt = Singleton<GameManager>.Instance.GetSkillDescription(skill);
                    msg = "Level Up: " + txt + " +" + diamondLevelUpBonus + " Diamond";
                    // Adds the plural "s" only for more than one diamond.
                    if (diamondLevelUpBonus > 1)
                    {
                        msg += "s";
                    }
                    GUI.Label(new Rect(col, startRow, boxWidth, 40), msg);
                    startRow += rowSpacing;
                }
			}
			
			// Restore color.
			if(waitForScreenshot && Time.time - enableTime > 5)
			{
				waitForScreenshot = false;
			}
			
			GUI.color = previousColor;
			
			// Buttons
			if(!waitForScreenshot)
			{
				// Buttons start at a fixed row rather than the running one, moved down 30 px when
				// the medal row is present.
				startRow = 187 + bonusMedalHeight;
				
				int buttonWidth = 300;
				int buttonHeight = 40;
				int buttonCol = (boxWidth - buttonWidth) / 2;
				
				GUIStyle buttonStyle = Singleton<GameManager>.Instance.GetSmallButtonStyle();

				startRow += 15;
				if(GUI.Button(
					new Rect(buttonCol, startRow, buttonWidth, buttonHeight),
					"Continue",
					buttonStyle))
				{
					ContinueAction();
				}
				
				// rowSpacing / 1.5 is 10, so the buttons are 50 px apart; without a bonus they sit
				// at 202, 252 and 302.
				startRow += (int)(rowSpacing / 1.5) + buttonHeight;
				if(GUI.Button(
					new Rect(buttonCol, startRow, buttonWidth, buttonHeight),
					"Share Results",
					buttonStyle))
				{
					Singleton<GameManager>.Instance.BattleFinishedResultsScreenshot();
				}
				
				startRow += (int)(rowSpacing / 1.5) + buttonHeight;
				if(GUI.Button(
					new Rect(buttonCol, startRow, buttonWidth, buttonHeight),
					"Share Screenshot",
					buttonStyle))
				{
					Singleton<GameManager>.Instance.ShareBattleScreenshot();
				}
				
				// Battle screenshot buttons.
				startRow += buttonHeight;
				int col2 = 0;
				int height = 90;
				// The thumbnail rect uses height (90) as its width and width as its height, scaled
				// by the screen aspect: 90 * 1080 / 1920 gives 50 px.
				int width = (int)(height * (float)Screen.height / Screen.width);
				
				int count = Singleton<Share>.Instance.battleScreenshotsCount;
				if(count > 4)
				{
					count = 4;
				}
				// With a 400 px box and four 90 px thumbnails, the gap is ((400 - 400) / 2) + 2 =
				// 2, and leftMargin is (400 - 366) / 2 = 17.
				int buttonGap = ((boxWidth - ((4 * height) + 40)) / 2) + 2;
				int leftMargin = (boxWidth - ((4 * height) + (3 * buttonGap))) / 2;
				// Centres the thumbnails in the space left below the buttons: a 420 px box, row
				// 342 and thumbnails 50 px tall give a margin of 14 and a top of 358.
				int topMargin = (boxHeight - startRow - width) / 2;
				int startRow2 = startRow + topMargin + 2;
				// Draws at most count thumbnails, capped at 4 above; when count is 0, none are
				// drawn.
				foreach(Texture2D texture in Singleton<Share>.Instance.battleScreenshots)
				{
					if(count == 0)
					{
						break;
					}
					
					// Clicking a thumbnail makes it the texture for sharing and the full-screen
					// background on later frames.
					if(GUI.Button(new Rect(leftMargin + (col2 * (height + buttonGap)), startRow2, height, width), texture, style))
					{
						Singleton<Share>.Instance.activeBattleTexture = texture;
						backgroundScreenshotTexture = texture;
					}
					
					col2++;
					if(col2 >= count)
					{
						break;
					}
				}
			}
		}
		
		GUI.color = previousColor;
		GUI.EndGroup();
		
		GUI.skin = previousSkin;
	}

    void ContinueAction()
    {
        // Deactivating the object first means neither OnGUI nor Update runs for this menu again
        // until it is reactivated.
        gameObject.SetActive(false);

		Singleton<GameManager>.Instance.WrapUpBattle();
    }
	
	void Update()
	{
		// Escape does the same as the Continue button.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
            ContinueAction();
        }
	}
}
