/*
 * Plain holder bundling one army, one multi-step route and one area evaluation, stored exactly as
 * passed to the constructor.
 */
using UnityEngine;

public class ArmyToAreaRoute
{
    public StrategicArmyInfo army;
    public MultiStepRoute route;
    public StrategicAreaEvaluation areaEvaluation;

    public ArmyToAreaRoute(StrategicArmyInfo army, MultiStepRoute route, StrategicAreaEvaluation areaEvaluation)
    {
        this.army = army;
        this.route = route;
        this.areaEvaluation = areaEvaluation;
    }
}
