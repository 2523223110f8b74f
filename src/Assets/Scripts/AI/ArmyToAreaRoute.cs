using UnityEngine;

public class ArmyToAreaRoute
{
    public StrategicArmyInfo army;
    public MultiStepRoute route;
    public StrategicAreaEvaluation area;

    public ArmyToAreaRoute(StrategicArmyInfo army, MultiStepRoute route, StrategicAreaEvaluation area)
    {
        this.army = army;
        this.route = route;
        this.area = area;
    }
}
