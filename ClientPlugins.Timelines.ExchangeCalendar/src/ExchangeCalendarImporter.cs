/*
 * Turns calendar items into activities for the window from `from` to `to`. The public GetEvents
 * picks one of two sources. If the timeline's properties hold both a serialized token cache and a
 * calendar id, it uses the legacy Exchange service. Otherwise, if an access token is set, it uses
 * the Office 365 calendar service. Each source has its own private overload. That overload builds
 * one shared group, then one activity per item, clipped to the window. All-day items are kept only
 * when they start at the shifted window start, and they then cover the whole window as inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarImporter
    {
        /// <summary>
        /// Returns the activities built by whichever source applies, and throws when neither the
        /// legacy properties nor an access token is available.
        /// </summary>
        public static Activity[] GetEvents(ExchangeCalendarTimeline timeline,
            Func<Group> getNewGroup,
            Func<Activity> getNewActivity,
            DateTime from, DateTime to,
            Office365CalendarService office365CalenderService,
            Func<string, string> decryptPassword,
            TimeSpan dayStartShift)
        {
            // The legacy path needs both properties. If only the token cache is present, control
            // falls through to the access token check below.
            if (timeline.Properties.TryGetValue("SerializedTokenCache", out object serializedTokenCache))
            {
                if (timeline.Properties.TryGetValue("ExchangeCalendarId", out object calendarId))
                {
                    // The stored token cache goes through decryptPassword before it reaches the
                    // legacy service.
                    var calendarItems = ExchangeCalendarService.GetCalendarItems(
                        (string)calendarId, decryptPassword((string)serializedTokenCache), from,
                        to);

                    return GetEvents(getNewActivity, getNewGroup, calendarItems.ToArray(), from, to, dayStartShift);
                }
            }

            if (timeline.AccessToken != null)
            {
                // .Result blocks the calling thread until the Office 365 request completes.
                var calendarItems = office365CalenderService.GetCalendarItems(
                    from,
                    to,
                    timeline).Result;
                return GetEvents(getNewActivity, getNewGroup, calendarItems, from, to, dayStartShift);
            }
            // Reached when the legacy properties are incomplete and AccessToken is null.
            throw new Exception("AccessToken has unexpected value");
        }

        /// <summary>
        /// Converts Office 365 items. Every activity returned points at the one group created here.
        /// </summary>
        static Activity[] GetEvents(Func<Activity> getNewActivity,
            Func<Group> getNewGroup, Office365CalendarItem[] calendarItems, DateTime from, DateTime to,
            TimeSpan dayStartShift)
        {
            List<Activity> result;
            int i;
            var group = getNewGroup();
            {
                group.Color = ColorHelper.RgbValuesToColor(0x30, 0xA7, 0xD7);
                // DisplayKey copies the group's DisplayName before the next line overwrites it, so
                // these two lines must stay in this order.
                group.DisplayKey = group.DisplayName;
                group.DisplayName = "ExchangeCalendar";
                group.SourceId = "ExchangeCalendar";

                result = new List<Activity>();
                for (i = 0; i < calendarItems.Length; i++)
                {
                    var calendarItem = calendarItems[i];
                    // An all-day item is kept only if its raw start equals `from` shifted by
                    // dayStartShift. Every other all-day item in the range is dropped. Timed items
                    // always pass.
                    if (calendarItem.isAllDay && from.GetShiftedTime(dayStartShift) != calendarItem.start.dateTime)
                        continue;
                    var activity = getNewActivity();
                    activity.SourceId = calendarItem.id;
                    // For subject "Standup", location "Room 2" and categories Red and Blue, this
                    // gives: Standup (Room 2), Categories: "Red; Blue". An empty location and a
                    // null or empty category list add nothing.
                    activity.DisplayName = calendarItem.subject +
                                           (!string.IsNullOrEmpty(calendarItem.location.displayName)
                                               ? " (" + calendarItem.location.displayName + ")"
                                               : "") +
                                           (!(calendarItem.categories == null || calendarItem.categories.Count <= 0)
                                               ? ", Categories: \"" + string.Join("; ", calendarItem.categories) + "\""
                                               : "");
                    // AdditionalData keeps the bare subject, without the location and category
                    // suffixes.
                    activity.AdditionalData = calendarItem.subject;
                    if (calendarItem.isAllDay)
                    {
                        // A kept all-day item spans the entire requested window and is marked
                        // inactive.
                        activity.StartTime = from;
                        activity.IsActive = false;
                        activity.EndTime = to;
                    }
                    else
                    {
                        // Start and end are converted to local time and clamped to the window.
                        // With a window of 09:00–17:00, an item at 08:30–10:00 becomes
                        // 09:00–10:00.
                        activity.StartTime = from > calendarItem.start.dateTime.ToLocalTime()
                            ? from
                            : calendarItem.start.dateTime.ToLocalTime();
                        activity.EndTime = to < calendarItem.end.dateTime.ToLocalTime()
                            ? to
                            : calendarItem.end.dateTime.ToLocalTime();
                    }

                    activity.Group = group;
                    result.Add(activity);
                }
            }
            
            return result.ToArray();
        }

        /// <summary>
        /// Converts legacy Exchange items by the same rules, reading that API's field names. Here
        /// the all-day check compares against the start already converted to local time.
        /// </summary>
        static Activity[] GetEvents(Func<Activity> getNewActivity,
            Func<Group> getNewGroup, Exchange365WS.CalendarItemType[] calendarItems, DateTime from, DateTime to,
            TimeSpan dayStartShift)
        {
            List<Activity> result;
            int i;
            var group = getNewGroup();
            {
                group.Color = ColorHelper.RgbValuesToColor(0x30, 0xA7, 0xD7);
                group.DisplayKey = group.DisplayName;
                group.DisplayName = "ExchangeCalendar";
                group.SourceId = "ExchangeCalendar";

                result = new List<Activity>();
                for (i = 0; i < calendarItems.Length; i++)
                {
                    var calendarItem = calendarItems[i];
                    if (calendarItem.IsAllDayEvent && from.GetShiftedTime(dayStartShift) != calendarItem.Start.ToLocalTime())
                        continue;
                    var activity = getNewActivity();
                    // The legacy item's ItemId.Id becomes the activity's SourceId.
                    activity.SourceId = calendarItem.ItemId.Id;
                    activity.DisplayName = calendarItem.Subject +
                                           (!string.IsNullOrEmpty(calendarItem.Location)
                                               ? " (" + calendarItem.Location + ")"
                                               : "") +
                                           (!(calendarItem.Categories == null || calendarItem.Categories.Length == 0)
                                               ? ", Categories: \"" + string.Join("; ", calendarItem.Categories) + "\""
                                               : "");
                    activity.AdditionalData = calendarItem.Subject;
                    if (calendarItem.IsAllDayEvent)
                    {
                        activity.StartTime = from;
                        activity.IsActive = false;
                        activity.EndTime = to;
                    }
                    else
                    {
                        // Clamped the same way as the Office 365 items: the later of `from` and
                        // the local start, and the earlier of `to` and the local end.
                        activity.StartTime = from > calendarItem.Start.ToLocalTime()
                            ? from
                            : calendarItem.Start.ToLocalTime();
                        activity.EndTime = to < calendarItem.End.ToLocalTime()
                            ? to
                            : calendarItem.End.ToLocalTime();
                    }

                    activity.Group = group;
                    result.Add(activity);
                }
            }
            
            return result.ToArray();
        }
    }
}
