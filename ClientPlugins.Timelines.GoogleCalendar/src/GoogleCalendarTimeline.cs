/*
 * A timeline that keeps a group color and a list of calendars to show as entries in the inherited
 * Properties store, keyed by property name.
 */
using System;
using System.Collections.Concurrent;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarTimeline : Timeline
	{
		public int    GroupColor       { get { return GetPropertyValueOrDefault<int>("GroupColor");       } set { Properties["GroupColor"] = value; } }
		/// <summary>
		/// Setters write straight into Properties, and getters read the value stored under that
		/// key.
		/// </summary>
		public string[]    CalendarsToShow { get { return GetPropertyValueOrDefault<string[]>("CalendarsToShow"); }    set { Properties["CalendarsToShow"] = value; } }

		public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
			: base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
		{

		}

	}
}
