// Stand-in for the Google Calendar API v3 data: the fields the calendar timeline reads, named as the API's JSON names them.
using System.Collections.Generic;
using Google.Apis.Requests;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3.Data
{
	public abstract class Resource : IDirectResponseSchema
	{
		[JsonProperty("etag")]
		public virtual string ETag { get; set; }
	}

	public class ColorDefinition
	{
		[JsonProperty("background")]
		public virtual string Background { get; set; }

		[JsonProperty("foreground")]
		public virtual string Foreground { get; set; }
	}

	public class Colors : Resource
	{
		[JsonProperty("calendar")]
		public virtual IDictionary<string, ColorDefinition> Calendar { get; set; }
	}

	public class CalendarListEntry
	{
		[JsonProperty("id")]
		public virtual string Id { get; set; }

		[JsonProperty("summary")]
		public virtual string Summary { get; set; }

		[JsonProperty("description")]
		public virtual string Description { get; set; }

		[JsonProperty("colorId")]
		public virtual string ColorId { get; set; }

		[JsonProperty("backgroundColor")]
		public virtual string BackgroundColor { get; set; }
	}

	public class CalendarList : Resource
	{
		[JsonProperty("items")]
		public virtual IList<CalendarListEntry> Items { get; set; }
	}

	public class EventDateTime
	{
		[JsonProperty("date")]
		public virtual string Date { get; set; }

		[JsonProperty("dateTime")]
		public virtual System.DateTime? DateTime { get; set; }
	}

	public class Event
	{
		[JsonProperty("id")]
		public virtual string Id { get; set; }

		[JsonProperty("summary")]
		public virtual string Summary { get; set; }

		[JsonProperty("description")]
		public virtual string Description { get; set; }

		[JsonProperty("location")]
		public virtual string Location { get; set; }

		[JsonProperty("start")]
		public virtual EventDateTime Start { get; set; }

		[JsonProperty("end")]
		public virtual EventDateTime End { get; set; }
	}

	/// <summary>
	/// Unlike the API's Events, which also carries nextPageToken for further pages, this stub keeps
	/// only items, so any result here reads as a single page.
	/// </summary>
	public class Events : Resource
	{
		[JsonProperty("items")]
		public virtual IList<Event> Items { get; set; }
	}
}
