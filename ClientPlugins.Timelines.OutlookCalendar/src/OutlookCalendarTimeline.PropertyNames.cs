namespace ClientPlugins.Timelines.OutlookCalendar {
	public partial class OutlookCalendarTimeline {
		/// <summary>
		/// Keys of the timeline's properties in the inherited Properties dictionary.
		/// </summary>
		public const string PropertyNameOutlookCalendars = "OutlookCalendars";
		public const string PropertyNameUseCategories = "UseCategories";
	}
}
