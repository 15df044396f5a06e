using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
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

		public void Dispose()
		{
			_host?.Dispose();
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previousAppData);
			Directory.Delete(Root, true);
		}
	}
}
