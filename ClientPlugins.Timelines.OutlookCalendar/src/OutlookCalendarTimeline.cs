/*
 * Outlook calendar timeline that keeps its settings, the chosen calendars and a flag for using
 * categories, in the base timeline's Properties store.
 */
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using System;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.OutlookCalendar {
	public partial class OutlookCalendarTimeline : Timeline {
		public List<OutlookCalendar> OutlookCalendars {
			get {
				var outlookCalendars = GetPropertyValueOrDefault<List<OutlookCalendar>>(PropertyNameOutlookCalendars);
				// When nothing is stored, a new empty list is written back through the setter, so
				// items added to the returned list stay in Properties.
				if (outlookCalendars == null)
					outlookCalendars = OutlookCalendars = new List<OutlookCalendar>();

				return outlookCalendars;
			}
			set {
				Properties[PropertyNameOutlookCalendars] = value;
			}
		}

		public bool UseCategories {
			get {
				var useCategories = GetPropertyValueOrDefault<bool?>(PropertyNameUseCategories);
				// A missing value is stored as false before returning, so later reads find it set.
				if (!useCategories.HasValue)
					return UseCategories = false;

				return useCategories.GetValueOrDefault();
			}
			set {
				Properties[PropertyNameUseCategories] = value;
			}
		}

		public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) :
			base(timelineType, typeName, genericTypeName, getDefaultDisplayName) {
		}
	}

}
