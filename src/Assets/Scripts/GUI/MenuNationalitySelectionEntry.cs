/*
 * Shows one country's code and flag, and hides the image when no flag sprite exists, which
 * IsFlagAvailable reports so the grid can discard the entry. Selecting it stores the code on the
 * player, notifies the game manager and returns to the profile menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuNationalitySelectionEntry : MonoBehaviour {

	public Image flagImage;
	public Text countryCodeText;
	
	private string countryCode;
	
	public void SetCountry(string countryCode) {
		Sprite flagSprite = PhocaFlags.GetCountryFlagSprite(countryCode);
		if (flagSprite == null) {
			Debug.LogWarning("MenuNationalitySelectionEntry::SetCountry - no flag for country code " + countryCode + ".");
			countryCodeText.text = countryCode;
			// The disabled image doubles as the missing-flag marker that IsFlagAvailable reads.
			flagImage.enabled = false;
		} else {
			countryCodeText.text = countryCode;
			flagImage.sprite = flagSprite;
		}
		this.countryCode = countryCode;
	}
	
	public bool IsFlagAvailable() {
		return flagImage.enabled;
	}
	
	public void OnSelect() {
		Dir.Player.CountryCode = countryCode;
		Dir.gm.OnPlayerUpdated();
		Dir.mm.ShowProfileMenu();
	}
}
