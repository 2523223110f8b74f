/*
 * Shows a level as a row of images: the first Level images get the enabled sprite and the rest get
 * the disabled sprite, and a missing sprite hides those images instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILevelDisplay : MonoBehaviour {

	public Sprite levelEnabledVisu;
	public Sprite levelDisabledVisu;
	public Image[] levelVisualizations;

	/// <summary>
	/// Starting at -1 makes the first assignment, even of 0, redraw the images.
	/// </summary>
	int _level = -1;
	public int Level{
		get{
			return _level;
		}set{

			// Repeating the current level does nothing. A level above the image count logs an
			// error and keeps the old level.
			if(_level == value ) return;

			if(levelVisualizations == null) {
				Debug.LogError("UILevelDisplay::Level_set - levelVisualizations in " + this.name + " is null.");
				return;
			}else if(levelVisualizations.Length < value) {
				Debug.LogError("UILevelDisplay::Level_set - tried to set level " + value + " while we have " + levelVisualizations.Length + " level visualizations.");
				return;
			}

			for(int i = 0; i < levelVisualizations.Length; i++){
				// if i smaller value, level enable, else disable
				if( i < value){
					if(levelEnabledVisu == null){
						levelVisualizations[i].enabled = false;
					}else{
						levelVisualizations[i].enabled = true;
						levelVisualizations[i].sprite = levelEnabledVisu;
					}
				}else{
					if(levelDisabledVisu == null){
						levelVisualizations[i].enabled = false;
					}else{
						levelVisualizations[i].enabled = true;
						levelVisualizations[i].sprite = levelDisabledVisu;
					}
				}
			}
			_level = value;
		}
	}
}
