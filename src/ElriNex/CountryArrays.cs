// ISO 3166-1 countries: English names and the matching alpha-2 codes at the same index.
namespace ElriNex
{
	/// <summary>
	/// Two parallel arrays: the name at an index belongs to the code at the same index, so both
	/// must keep the same length and order; each holds 249 entries. For example, index 0 pairs
	/// "Andorra" with "AD", and index 42 pairs "Switzerland" with "CH". To go from a code to a
	/// name, find the code's index in Abbreviations and read Names at that index.
	/// </summary>
	public static class CountryArrays
	{
		/// <summary>
		/// Ordered by code, not by name, which is why "United Arab Emirates" comes second after
		/// "Andorra" (AE after AD) and "Switzerland" sits among the C names (CH). A name added or
		/// moved here needs its code put at the same place in Abbreviations, or every later pair
		/// shifts by one and names land on the wrong codes. Being readonly only stops the field
		/// from being given a new array; the elements can still be written, and such a write
		/// changes the pairing for every reader.
		/// </summary>
		public static readonly string[] Names = {
			"Andorra", "United Arab Emirates", "Afghanistan", "Antigua and Barbuda", "Anguilla", "Albania",
			"Armenia", "Angola", "Antarctica", "Argentina", "American Samoa", "Austria",
			"Australia", "Aruba", "Aland Islands", "Azerbaijan", "Bosnia and Herzegovina", "Barbados",
			"Bangladesh", "Belgium", "Burkina Faso", "Bulgaria", "Bahrain", "Burundi",
			"Benin", "Saint Barthelemy", "Bermuda", "Brunei", "Bolivia", "Caribbean Netherlands",
			"Brazil", "Bahamas", "Bhutan", "Bouvet Island", "Botswana", "Belarus",
			"Belize", "Canada", "Cocos (Keeling) Islands", "Democratic Republic of the Congo", "Central African Republic", "Republic of the Congo",
			"Switzerland", "Ivory Coast", "Cook Islands", "Chile", "Cameroon", "China",
			"Colombia", "Costa Rica", "Cuba", "Cape Verde", "Curacao", "Christmas Island",
			"Cyprus", "Czech Republic", "Germany", "Djibouti", "Denmark", "Dominica",
			"Dominican Republic", "Algeria", "Ecuador", "Estonia", "Egypt", "Western Sahara",
			"Eritrea", "Spain", "Ethiopia", "Finland", "Fiji", "Falkland Islands",
			"Micronesia", "Faroe Islands", "France", "Gabon", "United Kingdom", "Grenada",
			"Georgia", "French Guiana", "Guernsey", "Ghana", "Gibraltar", "Greenland",
			"Gambia", "Guinea", "Guadeloupe", "Equatorial Guinea", "Greece", "South Georgia and the South Sandwich Islands",
			"Guatemala", "Guam", "Guinea-Bissau", "Guyana", "Hong Kong", "Heard Island and McDonald Islands",
			"Honduras", "Croatia", "Haiti", "Hungary", "Indonesia", "Ireland",
			"Israel", "Isle of Man", "India", "British Indian Ocean Territory", "Iraq", "Iran",
			"Iceland", "Italy", "Jersey", "Jamaica", "Jordan", "Japan",
			"Kenya", "Kyrgyzstan", "Cambodia", "Kiribati", "Comoros", "Saint Kitts and Nevis",
			"North Korea", "South Korea", "Kuwait", "Cayman Islands", "Kazakhstan", "Laos",
			"Lebanon", "Saint Lucia", "Liechtenstein", "Sri Lanka", "Liberia", "Lesotho",
			"Lithuania", "Luxembourg", "Latvia", "Libya", "Morocco", "Monaco",
			"Moldova", "Montenegro", "Saint Martin", "Madagascar", "Marshall Islands", "North Macedonia",
			"Mali", "Myanmar", "Mongolia", "Macau", "Northern Mariana Islands", "Martinique",
			"Mauritania", "Montserrat", "Malta", "Mauritius", "Maldives", "Malawi",
			"Mexico", "Malaysia", "Mozambique", "Namibia", "New Caledonia", "Niger",
			"Norfolk Island", "Nigeria", "Nicaragua", "Netherlands", "Norway", "Nepal",
			"Nauru", "Niue", "New Zealand", "Oman", "Panama", "Peru",
			"French Polynesia", "Papua New Guinea", "Philippines", "Pakistan", "Poland", "Saint Pierre and Miquelon",
			"Pitcairn", "Puerto Rico", "Palestine", "Portugal", "Palau", "Paraguay",
			"Qatar", "Reunion", "Romania", "Serbia", "Russia", "Rwanda",
			"Saudi Arabia", "Solomon Islands", "Seychelles", "Sudan", "Sweden", "Singapore",
			"Saint Helena", "Slovenia", "Svalbard and Jan Mayen", "Slovakia", "Sierra Leone", "San Marino",
			"Senegal", "Somalia", "Suriname", "South Sudan", "Sao Tome and Principe", "El Salvador",
			"Sint Maarten", "Syria", "Eswatini", "Turks and Caicos Islands", "Chad", "French Southern Territories",
			"Togo", "Thailand", "Tajikistan", "Tokelau", "Timor-Leste", "Turkmenistan",
			"Tunisia", "Tonga", "Turkey", "Trinidad and Tobago", "Tuvalu", "Taiwan",
			"Tanzania", "Ukraine", "Uganda", "United States Minor Outlying Islands", "United States", "Uruguay",
			"Uzbekistan", "Vatican City", "Saint Vincent and the Grenadines", "Venezuela", "British Virgin Islands", "US Virgin Islands",
			"Vietnam", "Vanuatu", "Wallis and Futuna", "Samoa", "Yemen", "Mayotte",
			"South Africa", "Zambia", "Zimbabwe"
		};

		/// <summary>
		/// Codes are upper case and sorted alphabetically, and the Names order follows them.
		/// PhocaFlags.GetCountryFlagSprite lowercases the code it gets before loading, so a code
		/// taken from here, such as "CH", loads the sprite at PhocaFlags/ch without its case being
		/// changed first. Some codes cover territories rather than states, such as "AQ" for
		/// Antarctica and "BV" for Bouvet Island, and they pair with names like the rest.
		/// </summary>
		public static readonly string[] Abbreviations = {
			"AD", "AE", "AF", "AG", "AI", "AL", "AM", "AO", "AQ", "AR", "AS", "AT", "AU", "AW", "AX", "AZ", "BA", "BB", "BD", "BE",
			"BF", "BG", "BH", "BI", "BJ", "BL", "BM", "BN", "BO", "BQ", "BR", "BS", "BT", "BV", "BW", "BY", "BZ", "CA", "CC", "CD",
			"CF", "CG", "CH", "CI", "CK", "CL", "CM", "CN", "CO", "CR", "CU", "CV", "CW", "CX", "CY", "CZ", "DE", "DJ", "DK", "DM",
			"DO", "DZ", "EC", "EE", "EG", "EH", "ER", "ES", "ET", "FI", "FJ", "FK", "FM", "FO", "FR", "GA", "GB", "GD", "GE", "GF",
			"GG", "GH", "GI", "GL", "GM", "GN", "GP", "GQ", "GR", "GS", "GT", "GU", "GW", "GY", "HK", "HM", "HN", "HR", "HT", "HU",
			"ID", "IE", "IL", "IM", "IN", "IO", "IQ", "IR", "IS", "IT", "JE", "JM", "JO", "JP", "KE", "KG", "KH", "KI", "KM", "KN",
			"KP", "KR", "KW", "KY", "KZ", "LA", "LB", "LC", "LI", "LK", "LR", "LS", "LT", "LU", "LV", "LY", "MA", "MC", "MD", "ME",
			"MF", "MG", "MH", "MK", "ML", "MM", "MN", "MO", "MP", "MQ", "MR", "MS", "MT", "MU", "MV", "MW", "MX", "MY", "MZ", "NA",
			"NC", "NE", "NF", "NG", "NI", "NL", "NO", "NP", "NR", "NU", "NZ", "OM", "PA", "PE", "PF", "PG", "PH", "PK", "PL", "PM",
			"PN", "PR", "PS", "PT", "PW", "PY", "QA", "RE", "RO", "RS", "RU", "RW", "SA", "SB", "SC", "SD", "SE", "SG", "SH", "SI",
			"SJ", "SK", "SL", "SM", "SN", "SO", "SR", "SS", "ST", "SV", "SX", "SY", "SZ", "TC", "TD", "TF", "TG", "TH", "TJ", "TK",
			"TL", "TM", "TN", "TO", "TR", "TT", "TV", "TW", "TZ", "UA", "UG", "UM", "US", "UY", "UZ", "VA", "VC", "VE", "VG", "VI",
			"VN", "VU", "WF", "WS", "YE", "YT", "ZA", "ZM", "ZW"
		};
	}
}
