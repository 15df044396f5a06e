/*
 * Loads calendar events for a day view on a queued work item, so BeginLoad returns at once. The
 * work item reads the first timeline key, copies its stored token into the shared credentials,
 * fetches events for the requested local-time range through ExchangeCalendarImporter.GetEvents,
 * and hands the results or the caught exception to onLoadComplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalenderService;
        private readonly IPE passwordEncryptor;
        private readonly GlobalAppSettings globalAppSettings;
        
        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE passwordEncryptor, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.office365CalenderService = office365CalenderService;
            this.credentials = credentials;
            this.passwordEncryptor = passwordEncryptor;
            this.globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                Dictionary<Timeline, DayViewLoadResult> results;
                try
                {
                    // Only the first key is queried, and the timestamp values are ignored. An
                    // empty dictionary makes First throw, and the catch reports that as an error.
                    var timeline = (ExchangeCalendarTimeline)timelinesWithTimestamps.Keys.First();
                    var group = timelineEntityFactory.Create<Group>(timeline);

                    var activities = new List<Activity>();

                    // A null settings object falls back to DayStartShift.Empty instead of
                    // throwing.
                    var dayStartShift = globalAppSettings?.DayStartShift ?? DayStartShift.Empty;

                    // The timeline's stored token is loaded first, so the service uses it instead
                    // of asking for a sign-in.
                    if (timeline.AccessToken != null)
                        credentials.SetGlobalCredentialsFromTimelineOptions(timeline);

                    activities.AddRange(ExchangeCalendarImporter.GetEvents(timeline, () => group,
                        () => timelineEntityFactory.Create<Activity>(timeline), fromLocalTime, toLocalTime,
                        office365CalenderService, passwordEncryptor.DecryptPassword, dayStartShift));

                    // Every key gets a result with its own array copy of the same events and no
                    // folders.
                    results = timelinesWithTimestamps.Keys.ToDictionary(k => k, v => new DayViewLoadResult(activities.ToArray(), new Folder[0], null));
                }
                catch (Exception ex)
                {
                    // On failure, each key maps to a null result alongside the exception. The
                    // return keeps the success callback from also running.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(k => k, v => (DayViewLoadResult) null), ex);
                    return;
                }
                // This call sits outside the try, so an exception thrown by the callback itself is
                // not reported back through it.
                onLoadComplete(results, null);
            });
        }
    }
}
