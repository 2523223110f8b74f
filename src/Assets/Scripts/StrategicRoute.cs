/*
 * Links two strategic areas with a travel cost and tracks which armies are currently on the route.
 * Enter adds an army only if it is absent, and Leave removes it only if present. Any mismatch logs
 * a warning that names the army's team and its entry in that team's armies collection, and leaves
 * the list unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class StrategicRoute : MonoBehaviour
{
	public StrategicArea fromArea;
	public StrategicArea toArea;
	public float routeCost = 0.0f;

	// <--  Display fields
	public Transform[] renderWayPoints;
	public Color renderStartColor;
	public Color renderEndColor;
	Material renderMaterial;
	float renderWidth;
	LineRenderer lineRenderer;
	// -->

	public List<FenvizoArmy> presentArmies = new List<FenvizoArmy>();

	void Start()
	{

	}

	public void Enter(FenvizoArmy army)
	{
		if(presentArmies.Contains(army))
			Debug.LogWarning("StrategicRoute - army " + army.team.name + "/" + army.team.armies[army] + " is present but tried to re-enter");
		else
			presentArmies.Add(army);
	}

	public void Leave(FenvizoArmy army)
	{
		if(!presentArmies.Contains(army))
			Debug.LogWarning("StrategicRoute - army " + army.team.name + "/" + army.team.armies[army] + " is not present but tried to leave");
		else
			presentArmies.Remove(army);
	}
}
