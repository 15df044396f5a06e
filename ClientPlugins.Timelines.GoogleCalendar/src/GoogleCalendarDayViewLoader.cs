/*
 * Loads day-view data for calendar timelines on a background thread and reports each timeline
 * separately through the completion callback. Each timeline gets its own single-entry dictionary,
 * holding either a result or a null paired with the exception. Because of this, one failing
 * calendar does not stop the rest from loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarDayViewLoader : IDayViewLoader
	{
		private readonly ITimelineEntityFactory timelineEntityFactory;
		private readonly GoogleCalendarImporter googleCalendarImporter;

		public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.googleCalendarImporter = googleCalendarImporter;
		}

		public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			// ThreadHelper queues the work, so BeginLoad returns at once and onLoadComplete runs
			// on the worker thread.
			ThreadHelper.QueueUserWorkItem(delegate
			{
				try
				{
					foreach (var timeline in timelinesWithTimestamps.Keys)
					{
						try
						{
							// The importer is asked for the whole requested range in one call. The
							// result carries an empty folder array and a null third argument.
							onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => new DayViewLoadResult(googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)timeline).TimelineKey,
																								() => timelineEntityFactory.Create<Group>(timeline),
																								() => timelineEntityFactory.Create<Activity>(timeline),
																								((GoogleCalendarTimeline)timeline).CalendarsToShow,
																								fromLocalTime,
																								toLocalTime), new Finkit.ManicTime.Plugins.Folders.Folder[0], null)), null);
						}
						catch (Exception e)
						{
							// This timeline is reported with a null result plus the exception, and
							// the loop then continues with the next timeline.
							onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
						}
					}
				}
				catch (Exception e)
				{
					// This is reached only when something outside the per-timeline handling
					// throws. Every timeline is then reported as failed, including any that were
					// already reported.
					onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
				}
			});
		}
	}
}
