// Stand-in for the calendar web services on 127.0.0.1, serving the events of a JSON file.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalendarServer
{
	/// <summary>
	/// Answers the Office 365 calendar-view request and the Google Calendar requests (colours,
	/// calendar list, a calendar's events) from the data file, giving the events that overlap the
	/// range asked. A request whose bearer token isn't the file's accessToken is refused.
	/// </summary>
	public sealed class CalendarServer : IDisposable
	{
		private readonly JObject _data;
		private readonly HttpListener _listener = new();

		public CalendarServer(JObject data, int port = 0)
		{
			_data = data;
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Address = $"http://127.0.0.1:{port}";
			_listener.Prefixes.Add(Address + "/");
			_listener.Start();
			Task.Run(ServeAsync);
		}

		public string Address { get; }

		public static JObject ReadData(string file) =>
			JsonConvert.DeserializeObject<JObject>(File.ReadAllText(file), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })!;

		private async Task ServeAsync()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception) when (!_listener.IsListening)
				{
					return;
				}
				try
				{
					var (status, body) = Answer(context.Request);
					await Reply(context.Response, status, body);
				}
				catch (Exception ex)
				{
					await Reply(context.Response, 500, new JObject { ["error"] = ex.Message });
				}
			}
		}

		private (int Status, JToken Body) Answer(HttpListenerRequest request)
		{
			if (request.Headers["Authorization"] != "Bearer " + (string?)_data["accessToken"])
				return (401, new JObject { ["error"] = "The access token is not valid." });
			var path = request.Url!.AbsolutePath.TrimEnd('/');
			if (path.EndsWith("/me/calendarview", StringComparison.OrdinalIgnoreCase))
			{
				var from = Time(request.QueryString["startdatetime"]);
				var to = Time(request.QueryString["enddatetime"]);
				var events = ((JArray?)_data["office365"] ?? new JArray())
					.Where(x => Time((string?)x["start"]!["dateTime"]) < to && Time((string?)x["end"]!["dateTime"]) > from);
				// Microsoft Graph pages calendar-view results with @odata.nextLink, but this stub
				// returns every overlapping event in one "value" array.
				return (200, new JObject { ["value"] = new JArray(events) });
			}
			var google = (JObject?)_data["google"] ?? new JObject();
			var calendars = (JArray?)google["calendars"] ?? new JArray();
			if (path.EndsWith("/calendar/v3/colors"))
				return (200, new JObject { ["calendar"] = google["colors"] });
			if (path.EndsWith("/calendar/v3/users/me/calendarList"))
				return (200, new JObject { ["items"] = new JArray(calendars.Select(x => new JObject(((JObject)x).Properties().Where(p => p.Name != "events")))) });
			var parts = path.Split('/');
			if (parts.Length >= 3 && parts[^1] == "events" && parts[^3] == "calendars")
			{
				var calendar = calendars.FirstOrDefault(x => (string?)x["id"] == Uri.UnescapeDataString(parts[^2]));
				if (calendar == null)
					return (404, new JObject { ["error"] = "No calendar " + parts[^2] });
				var from = Time(request.QueryString["timeMin"]);
				var to = Time(request.QueryString["timeMax"]);
				var events = ((JArray?)calendar["events"] ?? new JArray())
					.Where(x => GoogleTime(x["start"]!) < to && GoogleTime(x["end"]!) > from);
				// Unlike Google, this stub ignores singleEvents, so recurring events aren't
				// expanded into instances, and it returns no nextPageToken.
				return (200, new JObject { ["items"] = new JArray(events) });
			}
			return (404, new JObject { ["error"] = "No route " + path });
		}

		/// <summary>
		/// A Google event time: a time, or for an all-day event a date.
		/// </summary>
		private static DateTime GoogleTime(JToken time) => Time((string?)time["dateTime"] ?? (string?)time["date"]);

		private static DateTime Time(string? text) => DateTime.Parse(text!, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

		private static async Task Reply(HttpListenerResponse response, int status, JToken body)
		{
			var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
			response.StatusCode = status;
			response.ContentType = "application/json";
			response.ContentLength64 = bytes.Length;
			await response.OutputStream.WriteAsync(bytes);
			response.Close();
		}

		public void Dispose()
		{
			_listener.Stop();
			_listener.Close();
		}
	}
}
