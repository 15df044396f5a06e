using System;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	/// <summary>
	/// One event of the Office 365 calendar view, named as the service's JSON names its fields.
	/// </summary>
	public class Office365CalendarItem
	{
		public string id { get; set; }
		public string subject { get; set; }
		public Office365DateTime start { get; set; }
		public Office365DateTime end { get; set; }
		public bool isAllDay { get; set; }
		public Office365Location location { get; set; }
		public List<string> categories { get; set; }

		public class Office365DateTime
		{
			public DateTime dateTime { get; set; }
		}

		public class Office365Location
		{
			public string displayName { get; set; }
		}
	}
}
