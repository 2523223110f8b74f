/*
 * Runs one turn of the team's campaign AI as a coroutine spread over several frames. It merges
 * idle armies, takes a snapshot of both teams' armies, scores every area, keeps a ranked list of
 * attack plans between days, hires soldiers, starts the attacks that have enough free soldiers,
 * and moves the remaining idle armies toward the areas that need them. The steps share the
 * snapshot and the orderedArmies set. EvaluateAreas fills committedSoldiers and menStillNeeded,
 * and the later steps read and change them, so the order of steps in ControlArmies matters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Campaign AI of the team the player doesn't play. Each day it reads the map into a FenvizoGameStateInfo, evaluates
// the areas, and gives its armies merge, hire, split and travel orders through the FenvizoArmy API.
public class FenvizoTeamAI : MonoBehaviour
{
    public float attackStrengthFactor = 1.5f;   // soldiers sent per enemy soldier expected at the target
    public float defenseStrengthFactor = 1.0f;  // soldiers kept per enemy soldier threatening an area
    public int minAttackSoldiers = 3;
    public float goldReserveDays = 3f;          // days of deficit kept in gold when hiring
    public int attackPlanKeepDays = 3;          // days an attack plan may wait for its soldiers
    public float soldierYieldWorth = 10f;       // gold that one hireable soldier of an area is worth

    /// <summary>
    /// Fetched from the same GameObject on every ControlArmies run, and null before the first run.
    /// </summary>
    FenvizoTeam team;
    /// <summary>
    /// Set while a ControlArmies run spans its frames, so a second call in that time returns at
    /// once.
    /// </summary>
    bool controllingArmies;
    /// <summary>
    /// Starting both totals at 10 gives an efficiency of 1 and damps early battles: after losing 5
    /// and killing 15, the ratio is 25/15 ≈ 1.67, not 3.
    /// </summary>
    int ownLosses = 10;     // soldiers lost and killed in this team's battles, starting from an even guess
    int enemyLosses = 10;
    /// <summary>
    /// Kept across days. UpdateAttackPlans prunes the list, re-scores it and sorts it by reward,
    /// best first.
    /// </summary>
    List<AttackPlan> attackPlans = new List<AttackPlan>();
    /// <summary>
    /// Armies ordered or merged away in this turn. IsControllable and AddArmyInfos skip them, and
    /// the set is cleared when a run starts.
    /// </summary>
    HashSet<FenvizoArmy> orderedArmies = new HashSet<FenvizoArmy>();

    public bool IsControllingArmies()
    {
        return controllingArmies;
    }

    // opponentsKills: soldiers of this (the player's opponent) team killed; playersKills: soldiers of the player killed.
    public void UpdateKillingEfficiency(int opponentsKills, int playersKills)
    {
        // The totals only grow here, and they feed KillingEfficiency.
        ownLosses += opponentsKills;
        enemyLosses += playersKills;
    }

    // Enemy soldiers this team kills per soldier it loses.
    float KillingEfficiency
    {
        get
        {
            // For example, 50 enemies killed against 20 own losses gives 2.5.
            float efficiency = (float)enemyLosses / ownLosses;
            // Clamps the ratio to 0.25–4: 10/50 = 0.2 becomes 0.25, and 60/10 = 6 becomes 4.
            // SoldiersNeeded can therefore shrink or grow the raw estimate at most fourfold.
            return efficiency < 0.25f ? 0.25f : Mathf.Min(efficiency, 4f);
        }
    }

    /// <summary>
    /// Must be started as a coroutine. The yields split the work over four frames.
    /// </summary>
    public IEnumerator ControlArmies()
    {
        if (controllingArmies)
        {
            yield break;
        }
        controllingArmies = true;
        team = GetComponent<FenvizoTeam>();
        orderedArmies.Clear();

        MergeArmies();
        yield return null; // merged armies are gone at the end of the frame

        FenvizoGameStateInfo state = GetGameStateInfo();
        EvaluateAreas(state);
        yield return null;

        // Plans are refreshed before hiring so hiring can cover a plan's shortfall, and hiring
        // comes before execution so the new soldiers can join the attack.
        UpdateAttackPlans(state);
        HireSoldiers(state);
        ExecuteAttackPlans(state);
        yield return null;

        SendReinforcements(state);
        controllingArmies = false;
    }

    bool IsControllable(FenvizoArmy army)
    {
        // An army is controllable only when it stands in an area, that area isn't the one named
        // "QuickMatch", the day has reached its uncontrollableForAITillDay, and it got no order in
        // this turn.
        return army.IsInStrategicArea() && army.GetCurrentArea().name != "QuickMatch"
            && Dir.cm.dayNumber >= army.uncontrollableForAITillDay && !orderedArmies.Contains(army);
    }

    bool IsIdle(FenvizoArmy army)
    {
        // Idle also needs no current destination and some unassigned time left today.
        return IsControllable(army) && army.GetCurrentDestination() == null && army.NonAssignedDayTime() > 0f;
    }

    void MergeArmies()
    {
        // Loops over a copy of the keys, so the loop is unaffected if team.armies changes while
        // armies merge.
        foreach (FenvizoArmy army in new List<FenvizoArmy>(team.armies.Keys))
        {
            if (!IsIdle(army) || !army.CanReorganize())
            {
                continue;
            }
            List<FenvizoArmy> alternatives = army.GetMergeAlternatives();
            if (alternatives == null)
            {
                continue;
            }
            foreach (FenvizoArmy other in alternatives)
            {
                // Takes the first idle candidate only, so each army merges at most once per pass.
                // The army merged away is no longer idle, so it can't merge again later in the
                // loop.
                if (IsIdle(other))
                {
                    army.MergeWithArmy(other);
                    orderedArmies.Add(other); // merged away, gone at the end of the frame
                    break;
                }
            }
        }
    }

    FenvizoGameStateInfo GetGameStateInfo()
    {
        FenvizoGameStateInfo state = new FenvizoGameStateInfo();
        state.gold = team.gold;
        // A copy, so the evaluation works on ownership as it was at snapshot time.
        state.areaOwnership = new Dictionary<StrategicArea, FenvizoTeam>(Dir.map.owners);
        AddArmyInfos(team, state.ownArmies);
        // The enemy is whichever of the two named teams this one isn't.
        AddArmyInfos(team == Dir.gm.teamArdalean ? Dir.gm.teamChedirrean : Dir.gm.teamArdalean, state.enemyArmies);
        foreach (StrategicArmyInfo info in state.ownArmies)
        {
            state.ownSoldiers += info.soldiers;
        }
        return state;
    }

    void AddArmyInfos(FenvizoTeam armiesTeam, List<StrategicArmyInfo> infos)
    {
        foreach (FenvizoArmy army in armiesTeam.armies.Keys)
        {
            // Unlike IsControllable, this keeps travelling armies (no current area), so their
            // destinations can count as attacks.
            if (orderedArmies.Contains(army) || (army.GetCurrentArea() != null && army.GetCurrentArea().name == "QuickMatch"))
            {
                continue;
            }
            StrategicArmyInfo info = new StrategicArmyInfo();
            info.actualArmy = army;
            info.soldiers = army.LiveSoldiers;
            info.averageSkill = army.GetAverageSkill();
            info.costPerDay = army.GetTotalGoldSalary();
            info.currentArea = army.GetCurrentArea();
            info.currentRoute = army.GetCurrentRoute();
            info.currentDestination = army.GetCurrentDestination();
            info.currentRouteTraveled = army.GetCurrentRouteTraveled();
            // Starts equal to the next destination; the order steps overwrite it with the goal of
            // a multi-step move.
            info.finalDestination = info.currentDestination;
            info.connectionsToProviderAreas = army.connectionsToProviderAreas;
            infos.Add(info);
        }
    }

    StrategicArea[] Neighbours(StrategicArea area)
    {
        // Areas without a routes entry get an empty array, so callers can loop without a null
        // check.
        if (!Dir.map.routes.ContainsKey(area))
        {
            return new StrategicArea[0];
        }
        return Dir.map.GetDirectConnections(area);
    }

    StrategicAreaEvaluation GetEvaluation(FenvizoGameStateInfo state, StrategicArea area)
    {
        StrategicAreaEvaluation e;
        // Each evaluated area sits in exactly one of the two dictionaries. Areas that weren't
        // evaluated, such as the one named "QuickMatch", give null.
        if (state.ownAreaEvaluations.TryGetValue(area, out e) || state.enemyAreaEvaluations.TryGetValue(area, out e))
        {
            return e;
        }
        return null;
    }

    int SoldiersNeeded(int enemySoldiers, float strengthFactor)
    {
        // For example, 6 enemies with factor 1.5 need ceil(9) = 9 soldiers at efficiency 1, and
        // ceil(4.5) = 5 at efficiency 2.
        return Mathf.CeilToInt(enemySoldiers * strengthFactor / KillingEfficiency);
    }

    /// <summary>
    /// Works in passes: worth and owner split, enemy presence, own army positions, attack cost of
    /// enemy areas, then defense needs of own areas. Each pass relies on the ones before it.
    /// </summary>
    void EvaluateAreas(FenvizoGameStateInfo state)
    {
        foreach (StrategicArea area in Dir.map.areas.Values)
        {
            if (area.name == "QuickMatch")
            {
                continue;
            }
            StrategicAreaEvaluation e = new StrategicAreaEvaluation();
            e.area = area;
            // For example, a gold yield of 20, a soldier yield of 2 at worth 10, and an indicator
            // of 5 give 45. The indicator used is the one for this team.
            e.areaWorth = area.GetGoldYield() + area.GetSoldierYield() * soldierYieldWorth
                + (team == Dir.gm.teamArdalean ? area.ardaleanConquerSuccessIndicator : area.chedirreanConquerSuccessIndicator);
            FenvizoTeam owner;
            // Areas with no entry in the ownership map count as enemy areas, so they become attack
            // targets too.
            if (state.areaOwnership.TryGetValue(area, out owner) && owner == team)
            {
                state.ownAreaEvaluations[area] = e;
            }
            else
            {
                state.enemyAreaEvaluations[area] = e;
            }
        }

        foreach (StrategicArmyInfo army in state.enemyArmies)
        {
            StrategicAreaEvaluation e;
            // An enemy army counts in full in its own area and again as nearby in each evaluated
            // neighbour.
            if (army.currentArea != null && (e = GetEvaluation(state, army.currentArea)) != null)
            {
                e.enemySoldiersHere += army.soldiers;
                foreach (StrategicArea n in Neighbours(army.currentArea))
                {
                    StrategicAreaEvaluation ne = GetEvaluation(state, n);
                    if (ne != null)
                    {
                        ne.enemySoldiersNearby += army.soldiers;
                        ne.enemyArmiesNearby.Add(army);
                    }
                }
            }
            // An army with both a current area and a destination counts in both places.
            if (army.currentDestination != null && (e = GetEvaluation(state, army.currentDestination)) != null)
            {
                e.enemySoldiersAttacking += army.soldiers;
                e.enemyArmiesApproaching.Add(army);
            }
        }

        foreach (StrategicArmyInfo army in state.ownArmies)
        {
            StrategicAreaEvaluation e;
            if (army.currentArea != null && (e = GetEvaluation(state, army.currentArea)) != null)
            {
                e.ownArmiesHere.Add(army);
            }
            if (army.currentDestination != null && (e = GetEvaluation(state, army.currentDestination)) != null)
            {
                e.ownArmiesComingHere.Add(army);
            }
        }

        foreach (StrategicAreaEvaluation e in state.enemyAreaEvaluations.Values)
        {
            // Nearby soldiers count half, with integer division: 4 here, 0 attacking and 7 nearby
            // give 4 + 0 + 3 = 7.
            int enemies = e.enemySoldiersHere + e.enemySoldiersAttacking + e.enemySoldiersNearby / 2;
            // With factor 1.5 at efficiency 1, 7 enemies need ceil(10.5) = 11, and never fewer
            // than minAttackSoldiers.
            e.areaAttackMen = Mathf.Max(minAttackSoldiers, SoldiersNeeded(enemies, attackStrengthFactor));
            // Worth per soldier sent: 45 / 11 ≈ 4.1. With a positive minAttackSoldiers the divisor
            // is never zero.
            e.offensivePoints = e.areaWorth / e.areaAttackMen;
        }

        foreach (StrategicAreaEvaluation e in state.ownAreaEvaluations.Values)
        {
            foreach (StrategicArea n in Neighbours(e.area))
            {
                StrategicAreaEvaluation ne = GetEvaluation(state, n);
                if (ne == null)
                {
                    continue;
                }
                // Neighbours split into own and enemy areas; only enemy ones with canBeAttacked
                // become attack opportunities.
                if (state.ownAreaEvaluations.ContainsKey(n))
                {
                    e.connectionsToOwnAreas++;
                }
                else
                {
                    e.connectionsToEnemyAreas++;
                    if (n.canBeAttacked)
                    {
                        e.attackOpportunities.Add(ne);
                    }
                }
            }
            e.defenseSoldiersNeededUrgently = SoldiersNeeded(e.enemySoldiersHere + e.enemySoldiersAttacking, defenseStrengthFactor);
            e.defenseSoldiersNeededLater = SoldiersNeeded(e.enemySoldiersNearby, defenseStrengthFactor);
            // The larger of the urgent and the later need decides how many defenders the area
            // keeps.
            int needed = Mathf.Max(e.defenseSoldiersNeededUrgently, e.defenseSoldiersNeededLater);

            // Soldiers of the armies here are committed to the defense first
            foreach (StrategicArmyInfo army in e.ownArmiesHere)
            {
                // Each army commits up to what is still missing. With 8 needed and armies of 5 and
                // 6, the first commits 5 and the second 3; further armies commit 0.
                army.committedSoldiers = Mathf.Min(army.soldiers, needed - e.areaDefenseMen);
                e.areaDefenseMen += army.committedSoldiers;
            }
            // Subtracts soldiers already here and those GetOwnMenComingHere reports, floored at 0.
            e.menStillNeeded = Mathf.Max(0, needed - e.areaDefenseMen - e.GetOwnMenComingHere());
        }
    }

    void UpdateAttackPlans(FenvizoGameStateInfo state)
    {
        int day = Dir.cm.dayNumber;
        // Drops plans that were executed, are past obsoleteDay, start from an area no longer
        // owned, or target an area no longer hostile. A plan made on day 5 with 3 keep days has
        // obsoleteDay 8 and is removed on day 9.
        attackPlans.RemoveAll(p => p.executed || (p.obsoleteDay.HasValue && day > p.obsoleteDay.Value)
            || !state.ownAreaEvaluations.ContainsKey(p.fromArea) || !state.enemyAreaEvaluations.ContainsKey(p.toArea));

        foreach (StrategicAreaEvaluation from in state.ownAreaEvaluations.Values)
        {
            // Only areas with own armies present can start plans.
            if (from.ownArmiesHere.Count == 0)
            {
                continue;
            }
            foreach (StrategicAreaEvaluation to in from.attackOpportunities)
            {
                // One plan per target area; the first own area found for it is the plan's
                // fromArea.
                if (!attackPlans.Exists(p => p.toArea == to.area))
                {
                    AttackPlan plan = new AttackPlan();
                    plan.fromArea = from.area;
                    plan.toArea = to.area;
                    plan.obsoleteKeepDays = attackPlanKeepDays;
                    plan.obsoleteDay = day + attackPlanKeepDays;
                    attackPlans.Add(plan);
                }
            }
        }

        // Every plan, old or new, is re-priced from today's evaluation. The pruning above
        // guarantees the lookup finds toArea.
        foreach (AttackPlan plan in attackPlans)
        {
            StrategicAreaEvaluation to = state.enemyAreaEvaluations[plan.toArea];
            plan.soldiers = to.areaAttackMen;
            plan.reward = to.offensivePoints;
        }
        // Sorted in descending reward, so hiring and execution serve the best plans first.
        attackPlans.Sort((a, b) => b.reward.CompareTo(a.reward));
    }

    int FreeSoldiersAt(FenvizoGameStateInfo state, StrategicArea area)
    {
        int free = 0;
        // The area must be an own area; callers pass only plan fromAreas and own evaluations.
        foreach (StrategicArmyInfo army in state.ownAreaEvaluations[area].ownArmiesHere)
        {
            if (IsIdle(army.actualArmy))
            {
                // Counts only soldiers above each idle army's defense commitment.
                free += army.soldiers - army.committedSoldiers;
            }
        }
        return free;
    }

    void HireSoldiers(FenvizoGameStateInfo state)
    {
        float deficit = team.GetDailyGoldSpend() - team.GetDailyGoldIncome();
        // Keeps gold for goldReserveDays days of deficit: spending 50 against income 30 gives a
        // reserve of 20 × 3 = 60. With no deficit, nothing is kept back.
        float reserve = deficit > 0f ? deficit * goldReserveDays : 0f;

        foreach (StrategicAreaEvaluation e in state.ownAreaEvaluations.Values)
        {
            int needed = e.menStillNeeded;
            // Because of the sort, Find returns this area's best-rewarded plan.
            AttackPlan plan = attackPlans.Find(p => !p.executed && p.fromArea == e.area);
            if (plan != null)
            {
                // Adds the plan's shortfall: a plan of 11 with 6 free soldiers adds 5.
                needed += Mathf.Max(0, plan.soldiers - FreeSoldiersAt(state, e.area));
            }
            if (needed <= 0)
            {
                continue;
            }
            foreach (StrategicArmyInfo army in e.ownArmiesHere)
            {
                FenvizoArmy actual = army.actualArmy;
                if (!IsIdle(actual) || !actual.CanHireSoldiers())
                {
                    continue;
                }
                float cost = actual.GetCostOfHiredSoldier() * (1f - team.goldExpenseDiscountFactor);
                // Gold below the reserve gives a negative count, and nothing is hired. A zero cost
                // puts no limit from gold.
                int affordable = cost > 0f ? (int)((team.gold - reserve) / cost) : needed;
                // Capped by need, gold, soldiers available in the area and room left in the army.
                int amount = Mathf.Min(needed, Mathf.Min(affordable, Mathf.Min(actual.GetCountOfAvailableSoldiers(), actual.maxSoldiers - actual.SoldierCount)));
                if (amount > 0)
                {
                    actual.HireSoldiers(amount);
                    army.soldiers = actual.LiveSoldiers;
                    // Hires cover the defense shortfall first and the rest stays free for attacks:
                    // 7 hired with 3 still needed commit 3 and leave 4 free.
                    int defenders = Mathf.Min(amount, e.menStillNeeded);
                    army.committedSoldiers += defenders;
                    e.menStillNeeded -= defenders;
                }
                // Stops after the first idle army able to hire, whether it hired or not, so at
                // most one army per area hires per turn.
                break;
            }
        }
    }

    // The armies at the plan's area attack together if their free soldiers suffice. An army sends only what is needed
    // (in a detachment) when it must leave committed defenders behind or would keep enough for another attack.
    void ExecuteAttackPlans(FenvizoGameStateInfo state)
    {
        foreach (AttackPlan plan in attackPlans)
        {
            StrategicAreaEvaluation from = state.ownAreaEvaluations[plan.fromArea];
            // Candidates are idle, have soldiers beyond their commitment, and can be sent to the
            // target.
            List<StrategicArmyInfo> armies = from.ownArmiesHere.FindAll(a => IsIdle(a.actualArmy) && a.soldiers > a.committedSoldiers
                && a.actualArmy.AssignableTravelTarget(plan.toArea));
            // Largest free count first, so as few armies as possible are used.
            armies.Sort((a, b) => (b.soldiers - b.committedSoldiers).CompareTo(a.soldiers - a.committedSoldiers));

            List<KeyValuePair<StrategicArmyInfo, int>> attackers = new List<KeyValuePair<StrategicArmyInfo, int>>();
            int needed = plan.soldiers;
            foreach (StrategicArmyInfo army in armies)
            {
                int free = army.soldiers - army.committedSoldiers;
                // An uncommitted army sends everything if the remainder would fall below
                // minAttackSoldiers. With 11 needed and a minimum of 3, an army of 12 sends all
                // 12, while an army of 20 sends 11 and keeps 9.
                int sent = army.committedSoldiers == 0 && free - needed < minAttackSoldiers ? free : Mathf.Min(free, needed);
                // Sending part of an army means splitting it, so an army that can't reorganize is
                // skipped.
                if (sent < army.soldiers && !army.actualArmy.CanReorganize())
                {
                    continue;
                }
                attackers.Add(new KeyValuePair<StrategicArmyInfo, int>(army, sent));
                needed -= sent;
                if (needed <= 0)
                {
                    break;
                }
            }
            // A plan short of soldiers issues no orders and stays for later days until it is
            // pruned.
            if (needed > 0)
            {
                continue;
            }

            foreach (KeyValuePair<StrategicArmyInfo, int> attacker in attackers)
            {
                StrategicArmyInfo army = attacker.Key;
                // A partial send splits both the snapshot and the real army. The detachment joins
                // ownArmiesHere and is the one that marches.
                if (attacker.Value < army.soldiers)
                {
                    StrategicArmyInfo detachment = army.DetachSoldiers(attacker.Value);
                    detachment.actualArmy = army.actualArmy.DetachSoldiers(attacker.Value);
                    from.ownArmiesHere.Add(detachment);
                    army = detachment;
                }
                army.actualArmy.SetTargetLocation(plan.toArea.name);
                army.finalDestination = plan.toArea;
                // Ordered armies are no longer idle, so later plans and SendReinforcements skip
                // them.
                orderedArmies.Add(army.actualArmy);
            }
            plan.executed = true;
        }
    }

    // Idle armies no area needs move a step towards the area that needs them most: a threatened area, an attack
    // plan waiting for soldiers, or else the border.
    void SendReinforcements(FenvizoGameStateInfo state)
    {
        // Need weights: a threatened area gets 2 × menStillNeeded, a quiet border area 1, and a
        // waiting plan adds its soldiers. For example, 4 missing men plus a plan of 11 gives 19.
        Dictionary<StrategicArea, float> needs = new Dictionary<StrategicArea, float>();
        foreach (StrategicAreaEvaluation e in state.ownAreaEvaluations.Values)
        {
            if (e.menStillNeeded > 0)
            {
                needs[e.area] = 2f * e.menStillNeeded;
            }
            else if (e.connectionsToEnemyAreas > 0)
            {
                needs[e.area] = 1f;
            }
        }
        foreach (AttackPlan plan in attackPlans)
        {
            if (!plan.executed)
            {
                needs[plan.fromArea] = (needs.ContainsKey(plan.fromArea) ? needs[plan.fromArea] : 0f) + plan.soldiers;
            }
        }

        foreach (StrategicArmyInfo army in state.ownArmies)
        {
            if (army.committedSoldiers > 0 || !IsIdle(army.actualArmy))
            {
                continue;
            }
            StrategicAreaEvaluation here = state.ownAreaEvaluations.ContainsKey(army.currentArea) ? state.ownAreaEvaluations[army.currentArea] : null;
            // Border armies where nothing is missing stay put.
            if (here != null && here.connectionsToEnemyAreas > 0 && here.menStillNeeded == 0)
            {
                continue; // stays at the border for tomorrow's attacks
            }

            ArmyToAreaRoute best = null;
            // Only positive scores qualify, so a target whose need has dropped to 0 or below is
            // never chosen.
            float bestScore = 0f;
            foreach (StrategicArea target in needs.Keys)
            {
                if (target == army.currentArea)
                {
                    continue;
                }
                MultiStepRoute route = Dir.map.GetShortestRoute(army.currentArea, target, team);
                if (route == null || route.routeSteps.Count == 0)
                {
                    continue;
                }
                StrategicAreaEvaluation targetEval = state.ownAreaEvaluations[target];
                // Records the route to every candidate target, not only the best one.
                targetEval.ownArmyRoutesHere[army] = route;
                // A need of 19 at route cost 4 scores 3.8; a need of 1 at cost 0.5 scores about
                // 0.67.
                float score = needs[target] / (1f + route.GetRouteCost());
                if (score > bestScore)
                {
                    bestScore = score;
                    best = new ArmyToAreaRoute(army, route, targetEval);
                }
            }
            if (best == null)
            {
                continue;
            }

            StrategicRoute firstStep = best.route.routeSteps[0];
            // A route step may be stored in either direction, so the next area is whichever end
            // isn't the current one.
            StrategicArea nextArea = firstStep.fromArea == army.currentArea ? firstStep.toArea : firstStep.fromArea;
            // Only the first step is ordered now; finalDestination keeps the goal.
            if (army.actualArmy.AssignableTravelTarget(nextArea))
            {
                army.actualArmy.SetTargetLocation(nextArea.name);
                army.finalDestination = best.areaEvaluation.area;
                best.areaEvaluation.ownArmiesComingHere.Add(army);
                orderedArmies.Add(army.actualArmy);
                // Lowers the need so later armies spread to other targets; it may go negative.
                needs[best.areaEvaluation.area] -= army.soldiers;
            }
        }
    }
}
