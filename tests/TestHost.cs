using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Finkit.ManicTime.Plugins.Timelines;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// A temporary data and application-data folder, and the plug-ins loaded on them as the example loads them.
	/// </summary>
	public sealed class TestHost : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "plugin-tests-" + Guid.NewGuid().ToString("N"));
		private readonly string? _previousAppData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
		private PluginHost? _host;
		private CalendarServer.CalendarServer? _server;

		public TestHost()
		{
			Directory.CreateDirectory(AppData);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
		}

		public string AppData => Path.Combine(Root, "appdata");

		public string DataDir => Path.Combine(Root, "data");

		public Dictionary<string, string> Settings { get; } = new();

		public PluginHost Host => _host ??= new PluginHost(new Dictionary<string, string>(Settings) { ["DataDir"] = DataDir });

		public DocumentInfo? Document(string processName, string title, int? majorPart = null, int? processId = null)
		{
			var answers = Host.FindDocuments(new ApplicationInfo { ProcessName = processName, WindowTitle = title, ProductMajorPart = majorPart, ProcessId = processId }).ToArray();
			Assert.All(answers, x => Assert.Null(x.Error));
			return answers.Select(x => x.Document).SingleOrDefault(x => x != null);
		}

		/// <summary>
		/// Starts the calendar stand-in on a free port of this machine and points the plug-ins at it.
		/// </summary>
		public void StartCalendarServer(JObject data)
		{
			_server = new CalendarServer.CalendarServer(data);
			Environment.SetEnvironmentVariable("OFFICE365_CALENDAR_URL", _server.Address);
			Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_URL", _server.Address);
		}

		/// <summary>
		/// Loads a timeline from a file, as the example does.
		/// </summary>
		public Timeline Timeline(string type, JObject properties, string? key = null)
		{
			var file = Path.Combine(Root, Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(file, new JObject { ["type"] = type, ["key"] = key, ["properties"] = properties }.ToString());
			return Host.LoadTimeline(file);
		}

		public void Dispose()
		{
			_server?.Dispose();
			_host?.Dispose();
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previousAppData);
			Directory.Delete(Root, true);
		}
	}
}
