using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Environment;
using Finkit.ManicTime.Shared.Plugins;

namespace ClientPlugins.Timelines.OutlookCalendar {
	[Plugin]
	public class OutlookCalendarPlugin {
		/// <summary>
		/// Source and timeline type names share one value.
		/// </summary>
		public const string SourceTypeName = "ManicTime/OutlookCalendar";
		public const string TimelineTypeName = "ManicTime/OutlookCalendar";

		private const string TimelineNameAssistantKey = "ManicTime.Plugin.OutlookCalendar.Name";
	}
}
