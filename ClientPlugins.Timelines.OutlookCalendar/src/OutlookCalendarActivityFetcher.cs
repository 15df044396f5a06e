/*
 * Produces a timeline's Outlook calendar activities one day at a time, from the newest day to the
 * oldest. Enumerate turns each day number into a window from that day's shifted start to the next
 * day's shifted start. It asks OutlookCalendarImporter for the events in that window and yields
 * them by descending end time. Because it is an iterator, nothing is fetched until the caller
 * iterates, and each later day is fetched only once the earlier day's items are consumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
            bool matchAdditionalData)
        {
            var localTimeline = (OutlookCalendarTimeline)timeline;
            var dayStartShift = (TimeSpan)globalAppSettings.GetSnapshot().GetDayStartShift();

            // Counting down makes the whole sequence run from the latest day to the earliest; for
            // startDate 5 and endDate 7 the days are 7, 6, 5.
            for (var day = endDate; day >= startDate; day--)
            {
                var events = OutlookCalendarImporter.GetEvents(
                    localTimeline.OutlookCalendars,
                    localTimeline.UseCategories,
                    () => timelineEntityFactory.Create<Group>(localTimeline),
                    () => timelineEntityFactory.Create<Activity>(localTimeline),
                    WindowsDayStartShiftHelper.AsStartDateTime(day, dayStartShift),
                    WindowsDayStartShiftHelper.AsStartDateTime(day + 1, dayStartShift),
                    dayStartShift
                );
                foreach (var item in events.OrderByDescending(a => a.EndTime))
                {
                    yield return item;
                }
            }
        }
    }
}
