/*
 * Loads Outlook calendar events for the day view on a queued background work item and reports them
 * through a callback. BeginLoad returns at once, and the queued work handles the timelines one at
 * a time. It calls onLoadComplete once per timeline with a one-entry dictionary, so the caller
 * gets results one timeline at a time. A failure for one timeline is logged and reported as a null
 * result with its exception, and the loop then moves on to the next timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime,
            DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        var localTimeline = (OutlookCalendarTimeline)timeline;
                        try
                        {
                            // ToDictionary runs the value selector right away, so the import
                            // happens inside this try, and an exception from it reaches the
                            // per-timeline catch instead of escaping the work item.
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a,
                                a =>
                                {
                                    var events = OutlookCalendarImporter.GetEvents(
                                        localTimeline.OutlookCalendars,
                                        localTimeline.UseCategories,
                                        () => timelineEntityFactory.Create<Group>(localTimeline),
                                        () => timelineEntityFactory.Create<Activity>(localTimeline),
                                        fromLocalTime,
                                        toLocalTime,
                                        (TimeSpan)globalAppSettings.GetSnapshot().GetDayStartShift()
                                        );
                                    // The result carries only the imported events, with an empty
                                    // folder array.
                                    return new DayViewLoadResult(
                                        events, new Folder[0], null);
                                }), null);
                        }
                        catch (Exception e)
                        {
                            ApplicationLog.WriteError(e);
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Catches failures outside the per-timeline try, such as the cast of a
                    // timeline that is not an OutlookCalendarTimeline. Every timeline, including
                    // any already reported, is then sent a null result with the exception, and the
                    // timelines not yet reached are not loaded.
                    ApplicationLog.WriteError(e);
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
                }
            });
        }
    }
}
