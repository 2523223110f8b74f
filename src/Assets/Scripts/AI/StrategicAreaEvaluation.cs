/*
 * Per-area record of worth, soldier needs, enemy presence and own armies, filled in from outside;
 * its two methods only sum soldiers over the own-army lists.
 */
using System.Collections.Generic;
using UnityEngine;


public class StrategicAreaEvaluation
{
    public StrategicArea area;

    public float areaWorth;

    public int defenseSoldiersNeededUrgently;
    public int defenseSoldiersNeededLater;
    public float offensivePoints;
    public int connectionsToEnemyAreas;
    public int connectionsToOwnAreas;

    public int enemySoldiersHere;
    public int enemySoldiersNearby;
    public int enemySoldiersAttacking;
    public int enemySoldiersAttackingNeighbours;

    public List<StrategicArmyInfo> ownArmiesHere = new List<StrategicArmyInfo>();
    public List<StrategicArmyInfo> ownArmiesComingHere = new List<StrategicArmyInfo>();    
    /// <summary>
    /// Keyed by army; nothing here keeps these keys in step with ownArmiesHere or
    /// ownArmiesComingHere.
    /// </summary>
    public Dictionary<StrategicArmyInfo, MultiStepRoute> ownArmyRoutesHere = new Dictionary<StrategicArmyInfo, MultiStepRoute>();
    public List<StrategicAreaEvaluation> attackOpportunities = new List<StrategicAreaEvaluation>();

    public List<StrategicArmyInfo> enemyArmiesApproaching = new List<StrategicArmyInfo>();
    public List<StrategicArmyInfo> enemyArmiesNearby = new List<StrategicArmyInfo>();

    public int menStillNeeded;

    public float areaDefenseProportion;
    public int areaDefenseMen;
    public int areaDefenseMinMen;
    public int areaAttackMen;
    public float areaAttackProportion;

    /// <summary>
    /// Sums soldiers of every army in ownArmiesHere; an empty list gives 0, and an army listed
    /// twice is counted twice.
    /// </summary>
    public int GetOwnMenHere()
    {
        int count = 0;
        foreach (StrategicArmyInfo army in ownArmiesHere)
        {
            count += army.soldiers;
        }
        return count;
    }

    /// <summary>
    /// Same sum over ownArmiesComingHere, so armies already here and armies on their way are
    /// totalled separately and neither figure includes the other.
    /// </summary>
    public int GetOwnMenComingHere()
    {
        int count = 0;
        foreach (StrategicArmyInfo army in ownArmiesComingHere)
        {
            count += army.soldiers;
        }
        return count;
    }
}
