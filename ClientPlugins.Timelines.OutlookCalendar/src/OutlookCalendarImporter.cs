/*
 * Reads appointments from Outlook through late-bound COM calls made by reflection, and turns them
 * into activities clipped to a requested time range. GetEvents attaches to Outlook or starts it,
 * and makes one group per Outlook category. For each requested calendar it filters the items with
 * a Restrict query, walks the result with GetFirst/GetNext, and gives each activity a group taken
 * from its first category or from its subject. GetAllCalendarFolders walks the folder tree
 * recursively through GetAllCalFolders and collects calendar folder paths and entry ids. COM
 * objects are released explicitly with Marshal.ReleaseComObject, and the application object is
 * released in a finally block.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// Passed to NameSpace.GetDefaultFolder when a calendar carries no folder id.
        /// </summary>
        private const int OlFolderCalendar = 9;
        /// <summary>
        /// Compared with a folder's DefaultItemType to recognize calendar folders.
        /// </summary>
        private const int OlAppointmentItem = 1;

        /// <summary>
        /// Returns one activity per appointment that overlaps [from, to]. Timed appointments are
        /// clipped to that range, and all-day appointments are stretched over it. getNewGroup and
        /// getNewActivity supply fresh instances that this method fills in.
        /// </summary>
        public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            // Declared outside the try so that the finally block can release whatever instance was
            // obtained, even if a later COM call throws.
            var comOutlookApp = default(object);
            try
            {
                try
                {
                    try
                    {
                        // Attaches to an Outlook instance that is already running.
                        comOutlookApp = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                    catch (FileNotFoundException exc) when (exc.Message.Contains("Could not load file or assembly"))
                    {
                        // After logging, the same call is retried once. A second
                        // FileNotFoundException is not caught here.
                        ApplicationLog.WriteError(exc);

                        comOutlookApp = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                }
                catch (COMException exc)
                {
                    // Reached when attaching fails with a COMException, such as when no instance
                    // is running. A new Outlook instance is then created from the ProgID.
                    ApplicationLog.WriteError(exc);

                    comOutlookApp = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                }

                // Session is used only for GetFolderFromID. The MAPI namespace below serves
                // categories and the default folder.
                var comOutlookSession = comOutlookApp.GetType().InvokeMember("Session", System.Reflection.BindingFlags.GetProperty, null, comOutlookApp, new object[] { });

                var result = new List<Activity>();
                var allOutlookGroups = new OutlookGroups();
                var comOutlookNameSpace = comOutlookApp.GetType().InvokeMember("GetNameSpace", System.Reflection.BindingFlags.InvokeMethod, null, comOutlookApp, new object[] { "MAPI" });

                // Loading categories is best effort. If it fails, the group list holds only the
                // per-calendar default group, so GetGroup resolves every item to that default.
                try
                {
                    var outlookCategories = (System.Collections.IEnumerable)comOutlookNameSpace.GetType().InvokeMember("Categories", System.Reflection.BindingFlags.GetProperty, null, comOutlookNameSpace, new object[] { });
                    foreach (var outlookCategory in outlookCategories)
                    {
                        var group = getNewGroup();
                        // The category name becomes the display name, key and source id. GetGroup
                        // later matches categories against this DisplayName.
                        group.DisplayName = outlookCategory.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, outlookCategory, new object[] { }).ToString();
                        group.DisplayKey = group.DisplayName;

                        // Values outside 0–25 throw ArgumentOutOfRangeException. That is not a
                        // COMException, so it escapes this catch and aborts GetEvents.
                        group.Color = OutlookGroups.MapOutlookColorToColor((int)outlookCategory.GetType().InvokeMember("Color", System.Reflection.BindingFlags.GetProperty, null, outlookCategory, new object[] { }));

                        group.SourceId = group.DisplayName;
                        allOutlookGroups.Add(group);
                    }
                    Marshal.ReleaseComObject(outlookCategories);
                }
                catch (COMException)
                {
                }

                var restrictDateStart = from.ToString("g");
                var restrictDateEnd = to.ToString("g");
                // Selects items that start at or before `to` and end at or after `from`, so items
                // touching an edge are included. The "g" format is culture-dependent and omits
                // seconds, so the filter is only minute-precise and isInRange repeats the check
                // exactly.
                var timeFilter = "([Start] <= '" + restrictDateEnd + "') AND ([End] >= '" + restrictDateStart + "')";

                foreach (var outlookCal in outlookCalendars)
                {
                    // A null id means the user's default calendar. Any other id is resolved as a
                    // folder entry id through the session.
                    var outlookItemsFolder = outlookCal.OutlookCalendarId == null
                        ? comOutlookNameSpace.GetType().InvokeMember("GetDefaultFolder", System.Reflection.BindingFlags.InvokeMethod, null, comOutlookNameSpace, new object[] { OlFolderCalendar })
                        : comOutlookSession.GetType().InvokeMember("GetFolderFromID", System.Reflection.BindingFlags.InvokeMethod, null, comOutlookSession, new object[] { outlookCal.OutlookCalendarId });

                    var outlookItems = outlookItemsFolder.GetType().InvokeMember("Items", 
                        System.Reflection.BindingFlags.GetProperty, 
                        null, outlookItemsFolder, null);

                    // Each calendar gets its own fallback group named and colored after the
                    // calendar. For the default calendar its SourceId is null.
                    var defaultGroup = getNewGroup();
                    defaultGroup.Color = outlookCal.Color;
                    defaultGroup.DisplayName = outlookCal.Name;
                    defaultGroup.DisplayKey = defaultGroup.DisplayName;
                    defaultGroup.SourceId = outlookCal.OutlookCalendarId;
                    // Replaces the previous calendar's default in allOutlookGroups, so
                    // uncategorized items map to the calendar they came from.
                    allOutlookGroups.SetDefaultGroup(defaultGroup);

                    // Sorting by Start and enabling IncludeRecurrences before Restrict makes
                    // Outlook return each occurrence of a recurring appointment as its own item.
                    outlookItems.GetType().InvokeMember("Sort", System.Reflection.BindingFlags.InvokeMethod, null, outlookItems, new object[] { "[Start]", false });
                    outlookItems.GetType().InvokeMember("IncludeRecurrences", System.Reflection.BindingFlags.SetProperty, null, outlookItems, new object[] { true });
                    var outlookFilteredItems = outlookItems.GetType().InvokeMember("Restrict", System.Reflection.BindingFlags.InvokeMethod, null, outlookItems, new object[] { timeFilter });
                    var outlookItem = outlookFilteredItems.GetType().InvokeMember("GetFirst", System.Reflection.BindingFlags.InvokeMethod, null, outlookFilteredItems, null);
                    // Subject-based groups, keyed by lowercased subject. The dictionary is rebuilt
                    // per calendar, so the same subject in two calendars yields two separate group
                    // objects.
                    var allGroups = new Dictionary<string, Group>();

                    while (outlookItem != null)
                    {
                        var outlookStart = ((DateTime)outlookItem.GetType().InvokeMember("Start", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null));
                        var outlookEnd = ((DateTime)outlookItem.GetType().InvokeMember("End", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null));
                        var outlookIsAllday = (bool)outlookItem.GetType().InvokeMember("AllDayEvent", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null);

                        // && binds tighter than ||. A timed item must overlap the range and have
                        // positive length, so zero-length items are dropped. An all-day item
                        // qualifies when its start, passed through FromUnshiftedDateTime, is at or
                        // before the shifted start date of `from`.
                        var isInRange = !outlookIsAllday && outlookStart <= to && outlookEnd >= from && outlookStart < outlookEnd
                            || outlookIsAllday && DateTimeHelper.FromUnshiftedDateTime(outlookStart) <= from.AsStartDate(dayStartShift);

                        if (isInRange)
                        {
                            var actName = outlookItem.GetType().InvokeMember("Subject", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null).ToString();
                            var actLocation = outlookItem.GetType().InvokeMember("Location", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null).ToString();
                            var actDescription = outlookItem.GetType().InvokeMember("Body", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null).ToString();
                            var actId = outlookItem.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null).ToString();
                            var activity = getNewActivity();
                            activity.SourceId = actId;
                            // Location is appended in parentheses when present, e.g. subject
                            // "Standup" and location "Room 2" give "Standup (Room 2)".
                            activity.DisplayName = actName + (string.IsNullOrEmpty(actLocation) ? "" : " (" + actLocation + ")");

                            var activityCategories = outlookItem.GetType().InvokeMember("Categories", System.Reflection.BindingFlags.GetProperty, null, outlookItem, null).ToString();

                            if (useCategories)
                                activity.Group = allOutlookGroups.GetGroup(activityCategories);
                            else
                            {
                                var groupName = actName;
                                // Lookup is case-insensitive through ToLower, and the first casing
                                // seen sets the display name. For example, "Standup" followed by
                                // "standup" share one group named "Standup".
                                if (!allGroups.ContainsKey(groupName.ToLower()))
                                {
                                    var groupForActivity = getNewGroup();
                                    groupForActivity.DisplayName = groupName;
                                    groupForActivity.DisplayKey = groupForActivity.DisplayName;

                                    groupForActivity.Color = RandomColorGenerator.GetRandomColor(groupName);

                                    groupForActivity.SourceId = groupName;
                                    allGroups.Add(groupName.ToLower(), groupForActivity);
                                }

                                activity.Group = allGroups[groupName.ToLower()];
                            }

                            // Both location and body give "Location: X", a newline, then the body.
                            // Only a location gives "Location: X". Only a body gives the body
                            // alone. Neither gives an empty string.
                            activity.AdditionalData = (!string.IsNullOrEmpty(actLocation) || !string.IsNullOrEmpty(actDescription))
                                ? ((!string.IsNullOrEmpty(actLocation) && !string.IsNullOrEmpty(actDescription))
                                    ? "Location: " + actLocation + Environment.NewLine + actDescription
                                    : (!string.IsNullOrEmpty(actLocation) ? "Location: " + actLocation : actDescription))
                                : ("");

                            if (outlookIsAllday)
                            {
                                // An all-day item is spread over the whole requested range and
                                // marked inactive.
                                activity.StartTime = from;
                                activity.EndTime = to;
                                activity.IsActive = false;
                            }
                            else
                            {
                                // Clips to the range, e.g. from 9:00 and an item 8:30–10:00 give
                                // 9:00–10:00.
                                activity.StartTime = from > outlookStart ? from : outlookStart;
                                activity.EndTime = to < outlookEnd ? to : outlookEnd;
                            }

                            result.Add(activity);
                        }

                        // The current item is released before advancing. GetNext continues from
                        // the filtered collection's own position.
                        Marshal.ReleaseComObject(outlookItem);
                        outlookItem = outlookFilteredItems.GetType().InvokeMember("GetNext", System.Reflection.BindingFlags.InvokeMethod, null, outlookFilteredItems, null);
                    }

                    Marshal.ReleaseComObject(outlookFilteredItems);
                    Marshal.ReleaseComObject(outlookItems);
                    Marshal.ReleaseComObject(outlookItemsFolder);
                }

                Marshal.ReleaseComObject(comOutlookNameSpace);
                Marshal.ReleaseComObject(comOutlookSession);

                return result.ToArray();
            }
            finally
            {
                // Null only if attaching and creating both failed before an instance was assigned.
                if (comOutlookApp != null)
                    Marshal.ReleaseComObject(comOutlookApp);
            }
        }

        /// <summary>
        /// Always creates the application object through its ProgID instead of first trying to
        /// attach. Returns the folder paths and entry ids gathered by GetAllCalFolders.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            var comOutlookApp = default(object);
            try
            {
                comOutlookApp = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                var comOutlookNameSpace = comOutlookApp.GetType().InvokeMember("Session", System.Reflection.BindingFlags.GetProperty, null, comOutlookApp, new object[] { });
                var comOutlookStores = comOutlookNameSpace.GetType().InvokeMember("Stores", System.Reflection.BindingFlags.GetProperty, null, comOutlookNameSpace, new object[] { });

                var folders = new List<OutlookCalendarFolder>();

                // Starts with an empty parent path at level 0 and passes the top-level stores
                // collection as the first collection to walk.
                GetAllCalFolders(folders, "", comOutlookStores, 0);

                Marshal.ReleaseComObject(comOutlookNameSpace);
                Marshal.ReleaseComObject(comOutlookStores);

                return folders;
            }
            finally
            {
                if (comOutlookApp != null)
                    Marshal.ReleaseComObject(comOutlookApp);
            }
        }

        /// <summary>
        /// Walks a folder collection depth-first, adding calendar folders with their path and entry
        /// id to folders.
        /// </summary>
        private static void GetAllCalFolders(List<OutlookCalendarFolder> folders, string parentName, object subFolders, int level)
        {
            var comOutlookFolder = subFolders.GetType().InvokeMember("GetFirst", System.Reflection.BindingFlags.InvokeMethod, null, subFolders, null);
            while (comOutlookFolder != null)
            {
                try
                {
                    // Any failure reading these properties is caught below. That folder is logged
                    // and skipped, and the walk moves on to its next sibling.
                    var folderItemType = (int)comOutlookFolder.GetType().InvokeMember("DefaultItemType", System.Reflection.BindingFlags.GetProperty, null, comOutlookFolder, new object[] { });

                    var folderName = comOutlookFolder.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, comOutlookFolder, new object[] { });

                    if (folderItemType == OlAppointmentItem)
                    {
                        var folderID = comOutlookFolder.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty, null, comOutlookFolder, new object[] { });

                        // The path joins ancestor names with a backslash, e.g. parent "Mailbox"
                        // and folder "Calendar" give "Mailbox\Calendar".
                        folders.Add(new OutlookCalendarFolder() { Name = string.IsNullOrEmpty(parentName) ? folderName.ToString() : parentName + @"\" + (folderName == null ? null : folderName.ToString()), Id = folderID.ToString() });
                    }

                    //get subfolder
                    var nextLevelSubFolders = comOutlookFolder.GetType().InvokeMember("Folders", System.Reflection.BindingFlags.GetProperty, null, comOutlookFolder, new object[] { });

                    // Calendar folders are descended at any depth. Other folders are descended
                    // only at levels 0 and 1. For example, a mail folder at level 2 is not
                    // searched, but a calendar at level 2 still has its subfolders searched.
                    if (folderItemType == OlAppointmentItem || level <= 1)
                    {
                        GetAllCalFolders(folders, string.IsNullOrEmpty(parentName) ? folderName.ToString() : parentName + @"\" + (folderName == null ? null : folderName.ToString()), nextLevelSubFolders, level + 1);
                    }

                    Marshal.ReleaseComObject(nextLevelSubFolders);
                }
                catch (Exception exc)
                {
                    ApplicationLog.WriteError(exc);
                }
                finally
                {
                    // Runs after a failure too, so one unreadable folder neither leaks its COM
                    // reference nor stops the walk over its siblings.
                    Marshal.ReleaseComObject(comOutlookFolder);
                    comOutlookFolder = subFolders.GetType().InvokeMember("GetNext", System.Reflection.BindingFlags.InvokeMethod, null, subFolders, null);
                }
            }
        }
    }
}
