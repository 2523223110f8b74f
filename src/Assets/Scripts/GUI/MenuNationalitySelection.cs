/*
 * Fills this RectTransform once, on its first enable, with a grid of country entries. Each country
 * abbreviation that has a flag sprite gets one entry, in sorted order, five per row. The panel's
 * bottom anchor is then lowered so that each row in use takes the panel's original anchor height.
 */
using UnityEngine;
using ElriNex;


public class MenuNationalitySelection : MonoBehaviour {

	public MenuNationalitySelectionEntry entryPrefab;
	
	private bool setEntriesDone;
	private int entriesPerRow = 5;
	
	void OnEnable() {
		if (!setEntriesDone) {
			SetEntries();
			setEntriesDone = true;
		}
	}
	
	void SetEntries() {
		
		RectTransform selfRT = gameObject.GetComponent<RectTransform>();
		
		// Cloned so the sort doesn't reorder the shared abbreviation array.
		string[] flags = (string[]) CountryArrays.Abbreviations.Clone();
		System.Array.Sort(flags);
		int flagCount = flags.Length;
		// Rows are counted over every abbreviation, including ones later dropped for lacking a
		// flag; for example, 23 codes give 5 rows, each spanning 0.2 of the panel's anchors.
		int rows = Mathf.CeilToInt(flagCount / (float)entriesPerRow);
		
		float yMultiplier = selfRT.anchorMax.y - selfRT.anchorMin.y;
		int curRow = 0;
		
		int inRowCount = 0;
		for (int i = 0; i < flagCount; i++) 
		{
			// inRowCount grows only for placed entries, so dropped countries leave no gaps in a
			// row.
			if (inRowCount >= entriesPerRow) {
				inRowCount = 0;
				curRow++;
			}
			
			MenuNationalitySelectionEntry entry = Instantiate(entryPrefab);
			string flag = flags[i];
			entry.SetCountry(flag);
			
			if (entry.IsFlagAvailable()) 
			{
				
				entry.gameObject.SetActive(true);
				RectTransform entryInstRT = entry.gameObject.GetComponent<RectTransform>();
				entryInstRT.SetParent(selfRT);
				entryInstRT.anchorMax = new Vector2((float)(inRowCount + 1) / entriesPerRow, 1 - (curRow * (1f / rows)));
				entryInstRT.anchorMin = new Vector2((float)(inRowCount) / entriesPerRow, 1 - ((1 + curRow) * (1f / rows)));
				entryInstRT.offsetMax = Vector2.zero;
				entryInstRT.offsetMin = Vector2.zero;
				Vector3 pos = entryInstRT.localPosition;
				pos.z = 0;
				entryInstRT.localPosition = pos;
				entryInstRT.localScale = Vector3.one;
				
				inRowCount++;
			}
			else
			{
				Destroy(entry.gameObject);
			}
		}
		// With an original anchor height of 0.1 and four rows used (curRow 3), the bottom anchor
		// ends 0.4 below the top.
		Vector3 newAnchorMin = new Vector3(selfRT.anchorMin.x, selfRT.anchorMax.y - (yMultiplier * (curRow + 1)));
		selfRT.anchorMin = newAnchorMin;
		selfRT.offsetMin = Vector3.zero;
	}
}
