/*
 * Lays out one WeaponMenuItemController per weapon in Dir.gm.allWeapons side by side and widens
 * its own anchors to fit them. SetItems runs on Start and can run again: it first destroys the
 * previous items and shrinks the panel back to a single item width.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuWeaponList : MonoBehaviour {

	public WeaponMenuItemController weaponItemPrefab;
	
	private float itemWidth;
	private List<WeaponMenuItemController> showingItems;
	
	// Use this for initialization
	void Start ()
	{
		SetItems();
	}
	
	public void SetItems() {
		
		RectTransform selfRT = gameObject.GetComponent<RectTransform>();
		
		if (showingItems != null) {
			foreach (WeaponMenuItemController wmic in showingItems) {
				Destroy(wmic.gameObject);
			}
			// Shrinking first stops repeated calls from adding width on top of width.
			selfRT.anchorMax = new Vector2(selfRT.anchorMin.x + itemWidth, selfRT.anchorMax.y);
		}
		showingItems = new List<WeaponMenuItemController>();
		
		if (itemWidth == 0) {
			// The panel's initial anchor width is recorded once and used as one item's width.
			itemWidth = selfRT.anchorMax.x - selfRT.anchorMin.x;
		}
		
		// Adds one item width per weapon; for example, anchors 0 to 0.2 with three weapons become
		// 0 to 0.8.
		Vector3 newAnchorMax = new Vector3(selfRT.anchorMax.x + (itemWidth * Dir.gm.allWeapons.Count), selfRT.anchorMax.y);
		selfRT.anchorMax = newAnchorMax;
		selfRT.offsetMax = Vector3.zero;
		
		for (int i = 0; i < Dir.gm.allWeapons.Count; i++) {
			Weapon weapon = Dir.gm.allWeapons[i];
			WeaponMenuItemController wmic = Instantiate(weaponItemPrefab);
			RectTransform wimiInstRT = wmic.gameObject.GetComponent<RectTransform>();
			wmic.Weapon = weapon;
			wimiInstRT.SetParent(selfRT);
			// Each item takes an equal slice of the panel across its full height; with four
			// weapons, item 1 spans 0.25 to 0.5.
			wimiInstRT.anchorMax = new Vector2((i + 1) * (1f / Dir.gm.allWeapons.Count), 1f);
			wimiInstRT.anchorMin = new Vector2(i * (1f / Dir.gm.allWeapons.Count), 0f);
			wimiInstRT.offsetMax = Vector2.zero;
			wimiInstRT.offsetMin = Vector2.zero;
			Vector3 pos = wimiInstRT.localPosition;
			pos.z = 0;
			wimiInstRT.localPosition = pos;
			wimiInstRT.localScale = Vector3.one;
			wimiInstRT.localRotation = Quaternion.identity;
			showingItems.Add(wmic);
		}
	}

}
