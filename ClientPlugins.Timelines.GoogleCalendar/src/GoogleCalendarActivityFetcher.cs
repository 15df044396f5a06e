/*
 * Supplies a timeline's calendar activities from the newest day to the oldest. For each day from
 * the end date back to the start date, it asks the importer for that day's events, with day
 * boundaries taken from the app's day-start shift. Each day's events are yielded ordered by end
 * time, latest first.
 */
using System.Collections.Generic;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Time;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarActivityFetcher : IActivityFetcher
	{
		private readonly ITimelineEntityFactory timelineEntityFactory;
		private readonly GoogleCalendarImporter googleCalendarImporter;
		private readonly GlobalAppSettings globalAppSettings;

		public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter,
			GlobalAppSettings globalAppSettings)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.googleCalendarImporter = googleCalendarImporter;
			this.globalAppSettings = globalAppSettings;
		}

		public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
		{
			// The method is an iterator, so these settings are read once, when enumeration first
			// starts, and that one shift is used for every day.
			var snapshot = globalAppSettings.GetSnapshot();
			var dayStartShift = snapshot.GetDayStartShift();

			// Walking backwards makes the whole sequence run from latest to earliest. If startDate
			// is greater than endDate, nothing is yielded.
			for (var date = endDate; date >= startDate; date--)
			{
				// Each day's window runs from that day's shifted start to the next day's shifted
				// start. The cast throws if the timeline is not a GoogleCalendarTimeline.
				foreach (var activity in googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)timeline).TimelineKey,
					() => timelineEntityFactory.Create<Group>(timeline),
					() => timelineEntityFactory.Create<Activity>(timeline),
					((GoogleCalendarTimeline)timeline).CalendarsToShow,
					date.AsStartDateTime(dayStartShift),
					(date + 1).AsStartDateTime(dayStartShift)).OrderByDescending(a=>a.EndTime))
				{
					// Yielding item by item keeps the fetch lazy, so earlier days are only
					// imported if the caller keeps enumerating.
					yield return activity;
				}
			}
		}
	}
}
