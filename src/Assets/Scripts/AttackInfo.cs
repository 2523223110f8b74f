// A battle waiting in CampaignManager's attack queue: either over an area or on a route.
public class AttackInfo {
  public StrategicArea area;
  public FenvizoArmy attacker;
  public FenvizoArmy attackee;
  /// <summary>
  /// Whether area or route is set tells where the battle is fought.
  /// </summary>
  public StrategicRoute route;
}
