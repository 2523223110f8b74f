namespace ElriNex
{
	public static class Localization
	{
		/// <summary>
		/// Returns the abbreviation for the first name contained in locationName, or null. Names
		/// and Abbreviations must line up by index.
		/// </summary>
		public static string ResolveCountryCode(string locationName)
		{
			int index = 0;
			foreach (string name in CountryArrays.Names)
			{
				if (locationName.Contains(name))
				{
					return CountryArrays.Abbreviations[index];
				}
				index++;
			}
			return null;
		}
	}
}
