/*
 * Battle overlay that shows the followed soldier's level, kill streak and died state, or a
 * next-hero prompt. It also shows live counts for both armies and turns off the pause button while
 * enemy soldiers stand near it on the floor. RegisterCallbacks makes the menu manager hide the
 * overlay whenever a menu opens. The overlay returns when a menu closes during either battle mode.
 * Update works only in those two modes. Each frame it ends with ManagePauseButton, which checks up
 * to ten enemy soldiers round-robin.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BattleHUD : MenuController
{
    public Text killsText;
    public Text ardaleanCount;
    public Text chedirreanCount;

    public UILevelDisplay soldierLevelDisplay;

    int shownKills;

    int shownArdaleans;
    int shownChedirreans;

    /// <summary>
    /// Remembered so that the level lookup runs only when the displayed soldier changes.
    /// </summary>
    FenvizoSoldier shownTarget;

    public void RegisterCallbacks()
    {
        Dir.mm.EnableMenuCallbacks += OnMenuEnabled;
        Dir.mm.DisableMenuCallbacks += OnMenuDisabled;
    }

    void OnMenuEnabled(MenuController menu)
    {
        if (gameObject.activeInHierarchy)
            DeactivateWindow();
    }

    void OnMenuDisabled(MenuController menu)
    {
        // Closing a menu outside the two battle modes hides the overlay instead of restoring it.
        if (Dir.gm.CurrentMode == GameManager.GameMode.CampaignBattle || Dir.gm.CurrentMode == GameManager.GameMode.QuickGameBattle)
            ActivateWindow();
        else if (gameObject.activeInHierarchy)
            DeactivateWindow();
    }

    public GameObject diedSection;
    public GameObject nextHeroSection;

    public void ShowInGameMenu()
    {
        Dir.gm.ShowInGameMenu();
    }

    // Update is called once per frame
    void Update()
    {
        if (Dir.gm.CurrentMode != GameManager.GameMode.CampaignBattle && Dir.gm.CurrentMode != GameManager.GameMode.QuickGameBattle)
            return;

        // A pending next target takes precedence over the current Target: it shows its level and
        // the next-hero section, clears the kills text and hides the died section.
        if (Dir.ic.NextTargetSoldier != null)
        {
            if (diedSection.activeInHierarchy)
                diedSection.SetActive(false);

            FenvizoSoldier targetSoldier = Dir.ic.NextTargetSoldier;
            if (targetSoldier != shownTarget)
            {
                soldierLevelDisplay.gameObject.SetActive(true);
                soldierLevelDisplay.Level = Dir.gm.GetSkillLevelNumber(targetSoldier.GetSkill());
                shownTarget = targetSoldier;

                killsText.text = string.Empty;
                shownKills = -1;
                nextHeroSection.SetActive(true);
            }
        }
        else if (Dir.ic.Target != null)
        {
            FenvizoSoldier targetSoldier = Dir.ic.Target;
            if (targetSoldier != shownTarget)
            {
                soldierLevelDisplay.gameObject.SetActive(true);
                soldierLevelDisplay.Level = Dir.gm.GetSkillLevelNumber(targetSoldier.GetSkill());
                shownTarget = targetSoldier;
            }

            if (shownKills != targetSoldier.playerKillStreak)
            {
                killsText.text = "Kills: " + targetSoldier.playerKillStreak;
            }

            // SetActive is called only when the section's state differs from the target's dead
            // state.
            if (Dir.ic.Target.IsDead())
            {
                if (!diedSection.activeInHierarchy)
                    diedSection.SetActive(true);
            }
            else
            {
                if (diedSection.activeInHierarchy)
                    diedSection.SetActive(false);
            }

            if (nextHeroSection.activeInHierarchy)
                nextHeroSection.SetActive(false);
        }
        else
        {
            // With no target, everything is cleared and shownTarget is reset, so the next target
            // found triggers a fresh level lookup.
            soldierLevelDisplay.gameObject.SetActive(false);
            killsText.text = string.Empty;
            shownKills = -1;
            shownTarget = null;
            if (nextHeroSection.activeInHierarchy)
                nextHeroSection.SetActive(false);

            if (diedSection.activeInHierarchy)
                diedSection.SetActive(false);
        }

        if (shownArdaleans != Dir.gm.teamArdalean.ArmyInBattle.LiveSoldiers)
        {
            ardaleanCount.text = Dir.gm.teamArdalean.ArmyInBattle.LiveSoldiers.ToString();
        }

        if (shownChedirreans != Dir.gm.teamChedirrean.ArmyInBattle.LiveSoldiers)
        {
            chedirreanCount.text = Dir.gm.teamChedirrean.ArmyInBattle.LiveSoldiers.ToString();
        }

        ManagePauseButton();
    }

    public void NextHero()
    {
        Dir.ic.TakeNextTarget();
    }



    public float pauseButtonDisableSqrDistance = 100;
    public Button pauseButton;

    /// <summary>
    /// checkedSoldierIdx is the round-robin cursor into the enemy's live soldiers.
    /// disablingSoldierIdx is the last index found too close to the pause button.
    /// </summary>
    int checkedSoldierIdx;
    int disablingSoldierIdx;
    FenvizoArmy _enemyArmy;
    /// <summary>
    /// Resolved on first access and cached, so the opposing team is taken as it was at that moment.
    /// </summary>
    FenvizoArmy EnemyArmy
    {
        get
        {
            if (_enemyArmy == null)
                _enemyArmy = Dir.cm.GetOpposingTeam().ArmyInBattle;
            return _enemyArmy;
        }
    }

    /// <summary>
    /// Nullable only so the horizontal y = 0 plane can be built lazily.
    /// </summary>
    Plane? _floorPlane;
    Plane FloorPlane
    {
        get
        {
            if (_floorPlane == null)
                _floorPlane = new Plane(Vector3.up, Vector3.zero);
            return _floorPlane.Value;
        }
    }

    RectTransform _pauseButtonRect;
    Vector3 _pauseButtonScreenPos = Vector3.zero;

    Vector3 PauseButtonFloorPos
    {
        get
        {
            if (_pauseButtonRect == null)
                _pauseButtonRect = pauseButton.gameObject.GetComponent<RectTransform>();

            // The button's position is projected to the screen, and a camera ray through that
            // point is intersected with the floor.
            _pauseButtonScreenPos = Dir.Cam.WorldToScreenPoint(_pauseButtonRect.transform.position);
            Ray r = Dir.Cam.ScreenPointToRay(_pauseButtonScreenPos);

            float intersect;
            if (FloorPlane.Raycast(r, out intersect))
            {
                return r.GetPoint(intersect);
            }

            // If the ray misses the floor, a point along the ray at a distance of the button's
            // height plus 5 is used instead.
            return r.GetPoint(_pauseButtonRect.position.y + 5);
        }
    }

    void ManagePauseButton()
    {
        // At most ten soldiers are checked per frame. With 25 live enemies, frame one checks
        // indices 1..10, frame two 11..20, and frame three 21..24 and then wraps to 0..5.
        int streakSize = Mathf.Min(10, EnemyArmy.LiveSoldiers);

        Vector3 p = PauseButtonFloorPos;

        for (int i = 0; i < streakSize; i++)
        {
            checkedSoldierIdx++;
            // This wrap also pulls the cursor back when the army has shrunk below it.
            if (checkedSoldierIdx >= EnemyArmy.LiveSoldiers)
                checkedSoldierIdx = 0;

            FenvizoSoldier checkedSoldier = EnemyArmy.GetLiveSoldier(checkedSoldierIdx);

            // Squared distance avoids a square root; the default of 100 means within 10 world
            // units.
            bool wasTooClose = (checkedSoldier.transform.position - p).sqrMagnitude < pauseButtonDisableSqrDistance;

            if (wasTooClose)
            {
                disablingSoldierIdx = checkedSoldierIdx;
                if (pauseButton.interactable)
                {
                    pauseButton.interactable = false;
                    // The scan stops for this frame as soon as it disables the button.
                    return;
                }
            }
            else if (!pauseButton.interactable)
            {
                // The button is re-enabled when the soldier that disabled it is now far away. It
                // is also re-enabled when that index lies past the shrunken army and the last live
                // soldier is far, or whenever a next target is pending. For example,
                // disablingSoldierIdx 7 with 5 live soldiers re-enables on a far soldier at index
                // 4.
                if (disablingSoldierIdx == checkedSoldierIdx || (disablingSoldierIdx >= EnemyArmy.LiveSoldiers && checkedSoldierIdx == EnemyArmy.LiveSoldiers - 1))
                    pauseButton.interactable = true;
                else if (Dir.ic.NextTargetSoldier != null)
                    pauseButton.interactable = true;
            }
        }
    }
}
