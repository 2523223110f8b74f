/*
 * Holds an inspector-ordered list of menu item objects with indices for the default, selected and
 * back items, and resolves those indices to the object or its MenuItemController. An index outside
 * the array, including the initial -1, gives null.
 */
using UnityEngine;

public class MenuKeyboardOrder : MonoBehaviour {

	public GameObject[] menuItems;
	public int defaultMenuItem;
	public int selectedMenuItem = -1;
	public int backMenuItem = -1;
	
	public MenuItemController GetSelectedMenuItemController() {
		if (selectedMenuItem < 0 || selectedMenuItem >= menuItems.Length) {
			return null;
		}
		GameObject go = menuItems[selectedMenuItem];
		// GetComponent returns null when the item has no MenuItemController.
		MenuItemController mic = go.GetComponent<MenuItemController>();
		return mic;
	}
	
	
	public GameObject GetSelectedMenuItem() {
		if (selectedMenuItem < 0 || selectedMenuItem >= menuItems.Length) {
			return null;
		}
		GameObject go = menuItems[selectedMenuItem];
		return go;
	}
	
	public MenuItemController GetBackMenuItemController() {
		if (backMenuItem < 0 || backMenuItem >= menuItems.Length) {
			return null;
		}
		GameObject go = menuItems[backMenuItem];
		MenuItemController mic = go.GetComponent<MenuItemController>();
		return mic;
	}
}
