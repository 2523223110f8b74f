/*
 * Follows an army on the map and draws its live-soldier count as an immediate-mode GUI label, plus
 * an optional team-letter army label. Update copies only the army's x and z, so this object keeps
 * its own height. OnGUI offsets points along world z, projects them to the screen, and draws
 * nothing while the Dir.shud window is inactive or mid-move.
 */
using ElriNex;
using UnityEngine;
using UnityEngine.UI;

public class ArmyStrategicPresentation : MonoBehaviour
{

	public GUISkin textSkin;
	public float soldiersLabelZRelativePosition = -4.5f;
	public float armyLabelZRelativePosition = 5.8f;
	
	public FenvizoArmy Army { get; set; }
	public bool ShowArmyNumber { get; set; }	
	
	private void Update()
	{
		if (Army == null)
		{
			return;
		}
		var pos = transform.position;
		pos.x = Army.transform.position.x;
		pos.z = Army.transform.position.z;
		transform.position = pos;
	}
	
	private void OnGUI()
	{
		if (Army == null || !Dir.shud.gameObject.activeInHierarchy || Dir.shud.currentOperation != WindowController.WindowOperation.none)
		{
			return;
		}
		GUI.depth = 10;
		var nativeFontSize = 14;
		GUI.skin = textSkin;
		GUIStyle curStyle = GUI.skin.GetStyle("Label");

		if (Singleton<GameManager>.Instance.LargeFonts)
		{
			nativeFontSize = (int)(nativeFontSize * Singleton<GameManager>.Instance.LargeFontMultiplier);
		}
		
		curStyle.alignment = TextAnchor.UpperCenter;
		curStyle.fontSize = nativeFontSize;
		var soldiersLabel = Army.LiveSoldiers + string.Empty;
		var labelPos = transform.position;
		labelPos.z += soldiersLabelZRelativePosition;
		var screenPos = Camera.main.WorldToScreenPoint(labelPos);
		// WorldToScreenPoint measures y from the bottom but GUI rects measure from the top, so y
		// is flipped. The -50 offset centres the 100-wide rect on the army.
		screenPos.y = Screen.height - screenPos.y;
		GUI.Label(new Rect(screenPos.x - 50, screenPos.y, 100, 50), soldiersLabel);
		if (ShowArmyNumber)
		{
			var armyNumInTeam = Army.team.armies[Army];
			// The label is the team letter plus the army's value in its team's armies dictionary.
			// For example, the army mapped to 3 in Dir.gm.teamArdalean shows "A3", and any other
			// team gets "C".
			var armyLabel = (Army.team == Dir.gm.teamArdalean ? "A" : "C") + armyNumInTeam;
			labelPos = transform.position;
			labelPos.z += armyLabelZRelativePosition;
			screenPos = Camera.main.WorldToScreenPoint(labelPos);
			screenPos.y = Screen.height - screenPos.y - nativeFontSize;
			GUI.Label(new Rect(screenPos.x - 60, screenPos.y, 120, 50), armyLabel);
		}
		// Clears the skin so later OnGUI code does not draw with textSkin.
		GUI.skin = null;
	}
}
