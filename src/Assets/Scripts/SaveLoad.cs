/*
 * Saves and restores the game as two JSON strings in PlayerPrefs: a config with the player's
 * account, stats, settings and purchase lists, and a campaign with teams, armies, area owners and
 * triggers. Each Pack method builds plain dictionaries and lists for MiniJSON, and its Unpack
 * partner reads the same keys back, so a key or list order changed on one side must change on the
 * other. Saves run under one lock, which the save flag and WaitForSaveToFinish observe. LoadGame
 * must unpack the config before the campaign, because the campaign uses the restored player's gold
 * to set the player's team gold.
 */
using System;
using System.Collections.Generic;
using ElriNex;
using MiniJSON;
using UnityEngine;

// Keeps the player's config (account, stats, settings, purchases) and the campaign as JSON in PlayerPrefs.
public static class SaveLoad
{
    /// <summary>
    /// Each save overwrites the previous one under the same key, and saves written under a renamed
    /// key are no longer read.
    /// </summary>
    const string configKey = "Config";
    const string campaignKey = "Campaign";

    static readonly object saveLock = new object();
    /// <summary>
    /// True only while a Save is inside its lock; it is read without the lock, so it can be stale
    /// by the time the caller acts on it.
    /// </summary>
    static bool saveInProgress;

    // The player restored from the config by the last LoadGame, or null if there was none.
    public static OurPlayerInfo LoadedPlayer { get; private set; }

    public static bool IsSaveInProgress()
    {
        return saveInProgress;
    }

    public static void WaitForSaveToFinish()
    {
        // The empty lock body blocks the caller until a Save holding the lock on another thread
        // releases it; with no save running it returns at once.
        lock (saveLock) { }
    }

    public static void SaveConfig()
    {
        Save(false);
    }

    // The campaign is saved with the config, which holds the gold of the player's team.
    public static void SaveGame()
    {
        Save(true);
    }

    static void Save(bool campaign)
    {
        lock (saveLock)
        {
            saveInProgress = true;
            try
            {
                // The campaign is written before the config, and both reach disk in the single
                // PlayerPrefs.Save call.
                if (campaign)
                {
                    PlayerPrefs.SetString(campaignKey, Json.Serialize(PackCampaign()));
                }
                PlayerPrefs.SetString(configKey, Json.Serialize(PackConfig()));
                PlayerPrefs.Save();
            }
            finally
            {
                // In finally so that a failed serialisation still clears the flag before the
                // exception leaves Save.
                saveInProgress = false;
            }
        }
    }

    // Restores the player from the config, then the campaign. Returns false if there is no campaign to restore.
    public static bool LoadGame()
    {
        // Cleared first so that a missing or unreadable config leaves LoadedPlayer null, and
        // UnpackCampaign then keeps the team gold from the campaign.
        LoadedPlayer = null;
        Dictionary<string, object> config = Read(configKey);
        if (config != null)
        {
            UnpackConfig(config);
        }

        Dictionary<string, object> campaign = Read(campaignKey);
        // False when the campaign key is empty, its JSON doesn't parse, or its players team name
        // is unknown; the config may still have been restored.
        return campaign != null && UnpackCampaign(campaign);
    }

    static Dictionary<string, object> Read(string key)
    {
        string json = PlayerPrefs.GetString(key);
        // An unset key reads as the empty string, which counts as no save and is not logged.
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }
        // JSON whose top level isn't an object also yields null here and is logged like unparsable
        // text.
        Dictionary<string, object> data = Json.Deserialize(json) as Dictionary<string, object>;
        if (data == null)
        {
            Debug.LogError("SaveLoad::Read - could not parse saved " + key + ", ignoring it.");
        }
        return data;
    }

    #region config

    static Dictionary<string, object> PackConfig()
    {
        OurPlayerInfo p = Dir.Player;
        // Outside a campaign there is no team to copy from, and the player's own gold is saved;
        // inside one the team gold, a float, is truncated, so 12.7 is saved as 12.
        if (Dir.cm != null && Dir.cm.playersTeam != null)
        {
            p.Gold = (AntiRenletecInt)(int)Dir.cm.playersTeam.gold;
        }

        Dictionary<string, object> config = new Dictionary<string, object>();
        config["player"] = SerPack.PackPlayerInfo(p);
        config["credentials"] = SerPack.PackCredentials(p.effectiveCredentials);
        config["addCredentials"] = SerPack.PackCredentials(p.addqCredentials);
        config["removeCredentials"] = SerPack.PackCredentials(p.removeqCredentials);
        config["session"] = SerPack.PackGameSession(p.session);
        // UnpackConfig reads these by position 0 to 6, so the order here is the format.
        config["stats"] = new List<object> { p.kills, p.deaths, p.teamDeaths, p.battlesTotal, p.battlesWon, p.battlesLost, p.TeamKills };
        // A value that fails its tamper check is saved as null, which loads back as 0 gold, or as
        // no value for the other three.
        config["gold"] = SafeRead(p.Gold);
        config["unsentTeamKills"] = SafeRead(p.UnsentTeamKills);
        config["qmSoldiers"] = SafeRead(p.QMSoldiers);
        config["qmEnemies"] = SafeRead(p.QMEnemies);
        config["safeDiamonds"] = p.SafeDiamonds;
        config["safePurchaseValue"] = p.SafePurchaseValue;

        config["volume"] = AudioListener.volume;
        // The control type is only saved when an input controller exists; on load a missing key
        // keeps the controller's current type.
        if (Dir.ic != null)
        {
            config["controlType"] = (int)Dir.ic.InputControlType;
        }
        config["askRating"] = Dir.gm.askRating;
        config["gameStartCount"] = Dir.gm.gameStartCount;

        config["pendingPurchases"] = PackPurchases(Dir.iap.pendingPurchases);
        config["succeededPurchases"] = PackPurchases(Dir.iap.succeededPurchases);
        config["failedPurchases"] = PackPurchases(Dir.iap.failedPurchases);
        return config;
    }

    static void UnpackConfig(Dictionary<string, object> config)
    {
        // If the player can't be unpacked, nothing else in the config is restored: volume,
        // settings and purchases keep their current values and LoadedPlayer stays null.
        AccountCore account = SerPack.UnpackPlayerInfo(Collections.GetDictionary<string, object>(config, "player"), false);
        if (account == null)
        {
            Debug.LogError("SaveLoad::LoadGame - saved player could not be unpacked, keeping the new player.");
            return;
        }

        OurPlayerInfo p = new OurPlayerInfo(account);
        p.effectiveCredentials = SerPack.UnpackCredentials(Collections.GetObject(config, "credentials") as List<object>);
        p.addqCredentials = SerPack.UnpackCredentials(Collections.GetObject(config, "addCredentials") as List<object>);
        p.removeqCredentials = SerPack.UnpackCredentials(Collections.GetObject(config, "removeCredentials") as List<object>);
        Dictionary<string, object> session = Collections.GetDictionary<string, object>(config, "session");
        if (session != null)
        {
            p.session = SerPack.UnpackGameSession(session);
        }

        // Needs at least seven entries in PackConfig's order.
        int[] stats = Collections.GetArray<int>(config, "stats");
        p.kills = stats[0];
        p.deaths = stats[1];
        p.teamDeaths = stats[2];
        p.battlesTotal = stats[3];
        p.battlesWon = stats[4];
        p.battlesLost = stats[5];
        p.TeamKills = stats[6];
        p.Gold = SafeInt(config, "gold") ?? (AntiRenletecInt)0;
        p.UnsentTeamKills = SafeInt(config, "unsentTeamKills");
        p.QMSoldiers = SafeInt(config, "qmSoldiers");
        p.QMEnemies = SafeInt(config, "qmEnemies");
        // After the constructor, which trusts the public data, so that a changed diamond count is caught again
        p.SafeDiamonds = Collections.GetInt(config, "safeDiamonds") ?? 0;
        p.SafePurchaseValue = Collections.GetInt(config, "safePurchaseValue") ?? 0;

        AudioListener.volume = Collections.GetFloat(config, "volume") ?? 1f;
        int? controlType = Collections.GetInt(config, "controlType");
        if (controlType.HasValue && Dir.ic != null)
        {
            Dir.ic.InputControlType = (FenvizoInputController.ControlType)controlType.Value;
        }
        Dir.gm.askRating = Collections.GetBool(config, "askRating") ?? true;
        // Counts this start: a saved 4 becomes 5, and a config without the key becomes 1.
        Dir.gm.gameStartCount = (Collections.GetInt(config, "gameStartCount") ?? 0) + 1;

        // Entries are added to whatever the lists already hold; pending ones are only processed
        // once all three lists are filled.
        UnpackPurchases(config, "pendingPurchases", Dir.iap.pendingPurchases);
        UnpackPurchases(config, "succeededPurchases", Dir.iap.succeededPurchases);
        UnpackPurchases(config, "failedPurchases", Dir.iap.failedPurchases);
        Dir.iap.StartProcessingPendingPurchases();

        // Set last, so the running player is only replaced by one whose config was unpacked
        // without returning early.
        LoadedPlayer = p;
        Dir.Player = p;
    }

    static List<object> PackPurchases(List<PurchaseDef> purchases)
    {
        List<object> packed = new List<object>();
        foreach (PurchaseDef pd in purchases)
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            d["productId"] = pd.productId;
            // Stored as ticks, a long that new DateTime(ticks) turns back into the same date and
            // time on load.
            d["purchaseTime"] = pd.purchaseTime.Ticks;
            d["receipt"] = pd.receipt;
            d["isoCurrencyCode"] = pd.isoCurrencyCode;
            // Invariant culture so the price text, such as "4.99", parses the same on load
            // whatever the device's decimal separator is.
            d["localizedPrice"] = pd.localizedPrice.ToString(System.Globalization.CultureInfo.InvariantCulture);
            d["diamonds"] = SafeRead(pd.diamonds);
            packed.Add(d);
        }
        return packed;
    }

    static void UnpackPurchases(Dictionary<string, object> config, string key, List<PurchaseDef> purchases)
    {
        List<object> packed = Collections.GetObject(config, key) as List<object>;
        if (packed == null)
        {
            return;
        }
        foreach (object o in packed)
        {
            // Each entry must be a dictionary with a purchaseTime number and a parsable
            // localizedPrice string, as PackPurchases writes them.
            Dictionary<string, object> d = (Dictionary<string, object>)o;
            PurchaseDef pd = new PurchaseDef();
            pd.productId = Collections.GetString(d, "productId");
            pd.purchaseTime = new DateTime(Convert.ToInt64(d["purchaseTime"]));
            pd.receipt = Collections.GetString(d, "receipt");
            pd.isoCurrencyCode = Collections.GetString(d, "isoCurrencyCode");
            pd.localizedPrice = decimal.Parse(Collections.GetString(d, "localizedPrice"), System.Globalization.CultureInfo.InvariantCulture);
            pd.diamonds = SafeInt(d, "diamonds");
            purchases.Add(pd);
        }
    }

    // The value of a tamper-checked int, or null if there is none or it was tampered with.
    static object SafeRead(AntiRenletecInt value)
    {
        if (value == null)
        {
            return null;
        }
        try
        {
            return value.ReadValue();
        }
        catch (RenletecException)
        {
            return null;
        }
    }

    static AntiRenletecInt SafeInt(Dictionary<string, object> data, string key)
    {
        // A missing key or a JSON null gives null rather than a zero value, so callers can tell a
        // value that was not saved from 0.
        if (Collections.GetObject(data, key) == null)
        {
            return null;
        }
        return (AntiRenletecInt)Collections.GetInt(data, key).Value;
    }

    #endregion

    #region campaign

    static Dictionary<string, object> PackCampaign()
    {
        CampaignManager cm = Dir.cm;
        Dictionary<string, object> campaign = new Dictionary<string, object>();
        campaign["dayNumber"] = cm.dayNumber;
        campaign["prevShownWeaponDiamonds"] = cm.prevShownWeaponDiamonds;
        // Teams are saved and found again by teamName, so a save only loads while the names it
        // holds still match the game's two teams.
        campaign["playersTeam"] = cm.playersTeam.teamName;

        Dictionary<string, object> owners = new Dictionary<string, object>();
        // Area owners are keyed by the area's object name and looked up again with
        // Dir.map.GetArea.
        foreach (KeyValuePair<StrategicArea, FenvizoTeam> owner in Dir.map.owners)
        {
            owners[owner.Key.name] = owner.Value.teamName;
        }
        campaign["owners"] = owners;
        campaign["teams"] = new List<object> { PackTeam(Dir.gm.teamArdalean), PackTeam(Dir.gm.teamChedirrean) };

        Dictionary<string, object> triggers = new Dictionary<string, object>();
        foreach (FenvizoCampaignTrigger t in cm.currentTriggers)
        {
            // Only triggers in the current list are saved, each with the day it fired on.
            triggers[t.triggerName] = t.firedAtDay;
        }
        campaign["triggers"] = triggers;
        return campaign;
    }

    static bool UnpackCampaign(Dictionary<string, object> campaign)
    {
        CampaignManager cm = Dir.cm;
        FenvizoTeam playersTeam = GetTeam(Collections.GetString(campaign, "playersTeam"));
        // Checked before anything is changed, so an unknown team leaves the current campaign state
        // as it was.
        if (playersTeam == null)
        {
            Debug.LogError("SaveLoad::LoadGame - saved campaign has no known players team, starting a new campaign.");
            return false;
        }
        cm.playersTeam = playersTeam;

        // Owners first: an army entering an area it doesn't own would claim it.
        foreach (KeyValuePair<string, object> owner in Collections.GetDictionary<string, object>(campaign, "owners"))
        {
            StrategicArea area = Dir.map.GetArea(owner.Key);
            FenvizoTeam team = GetTeam((string)owner.Value);
            if (area != null && team != null)
            {
                Dir.map.ObtainOwnership(area, team);
            }
        }
        // Each saved team is restored by name; GetTeam logs a name that matches neither team, and
        // UnpackTeam skips it.
        foreach (object team in (List<object>)campaign["teams"])
        {
            UnpackTeam((Dictionary<string, object>)team);
        }
        // The gold of the player's team follows the player (as on a new campaign) if it changed after the campaign was saved
        object playersGold = LoadedPlayer == null ? null : SafeRead(LoadedPlayer.Gold);
        // For example, a campaign saved with 300 team gold and a config saved later by SaveConfig
        // with 450 gives the team 450; SaveGame writes both together, so after it they match.
        if (playersGold != null && (int)playersGold != (int)playersTeam.gold)
        {
            playersTeam.gold = (int)playersGold;
        }

        // Triggers are rebuilt first and then given their saved days; a current trigger the save
        // lacks gets -1, and a saved trigger no longer in the list is ignored.
        cm.InitTriggers();
        Dictionary<string, object> triggers = Collections.GetDictionary<string, object>(campaign, "triggers");
        foreach (FenvizoCampaignTrigger t in cm.currentTriggers)
        {
            t.firedAtDay = Collections.GetInt(triggers, t.triggerName) ?? -1;
        }

        // A campaign without a day number starts at day 1.
        cm.dayNumber = Collections.GetInt(campaign, "dayNumber") ?? 1;
        cm.prevShownWeaponDiamonds = Collections.GetInt(campaign, "prevShownWeaponDiamonds") ?? 0;
        return true;
    }

    static FenvizoTeam GetTeam(string teamName)
    {
        // Only the game manager's two teams are known, and the match is on the exact team name.
        if (Dir.gm.teamArdalean.teamName == teamName)
        {
            return Dir.gm.teamArdalean;
        }
        if (Dir.gm.teamChedirrean.teamName == teamName)
        {
            return Dir.gm.teamChedirrean;
        }
        Debug.LogError("SaveLoad::GetTeam - no team named " + teamName);
        return null;
    }

    static Dictionary<string, object> PackTeam(FenvizoTeam team)
    {
        Dictionary<string, object> t = new Dictionary<string, object>();
        t["teamName"] = team.teamName;
        t["gold"] = team.gold;
        t["goldExpenseDiscountFactor"] = team.goldExpenseDiscountFactor;
        t["diamondKillScore"] = team.diamondKillScore;
        List<object> weapons = new List<object>();
        foreach (Weapon w in team.weapons)
        {
            // Weapons are saved by id and matched again with GetWeapon on load.
            weapons.Add(w.weaponId);
        }
        t["weapons"] = weapons;

        List<object> armies = new List<object>();
        foreach (FenvizoArmy army in team.armies.Keys)
        {
            // Quick match armies are made anew from the player's QMSoldiers and QMEnemies
            if (army.GetCurrentArea() == null || army.GetCurrentArea().name != "QuickMatch")
            {
                armies.Add(PackArmy(army));
            }
        }
        t["armies"] = armies;
        return t;
    }

    static void UnpackTeam(Dictionary<string, object> t)
    {
        FenvizoTeam team = GetTeam(Collections.GetString(t, "teamName"));
        if (team == null)
        {
            return;
        }
        // Missing gold or discount keeps the team's current value, while a missing kill score
        // resets to 0.
        team.gold = Collections.GetFloat(t, "gold") ?? team.gold;
        team.goldExpenseDiscountFactor = Collections.GetFloat(t, "goldExpenseDiscountFactor") ?? team.goldExpenseDiscountFactor;
        team.diamondKillScore = Collections.GetInt(t, "diamondKillScore") ?? 0;
        // Cleared before refilling so the loaded list replaces the team's weapons; ids that
        // GetWeapon doesn't find are dropped.
        team.weapons.Clear();
        foreach (int id in Collections.GetArray<int>(t, "weapons") ?? new int[0])
        {
            Weapon w = Dir.gm.GetWeapon(id);
            if (w != null)
            {
                team.weapons.Add(w);
            }
        }
        // Each army is made anew through CreateArmy in UnpackArmy.
        foreach (object army in (List<object>)t["armies"])
        {
            UnpackArmy(team, (Dictionary<string, object>)army);
        }
    }

    static Dictionary<string, object> PackArmy(FenvizoArmy army)
    {
        Dictionary<string, object> a = new Dictionary<string, object>();
        a["number"] = army.ArmyNumber;
        StrategicArea target = army.GetCurrentDestination();
        StrategicRoute route = army.GetCurrentRoute();
        // An army in an area saves that area, and one on a route saves both ends and how far it
        // went; one with neither saves no location, and on load gets neither EnterArea nor
        // SetTravelLocation.
        if (army.GetCurrentArea() != null)
        {
            a["area"] = army.GetCurrentArea().name;
        }
        else if (route != null && target != null)
        {
            // routeFrom is the route end the army left: on a route from A to B heading for A,
            // target A is not toArea B, so routeFrom is B and routeTo is A.
            a["routeFrom"] = (route.toArea == target ? route.fromArea : route.toArea).name;
            a["routeTo"] = target.name;
            a["routeTraveled"] = army.GetCurrentRouteTraveled();
        }

        List<object> tasks = new List<object>();
        foreach (FenvizoArmyTask task in army.assignedTasks)
        {
            if (task.delete)
            {
                continue;
            }
            Dictionary<string, object> d = new Dictionary<string, object>();
            // The task type is saved by name through TaskName and read back through NameToType, so
            // the two tables must stay inverse of each other.
            d["taskType"] = FenvizoArmyTask.TaskName[task.taskType];
            d["proportionTime"] = task.proportionTime;
            d["isPersistentTask"] = task.isPersistentTask;
            d["done"] = task.done;
            d["taskTarget"] = task.taskTarget == null ? null : task.taskTarget.name;
            tasks.Add(d);
        }
        a["tasks"] = tasks;

        List<object> soldiers = new List<object>();
        for (int i = 0; i < army.SoldierCount; ++i)
        {
            FenvizoSoldier soldier = army.GetSoldier(i);
            // Dead soldiers are left out, so a loaded army holds only the living.
            if (soldier.IsDead())
            {
                continue;
            }
            Dictionary<string, object> s = new Dictionary<string, object>();
            s["baseExperience"] = soldier.Shooter.baseExperience;
            s["shotsFired"] = soldier.Shooter.shotsFired;
            s["kills"] = soldier.Shooter.kills;
            s["battlesSurvived"] = soldier.Shooter.battlesSurvived;
            s["healthBaseExperience"] = soldier.Health.baseExperience;
            s["healthBattlesSurvived"] = soldier.Health.battlesSurvived;
            s["trainingDaysDone"] = soldier.Health.trainingDaysDone;
            s["wounds"] = soldier.Health.wounds;
            s["maxHealth"] = soldier.Health.maxHealth;
            s["health"] = soldier.Health.health;
            s["walkingSpeed"] = soldier.Motor.walkingSpeed;
            s["hero"] = soldier == army.PlayersSoldier;
            List<object> weapons = new List<object>();
            // A soldier's weapons are found by asking about each weapon in allWeapons, so only
            // weapons in that list are saved.
            foreach (Weapon w in Dir.gm.allWeapons)
            {
                if (soldier.HasWeapon(w))
                {
                    weapons.Add(w.weaponId);
                }
            }
            s["weapons"] = weapons;
            soldiers.Add(s);
        }
        a["soldiers"] = soldiers;

        // UnpackArmy reads these five by position, in this order.
        a["stats"] = new List<object> { army.battlesWon, army.battlesLost, army.battlesTotal, army.killsTotal, army.casualtiesTotal };
        a["uncontrollableForAITillDay"] = army.uncontrollableForAITillDay;
        return a;
    }

    static void UnpackArmy(FenvizoTeam team, Dictionary<string, object> a)
    {
        // A save without a number makes army number 0.
        FenvizoArmy army = team.CreateArmy(Collections.GetInt(a, "number") ?? 0);
        foreach (object o in (List<object>)a["soldiers"])
        {
            Dictionary<string, object> s = (Dictionary<string, object>)o;
            FenvizoSoldier soldier = army.AddSoldier();
            // Missing experience keeps the value AddSoldier gave; missing counters reset to 0.
            soldier.Shooter.baseExperience = Collections.GetInt(s, "baseExperience") ?? soldier.Shooter.baseExperience;
            soldier.Shooter.shotsFired = Collections.GetInt(s, "shotsFired") ?? 0;
            soldier.Shooter.kills = Collections.GetInt(s, "kills") ?? 0;
            soldier.Shooter.battlesSurvived = Collections.GetInt(s, "battlesSurvived") ?? 0;
            // Called after the shooter fields are set so the skill is worked out from the restored
            // values; the same holds for Health.UpdateSkill below.
            soldier.Shooter.UpdateSkill();
            soldier.Health.baseExperience = Collections.GetInt(s, "healthBaseExperience") ?? soldier.Health.baseExperience;
            soldier.Health.battlesSurvived = Collections.GetInt(s, "healthBattlesSurvived") ?? 0;
            soldier.Health.trainingDaysDone = Collections.GetFloat(s, "trainingDaysDone") ?? 0f;
            soldier.Health.wounds = Collections.GetFloat(s, "wounds") ?? 0f;
            soldier.Health.maxHealth = Collections.GetFloat(s, "maxHealth") ?? soldier.Health.maxHealth;
            soldier.Health.health = Collections.GetFloat(s, "health") ?? soldier.Health.health;
            soldier.Health.UpdateSkill();
            soldier.Motor.walkingSpeed = Collections.GetFloat(s, "walkingSpeed") ?? soldier.Motor.walkingSpeed;
            foreach (int id in Collections.GetArray<int>(s, "weapons") ?? new int[0])
            {
                soldier.AddWeaponOrAmmo(Dir.gm.GetWeapon(id));
            }
            // GetBool gives a nullable here, so a missing hero key counts as false.
            if (Collections.GetBool(s, "hero") == true)
            {
                army.AssignPlayersSoldier(soldier);
            }
        }

        string areaName = Collections.GetString(a, "area");
        if (areaName != null)
        {
            army.EnterArea(areaName);
        }
        else if (a.ContainsKey("routeTo"))
        {
            army.SetTravelLocation(Dir.map.GetArea(Collections.GetString(a, "routeFrom")), Dir.map.GetArea(Collections.GetString(a, "routeTo")),
                                   Collections.GetFloat(a, "routeTraveled") ?? 0f);
            // Only called for an army on a route; an army placed in an area goes through EnterArea
            // instead.
            army.UpdateConnectionsToProviderAreas();
        }

        foreach (object o in (List<object>)a["tasks"])
        {
            Dictionary<string, object> d = (Dictionary<string, object>)o;
            string targetName = Collections.GetString(d, "taskTarget");
            // A target area that can't be found gives a task with a null target rather than a
            // skipped task.
            StrategicArea target = targetName == null ? null : Dir.map.GetArea(targetName);
            army.AddTask(FenvizoArmyTask.NameToType[Collections.GetString(d, "taskType")], Collections.GetFloat(d, "proportionTime") ?? 0f,
                         Collections.GetBool(d, "isPersistentTask") ?? false, Collections.GetBool(d, "done") ?? false,
                         target == null ? null : target.gameObject);
        }

        // Needs five entries in PackArmy's order.
        int[] stats = Collections.GetArray<int>(a, "stats");
        army.battlesWon = stats[0];
        army.battlesLost = stats[1];
        army.battlesTotal = stats[2];
        army.killsTotal = stats[3];
        army.casualtiesTotal = stats[4];
        army.uncontrollableForAITillDay = Collections.GetInt(a, "uncontrollableForAITillDay") ?? 0;
    }

    #endregion
}
