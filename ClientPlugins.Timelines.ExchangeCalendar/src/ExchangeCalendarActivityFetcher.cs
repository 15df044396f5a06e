/*
 * Enumerates calendar events for a timeline one day at a time, so callers can pull activities
 * lazily across a date range. Enumerate casts the timeline to ExchangeCalendarTimeline and copies
 * its stored token into the shared Office365Credentials when one exists. For each day it calls
 * ExchangeCalendarImporter.GetEvents with factory callbacks for the group and the activities, the
 * calendar service and the decrypt delegate. Within each day the events are sorted by end time,
 * latest first.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalenderService;
        private readonly IPE passwordEncryptor;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE passwordEncryptor, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.office365CalenderService = office365CalenderService;
            this.credentials = credentials;
            this.passwordEncryptor = passwordEncryptor;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // One group is created per call, and the closure below returns that same instance
            // every time it is invoked.
            var group = timelineEntityFactory.Create<Group>(timeline);
            // Because Enumerate is an iterator, a timeline of any other type throws
            // InvalidCastException on the first MoveNext, not when Enumerate is called.
            var exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;
            if (exchangeCalendarTimeline.AccessToken != null)
                credentials.SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);
            var dayStartShift = globalAppSettings.DayStartShift;
            // Walks days from endDate down to startDate, newest day first; query and
            // matchAdditionalData are not applied, so every loaded event is returned.
            for (var date = endDate; date >= startDate; date--)
            {
                // Each day's range runs from that day's shifted start to the next day's shifted
                // start. For example, date 5 queries from day 5's start to day 6's start under the
                // same shift, so neighbouring days share a boundary.
                foreach (var activity in ExchangeCalendarImporter.GetEvents(exchangeCalendarTimeline, () => group,
                    () => timelineEntityFactory.Create<Activity>(timeline),
                    date.AsStartDateTime(dayStartShift), (date + 1).AsStartDateTime(dayStartShift),
                    office365CalenderService, passwordEncryptor.DecryptPassword, dayStartShift).OrderByDescending(a => a.EndTime))
                {
                    yield return activity;
                }
            }
        }
    }
}
