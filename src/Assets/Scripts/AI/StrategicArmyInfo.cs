/*
 * Planning-side summary of an army; DetachSoldiers splits it, both parts sharing the actual army,
 * position and route state, with the daily cost divided by soldier share.
 */
using System.Collections.Generic;
using UnityEngine;

public class StrategicArmyInfo
{
    public FenvizoArmy actualArmy = null;
    public int soldiers = 0;
    public float averageSkill = 0.0f;
    public float costPerDay = 0.0f;
    public StrategicArea currentArea = null;
    public StrategicRoute currentRoute = null;
    public StrategicArea currentDestination = null;
    public float currentRouteTraveled = 0.0f;
    public StrategicArea finalDestination = null;
    /// <summary>
    /// Soldiers reserved for a task; by default DetachSoldiers refuses to take more than soldiers
    /// minus this.
    /// </summary>
    public int committedSoldiers = 0;

    public Dictionary<StrategicArea, MultiStepRoute> connectionsToProviderAreas = new Dictionary<StrategicArea, MultiStepRoute>();

    // Do this operation on an army only if you've already ensured no soldiers in it are committed to anything.
    public StrategicArmyInfo DetachSoldiers(int count, bool checkCommitment = true)
    {
        // Taking the whole army or more returns null, so the original keeps at least one soldier.
        if (count >= soldiers)
        {
            Debug.LogError("FenvizoTeamAI:DetachSoldiers - tried to detach " + count + "/" + soldiers + ", returning null.");
            return null;
        }

        if (checkCommitment && (count > soldiers - committedSoldiers))
        {
            Debug.LogError("FenvizoTeamAI:DetachSoldiers - tried to detach " + count + " soldiers but we have only " + (soldiers - committedSoldiers) + " free, returning null.");
            return null;
        }

        var newArmy = new StrategicArmyInfo();

        newArmy.actualArmy = actualArmy;
        soldiers -= count;
        newArmy.soldiers = count;
        newArmy.averageSkill = averageSkill;
        // soldiers was already reduced above, so count + soldiers is the old total; e.g. cost 10
        // with 10 soldiers, detach 4: the new army gets 10*4/10 = 4, the old keeps 10*6/10 = 6.
        newArmy.costPerDay = costPerDay * ((float)count / (count + soldiers));
        costPerDay = costPerDay * ((float)soldiers / (count + soldiers));
        newArmy.currentArea = currentArea;
        newArmy.currentRoute = currentRoute;
        newArmy.currentDestination = currentDestination;
        newArmy.currentRouteTraveled = currentRouteTraveled;
        newArmy.finalDestination = finalDestination;
        // Shared by reference, not copied: changes made through either army show in both.
        newArmy.connectionsToProviderAreas = connectionsToProviderAreas;

        return newArmy;
    }
}
