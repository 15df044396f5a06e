/*
 * Turns calendars fetched from Google into host timeline activities for a requested range.
 * GetEvents waits on the service's fetch, creates one group per calendar, keeps timed events and
 * those all-day events that span the range, and builds one activity per kept event pointing at its
 * calendar's group. Group and activity instances come from the caller's factories.
 */
using System;
using System.Linq;

using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarImporter
{
    private readonly GoogleCalendarService calendarService;
    private readonly GlobalAppSettings appSettings;

    public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
    {
        calendarService = googleCalendarService;
        appSettings = globalAppSettings;
    }

    public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity,
        string[] calendarIds, DateTime from, DateTime to)
    {
        // Result blocks the calling thread until all calendars are fetched, and a failed fetch
        // surfaces wrapped in an AggregateException.
        return calendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
            .SelectMany(calendarGroup =>
            {
                var group = createGroup();
                group.DisplayKey = group.DisplayName = calendarGroup.Title;
                group.SourceId = calendarGroup.Id;
                group.Color = calendarGroup.Color;

                DayStartShift dayStartShift = appSettings.GetSnapshot().GetDayStartShift();

                // Timed events always pass; an all-day event passes only when its shifted start is
                // at or before the start date of from and its shifted end is at or after the start
                // date of to.
                return calendarGroup.CalendarEvents
                    .Where(calendarEvent => (!calendarEvent.IsAllDay ||
                                 (DateTimeHelper.FromUnshiftedDateTime(calendarEvent.StartTime) <= from.AsStartDate(dayStartShift) &&
                                  DateTimeHelper.FromUnshiftedDateTime(calendarEvent.EndTime) >= to.AsStartDate(dayStartShift))))
                    .Select(calendarEvent =>
                    {
                        var act = createActivity();
                        act.SourceId = calendarEvent.Id;
                        act.DisplayName = calendarEvent.Summary + (string.IsNullOrEmpty(calendarEvent.Location) ? "" : $" ({calendarEvent.Location})");

                        act.Group = group;
                        act.AdditionalData = calendarEvent.Description;

                        if (calendarEvent.IsAllDay)
                        {
                            // An all-day event fills the whole requested range and is marked
                            // inactive.
                            act.StartTime = from;
                            act.EndTime = to;
                            act.IsActive = false;
                        }
                        else
                        {
                            // Timed events are clipped to the range: with from 09:00 and to 17:00,
                            // an event from 08:00 to 10:00 becomes 09:00 to 10:00.
                            act.StartTime = (from > calendarEvent.StartTime ? from : calendarEvent.StartTime);
                            act.EndTime = (to < calendarEvent.EndTime ? to : calendarEvent.EndTime);
                        }

                        return act;
                    });
            })
            .ToArray();
    }
}
