/*
 * Stamps the campaign day when the merit object wakes, and localizes its reason key when asked.
 */
using UnityEngine;

public class PlayerMerit : MonoBehaviour
{
	public int meritId;
	public Sprite picture; 
	public string reasonKeyString;
	public int givenAtDay;

	private void Awake() {
		givenAtDay = CampaignManager.Instance.dayNumber;
	}

	public string GetReason() {
		return Dir.t.Localize(reasonKeyString);
	}

}
