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
	/// Answers the calendar-view request with the events of the data file that overlap the range
	/// asked. A request whose bearer token isn't the file's accessToken is refused.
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
				return (200, new JObject { ["value"] = new JArray(events) });
			}
			return (404, new JObject { ["error"] = "No route " + path });
		}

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
