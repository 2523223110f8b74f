// Stand-in for GameAnalyticsSDK (analytics): takes the build setting and the design and business events, records nothing.
namespace GameAnalyticsSDK
{
	public class Settings
	{
		public string[] Build;
	}

	public static class GameAnalytics
	{
		static Settings settings = new Settings();

		public static Settings SettingsGA { get { return settings; } }

		public static void NewDesignEvent(string eventName) { }

		public static void NewDesignEvent(string eventName, float eventValue) { }

		public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType) { }
	}
}
