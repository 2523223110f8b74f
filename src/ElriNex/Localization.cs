namespace ElriNex
{
	public static class Localization
	{
		public static string ResolveCountryCode(string locationName)
		{
			int num = 0;
			foreach (string text in CountryArrays.Names)
			{
				if (locationName.Contains(text))
				{
					string result = CountryArrays.Abbreviations[num];
					return result;
				}
				num++;
			}
			return null;
		}
	}
}
