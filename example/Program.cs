/*
 * Splits the arguments at the first one without '='. Those before it become host settings, and the
 * rest pick one command run against a PluginHost built from them. The exit code is 0 after a
 * command and 2 when the command is missing, unknown or short of arguments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Plugins.Activities;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Example
{
	/// <summary>
	/// example [Setting=Value ...] command [arguments]: loads the plug-ins as the host would and runs one command.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			// Key lookup is case-insensitive, and only the first '=' splits, so "A=b=c" sets A to
			// "b=c". A repeated key throws ArgumentException. Since TakeWhile stops at the first
			// word without '=', in "DataDir=x document app a=b" the "a=b" stays a command
			// argument.
			var settings = args.TakeWhile(x => x.Contains('=')).Select(x => x.Split('=', 2)).ToDictionary(x => x[0], x => x[1], StringComparer.OrdinalIgnoreCase);
			var command = args.Skip(settings.Count).ToArray();
			if (command.Length == 0)
			{
				Console.Error.WriteLine("usage: example [Setting=Value ...] plugins | document <process name> <window title> [product major version] [process id] | day <timeline file>... <date> | search <timeline file> <from> <to>");
				return 2;
			}
			// The host is built before the command is checked, so even an unknown command loads
			// every plug-in before exiting with 2.
			using var host = new PluginHost(settings);
			switch (command[0])
			{
				case "plugins":
					foreach (var retriever in host.DocumentRetrievers)
					{
						var attribute = retriever.GetType().GetCustomAttribute<DocumentRetreiverAttribute>();
						Console.WriteLine($"document retriever: {retriever.GetType().FullName} (call order {attribute?.CallOrder}, cache {attribute?.DocumentCacheOption})");
					}
					foreach (var timelineType in host.Registry.TimelineTypes.Values)
						Console.WriteLine($"timeline type: {timelineType.TypeName} ({timelineType.GetDefaultDisplayName()}; day-view loader {host.Registry.DayViewLoaders.GetValueOrDefault(timelineType.TypeName)?.GetType().Name}; activity fetcher {host.Registry.ActivityFetchers.GetValueOrDefault(timelineType.TypeName)?.GetType().Name})");
					foreach (var sourceType in host.Registry.SourceTypes.Values)
						Console.WriteLine($"source type: {sourceType.Name} ({sourceType.Title}; help {sourceType.HelpTopic})");
					return 0;
				// The when guards send too few arguments to the default branch instead of indexing
				// past the end.
				case "document" when command.Length >= 3:
					// A version or process id that isn't a number makes int.Parse throw
					// FormatException, which isn't caught.
					var application = new ApplicationInfo
					{
						ProcessName = command[1],
						WindowTitle = command[2],
						ProductMajorPart = command.Length > 3 ? int.Parse(command[3]) : null,
						ProcessId = command.Length > 4 ? int.Parse(command[4]) : null,
					};
					// Only failures and found documents are printed; a retriever that returns null
					// prints nothing.
					foreach (var (retriever, document, error) in host.FindDocuments(application))
					{
						if (error != null)
							Console.WriteLine($"{retriever} failed: {error.GetType().Name}: {error.Message}");
						else if (document != null)
							Console.WriteLine($"{retriever}: {document.DocumentGroupName} | {document.DocumentName} | {document.DocumentType}");
					}
					return 0;
				case "day" when command.Length >= 3:
					// Every word between "day" and the last one is a timeline file, so "day a.json
					// b.json <date>" loads a.json and b.json.
					var timelines = command.Skip(1).SkipLast(1).Select(host.LoadTimeline).ToArray();
					foreach (var (timeline, (result, error)) in host.LoadDay(timelines, DateTime.Parse(command[^1], CultureInfo.InvariantCulture)))
					{
						if (error != null)
							Console.WriteLine($"{timeline.DisplayName} failed: {error.GetType().Name}: {error.Message}");
						// A timeline that reported an error can still print activities when its
						// result isn't null.
						foreach (var activity in result?.Activities ?? Array.Empty<Activity>())
							Print(activity);
					}
					return 0;
				// Needs exactly a file and two dates; a fifth word falls to the default branch.
				case "search" when command.Length == 4:
					foreach (var activity in host.Search(host.LoadTimeline(command[1]), DateTime.Parse(command[2], CultureInfo.InvariantCulture), DateTime.Parse(command[3], CultureInfo.InvariantCulture)))
						Print(activity);
					return 0;
				default:
					Console.Error.WriteLine($"unknown command or missing arguments: {string.Join(' ', command)}");
					return 2;
			}
		}

		private static void Print(Activity activity)
		{
			// A null group leaves the first tab-separated column empty.
			Console.WriteLine($"{activity.Group?.DisplayName}\t{activity.StartTime:yyyy-MM-dd HH:mm}\t{activity.EndTime:yyyy-MM-dd HH:mm}\t{activity.DisplayName}");
		}
	}
}
