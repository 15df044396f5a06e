// Stand-in for the Google Calendar API v3 client: the requests and data that the calendar timeline reads, on Google.Apis.
using System;
using System.Collections.Generic;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Calendar.v3
{
	public class CalendarService : BaseClientService
	{
		public CalendarService(Initializer initializer) : base(initializer)
		{
			Colors = new ColorsResource(this);
			CalendarList = new CalendarListResource(this);
			Events = new EventsResource(this);
		}

		/// <summary>
		/// The API's address; the GOOGLE_CALENDAR_URL environment variable points it elsewhere,
		/// such as a stand-in on this machine.
		/// </summary>
		public override string BaseUri => (Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_URL")?.TrimEnd('/') ?? "https://www.googleapis.com") + "/calendar/v3/";

		public override string BasePath => "calendar/v3/";

		public override string Name => "calendar";

		public override IList<string> Features => Array.Empty<string>();

		public ColorsResource Colors { get; }

		public CalendarListResource CalendarList { get; }

		public EventsResource Events { get; }

		public static class Scope
		{
			public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
		}
	}

	/// <summary>
	/// Generated Calendar requests derive from a base that adds common query parameters such as
	/// fields, key and prettyPrint; this base adds none.
	/// </summary>
	public abstract class CalendarRequest<TResponse> : ClientServiceRequest<TResponse>
	{
		private readonly string _restPath;

		protected CalendarRequest(IClientService service, string restPath) : base(service)
		{
			_restPath = restPath;
			InitParameters();
		}

		public override string MethodName => _restPath;

		public override string RestPath => _restPath;

		public override string HttpMethod => "GET";
	}

	public class ColorsResource
	{
		private readonly IClientService _service;

		public ColorsResource(IClientService service) => _service = service;

		public GetRequest Get() => new(_service);

		public class GetRequest : CalendarRequest<Colors>
		{
			public GetRequest(IClientService service) : base(service, "colors")
			{
			}
		}
	}

	public class CalendarListResource
	{
		private readonly IClientService _service;

		public CalendarListResource(IClientService service) => _service = service;

		public ListRequest List() => new(_service);

		public class ListRequest : CalendarRequest<Data.CalendarList>
		{
			public ListRequest(IClientService service) : base(service, "users/me/calendarList")
			{
			}
		}
	}

	public class EventsResource
	{
		private readonly IClientService _service;

		public EventsResource(IClientService service) => _service = service;

		public ListRequest List(string calendarId) => new(_service, calendarId);

		public class ListRequest : CalendarRequest<Events>
		{
			public ListRequest(IClientService service, string calendarId) : base(service, "calendars/{calendarId}/events")
			{
				CalendarId = calendarId;
			}

			[RequestParameter("calendarId", RequestParameterType.Path)]
			public virtual string CalendarId { get; }

			[RequestParameter("timeMin", RequestParameterType.Query)]
			public virtual DateTime? TimeMin { get; set; }

			[RequestParameter("timeMax", RequestParameterType.Query)]
			public virtual DateTime? TimeMax { get; set; }

			[RequestParameter("singleEvents", RequestParameterType.Query)]
			public virtual bool? SingleEvents { get; set; }

			/// <summary>
			/// The Google events list request also registers parameters such as maxResults,
			/// pageToken, orderBy and q; this stub registers only these four.
			/// </summary>
			protected override void InitParameters()
			{
				base.InitParameters();
				RequestParameters.Add("calendarId", new Parameter { Name = "calendarId", IsRequired = true, ParameterType = "path" });
				RequestParameters.Add("timeMin", new Parameter { Name = "timeMin", IsRequired = false, ParameterType = "query" });
				RequestParameters.Add("timeMax", new Parameter { Name = "timeMax", IsRequired = false, ParameterType = "query" });
				RequestParameters.Add("singleEvents", new Parameter { Name = "singleEvents", IsRequired = false, ParameterType = "query" });
			}
		}
	}
}
