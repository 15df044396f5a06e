namespace ClientPlugins.Timelines.GoogleCalendar
{
	/// <summary>
	/// The plug-in's own strings. The client id and secret belong to an app registration that
	/// this source doesn't include; they are empty.
	/// </summary>
	public static class Texts
	{
		public const string GoogleCalendar_ClientID = "";
		public const string GoogleCalendar_Secret = "";
		public const string GoogleCalendarPlugin_ApplicationName = "Google Calendar timeline";
		public const string TimelineEditOrNew_AuthorizingGoogleCalendarIptOrUsrFailed = "Authorizing the Google Calendar account failed.";
	}
}
