/*
 * Runs the heads-up display for the campaign strategy mode. Its button handlers forward to shared
 * managers reached through Dir. Update polls game state every frame to set which buttons work,
 * show pending purchases, refresh the selected army's info board and move the gold and diamond
 * counters. RegisterCallbacks ties the window to the menu manager, so the HUD hides while another
 * menu is open.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class StrategyHUD : MenuController
{
#region FIELDS
    [Header("UI references")]
    public Button nextDayButton;
    public Button nextArmyButton;
    public Text processingText;
    public CounterField goldCounter;
    public CounterField diamondsCounter;
    public Button mergeButton;
    public Button splitButton;
    public Button hireButton;
    public RectTransform armyInfoContainer;
    public Text armyNameText;
    public UILevelDisplay armyLevelDisplayLeft;
    public UILevelDisplay armyLevelDisplayRight;
    public Text armyTasksText;
#endregion FIELDS

    /// <summary>
    /// Seeds both counters with the current gold and diamond values; Update afterwards only moves
    /// their CountTarget.
    /// </summary>
    public void Init()
    {
        goldCounter.Init(Dir.cm.playersTeam.gold);
        diamondsCounter.Init(Dir.Player.Diamonds);
    }

	public void RegisterCallbacks()
	{
		Dir.mm.EnableMenuCallbacks += OnMenuEnabled;
		Dir.mm.DisableMenuCallbacks += OnMenuDisabled;
	}

	public void ShowMenu()
	{
		Dir.gm.ShowStartMenu();
	}

	public void NextArmy()
	{
		Dir.sic.NextArmy();
	}

	public void NextDay()
	{
		Dir.cm.SimulateDay();
	}

	public void ShowTops()
	{
		Dir.gm.ShowTops();
	}

	/// <summary>
	/// Hire, Split and Merge only switch the input controller's army control mode; outside Default
	/// mode, Update hides all three action buttons.
	/// </summary>
	public void Hire()
	{
		Dir.sic.armyControlMode = StrategicInputController.ArmyControlMode.Hiring;
	}

	public void Split()
	{
		Dir.sic.armyControlMode = StrategicInputController.ArmyControlMode.Splitting;
	}

	public void Merge()
	{
		Dir.sic.armyControlMode = StrategicInputController.ArmyControlMode.Merging;
	}

	void OnMenuEnabled(MenuController menu)
	{
		if(gameObject.activeInHierarchy)
			DeactivateWindow();
	}

	/// <summary>
	/// When a menu closes, the HUD comes back only in CampaignStrategy mode; in any other mode it
	/// is deactivated if it is active.
	/// </summary>
	void OnMenuDisabled(MenuController menu)
	{
		if(Dir.gm.CurrentMode == GameManager.GameMode.CampaignStrategy)
		{
			ActivateWindow();
		}
		else if(gameObject.activeInHierarchy)
		{
			DeactivateWindow();
		}
	}

	void Update()
	{
		// Day initialization is checked first, so it blocks both buttons even while the opposing
		// AI is controlling armies; AI control blocks only the next-day button.
		if(Dir.cm.DayInitializing)  // day initializing
		{
			nextDayButton.interactable = false;
			nextArmyButton.interactable = false;
			processingText.gameObject.SetActive(true);
		}
		else if(Dir.cm.GetOpposingTeam().gameObject.GetComponent<FenvizoTeamAI>().IsControllingArmies()){    // automatic control mode
			nextDayButton.interactable = false;
			nextArmyButton.interactable = true;
			processingText.gameObject.SetActive(false);
		}
		else// User control mode
		{
			nextDayButton.interactable = true;
			nextArmyButton.interactable = true;
			processingText.gameObject.SetActive(false);
		}

		// Pending purchases are announced only between day simulations and while no other menu is
		// open, so they wait instead of interrupting.
		if(!Dir.cm.IsDaySimulationRunning() && !Dir.mm.IsAnyMenuActive() && Dir.iap.succeededPurchases.Count > 0)
		{
			Dir.mm.ShowPurchasedMenu(null);
		}

		// Update the army info board on top
		if(Dir.sic.Target != null && !Dir.cm.IsDaySimulationRunning())
		{
			armyInfoContainer.gameObject.SetActive(true);
			armyNameText.text = "Army " + Dir.sic.Target.ArmyNumber;
			float averageSkill = Dir.sic.Target.GetAverageSkill();
			// Both level displays show the same level, derived from the army's average skill.
			armyLevelDisplayLeft.Level = Dir.gm.GetSkillLevelNumber(averageSkill);
			armyLevelDisplayRight.Level = Dir.gm.GetSkillLevelNumber(averageSkill);
			SetAssignedTasksText();

		}else {
			armyInfoContainer.gameObject.SetActive(false);
		}

		// Action buttons appear only for a selected army in Default mode that still has unassigned
		// day time. Each button's interactable state then shows whether its action is possible;
		// for example, split needs CanReorganize and more than one soldier.
		if(Dir.sic.Target != null && Dir.sic.armyControlMode == StrategicInputController.ArmyControlMode.Default && Dir.sic.Target.NonAssignedDayTime() > 0.0f)
		{
			if(!splitButton.gameObject.activeInHierarchy)
				splitButton.gameObject.SetActive(true);
			if(!mergeButton.gameObject.activeInHierarchy)
				mergeButton.gameObject.SetActive(true);
			if(!hireButton.gameObject.activeInHierarchy)
				hireButton.gameObject.SetActive(true);

			if(Dir.sic.Target.CanReorganize() && Dir.sic.Target.SoldierCount > 1)
				splitButton.interactable = true;
			else
				splitButton.interactable = false;

			if(!ElriNex.Collections.IsNullOrEmpty(Dir.sic.Target.GetMergeAlternatives()))
				mergeButton.interactable = true;
			else
				mergeButton.interactable = false;

			if(Dir.sic.Target.CanHireSoldiers())
				hireButton.interactable = true;
			else
				hireButton.interactable = false;
		}
		else
		{
			splitButton.gameObject.SetActive(false);
			mergeButton.gameObject.SetActive(false);
			hireButton.gameObject.SetActive(false);
		}

		// Update counters
		goldCounter.CountTarget = Dir.cm.playersTeam.gold;
		diamondsCounter.CountTarget = Dir.Player.Diamonds;
	}

	/// <summary>
	/// Builds a comma-separated list of the selected army's task names, with travel days left
	/// rounded up for Travel tasks; for example, 2.4 days left appends " 3 DAYS" to the travel
	/// task's name.
	/// </summary>
	void SetAssignedTasksText() {
		FenvizoArmy army = Dir.sic.Target;

		if(army.assignedTasks.Count == 0) armyTasksText.text = string.Empty;

		string taskTextValue = string.Empty;
		foreach(FenvizoArmyTask task in army.assignedTasks) {
			string taskName = FenvizoArmyTask.TaskName[task.taskType];
			if(task.taskType == FenvizoArmyTask.TaskType.Travel) {
				taskName += " " + Mathf.Ceil(army.TravelDaysLeft()) + " DAYS";
			}
			if(!String.IsNullOrEmpty(taskTextValue)) {
				taskTextValue += ", ";
			}
			taskTextValue += taskName;
		}
		armyTasksText.text = taskTextValue;
	}
}
