using System.Collections.Generic;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalenderService;
        private readonly IPE iIpe;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.office365CalenderService = office365CalenderService;
            this.credentials = credentials;
            this.iIpe = iIpe;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Lazy iterator: events load only when the result is enumerated, and each enumeration
        /// loads them again.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // One group is created per call and shared by every activity it yields.
            var group = timelineEntityFactory.Create<Group>(timeline);
            // The query range comes from the global settings, not from startDate and endDate, and
            // query and matchAdditionalData are not applied, so every loaded event is returned.
            foreach (var office365Event in office365CalenderService.LoadEvents(iIpe, globalAppSettings.ActivityQueryBeginingSeconds, globalAppSettings.ActivityQueryEndSeconds))
            {
                var activity = timelineEntityFactory.Create<Activity>(timeline);
                activity.Begin = office365Event.Start;
                activity.End = office365Event.End;
                activity.Group = group;
                activity.Title = office365Event.Subject;
                yield return activity;
            }
        }
    }
}
