/*
 * Snapshot of a team's resources, soldier counts, area ownership, armies and per-area evaluations;
 * every collection starts empty rather than null, so callers can add to it directly.
 */
using System.Collections.Generic;
using UnityEngine;


public class FenvizoGameStateInfo
{
    public float gold;
    public float diamonds;
    public int ownSoldiers;

    public int attackingEnemySoldiers;
    public int nearbyEnemySoldiers;

    public Dictionary<StrategicArea, FenvizoTeam> areaOwnership = new Dictionary<StrategicArea, FenvizoTeam>();

    public List<StrategicArmyInfo> ownArmies = new List<StrategicArmyInfo>();
    public List<StrategicArmyInfo> enemyArmies = new List<StrategicArmyInfo>();

    /// <summary>
    /// Own and enemy evaluations sit in separate maps keyed by area.
    /// </summary>
    public Dictionary<StrategicArea, StrategicAreaEvaluation> ownAreaEvaluations = new Dictionary<StrategicArea, StrategicAreaEvaluation>();
    public Dictionary<StrategicArea, StrategicAreaEvaluation> enemyAreaEvaluations = new Dictionary<StrategicArea, StrategicAreaEvaluation>();
}
