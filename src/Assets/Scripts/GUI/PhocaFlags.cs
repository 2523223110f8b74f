using UnityEngine;

// Country flag sprites of the Phoca flag set, kept in Resources/PhocaFlags/ by lower case ISO 3166-1 alpha-2 code.
public static class PhocaFlags {

	public static Sprite GetCountryFlagSprite(string countryCode) {
		if (string.IsNullOrEmpty(countryCode)) {
			return null;
		}
		return Resources.Load<Sprite>("PhocaFlags/" + countryCode.ToLower());
	}
}
