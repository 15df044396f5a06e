/*
 * Loads the listed plug-in assemblies and lets every IServiceConfigurator in them add services to
 * one shared collection. It then builds a single provider, and only after that constructs the
 * [Plugin]-attributed classes, so a plug-in's constructor can ask for services that any assembly
 * registered. The TypeRegistry and the timeline factory are registered before any configurator
 * runs. After construction, FindDocuments, LoadTimeline, LoadDay and Search read from that
 * provider and from Registry. Dispose releases the created plug-ins before the provider.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Example
{
	/// <summary>
	/// Does the host's part: registers each plug-in's services, then creates its [Plugin] classes.
	/// </summary>
	public sealed class PluginHost : IDisposable
	{
		/// <summary>
		/// These are handed to Assembly.Load, so they are assembly names rather than file paths; a
		/// name that can't be loaded makes the constructor throw. Their order is the order in which
		/// configurators run and plug-ins are created.
		/// </summary>
		public static readonly string[] PluginAssemblies =
		{
			"Plugins.BluebeamRevu",
			"Plugins.AutoDeskInventor",
			"Plugins.MsProject",
			"Plugins.CustomTitle",
			"ClientPlugins.Timelines.ExchangeCalendar",
			"ClientPlugins.Timelines.GoogleCalendar",
			"ClientPlugins.Timelines.OutlookCalendar",
		};

		/// <summary>
		/// Built once, after every configurator has run; nothing added to the collection afterwards
		/// is seen.
		/// </summary>
		private readonly ServiceProvider _provider;
		private readonly List<object> _plugins = new();

		public PluginHost(IDictionary<string, string> settings)
		{
			// Without a DataDir setting, "data" is resolved against the current directory, so a
			// current directory of C:\work gives C:\work\data. Writing the full path back into
			// Settings means plug-ins reading DataDir get the same absolute path.
			var dataDir = Path.GetFullPath(settings.TryGetValue("DataDir", out var dir) ? dir : "data");
			Settings = new GlobalAppSettings(settings);
			Settings.Set("DataDir", dataDir);
			var services = new ServiceCollection();
			services.AddSingleton(Settings);
			services.AddSingleton<ISourceTypeRegistry>(Registry);
			services.AddSingleton<ITimelineTypeRegistry>(Registry);
			// One instance is registered under both interfaces, so ITimelineFactory and
			// ITimelineEntityFactory resolve to the same object.
			var timelineFactory = new TimelineFactory(Registry);
			services.AddSingleton<ITimelineFactory>(timelineFactory);
			services.AddSingleton<ITimelineEntityFactory>(timelineFactory);
			services.AddSingleton<ITranslator, Translator>();
			services.AddSingleton<TimelinesMessageClient>();
			services.AddSingleton<IPE, PlainPasswords>();
			// Each assembly's types and context are kept here so plug-ins can be created in a
			// second pass, after the provider exists.
			var plugins = new List<(Type[] Types, PluginContext Context)>();
			foreach (var assembly in PluginAssemblies.Select(Assembly.Load))
			{
				var name = assembly.GetName().Name!;
				// For Plugins.CustomTitle with DataDir C:\work\data, the content directory is
				// C:\work\data\Plugins\Plugins.CustomTitle\Content; CreateDirectory does nothing
				// when it already exists.
				var context = new PluginContext(name, Path.GetDirectoryName(assembly.Location)!, Path.Combine(dataDir, "Plugins", name, "Content"));
				Directory.CreateDirectory(context.ContentDir);
				var types = LoadableTypes(assembly);
				plugins.Add((types, context));
				foreach (var type in types.Where(x => typeof(IServiceConfigurator).IsAssignableFrom(x) && !x.IsAbstract))
				{
					// A constructor taking PluginContext is preferred; otherwise Activator needs a
					// parameterless constructor and throws without one.
					var configurator = type.GetConstructor(new[] { typeof(PluginContext) }) is { } withContext
						? withContext.Invoke(new object[] { context })
						: Activator.CreateInstance(type);
					((IServiceConfigurator)configurator!).ConfigureServices(services);
				}
			}
			_provider = services.BuildServiceProvider();
			// Plug-ins are created assembly by assembly, in PluginAssemblies order.
			foreach (var (types, context) in plugins)
				foreach (var type in types.Where(x => x.GetCustomAttribute<PluginAttribute>() != null))
					_plugins.Add(CreatePlugin(type, context));
		}

		public GlobalAppSettings Settings { get; }

		public TypeRegistry Registry { get; } = new();

		/// <summary>
		/// Every registered document retriever, in the order the tracker calls them.
		/// </summary>
		public IEnumerable<IDocumentRetreiver> DocumentRetrievers =>
			_provider.GetServices<IDocumentRetreiver>().OrderBy(x => x.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);

		/// <summary>
		/// Asks every retriever for the window's document; a retriever's exception is its answer.
		/// </summary>
		public IEnumerable<(string Retriever, DocumentInfo? Document, Exception? Error)> FindDocuments(ApplicationInfo application)
		{
			// The retrievers are resolved from the provider on each enumeration. A retriever
			// without the attribute sorts as call order 0, and because OrderBy is stable, equal
			// orders keep registration order.
			foreach (var retriever in DocumentRetrievers)
			{
				DocumentInfo? document = null;
				Exception? error = null;
				// The method is an iterator, so no retriever runs until the result is enumerated.
				// A retriever that throws doesn't stop the rest; its exception is yielded with a
				// null document.
				try
				{
					document = retriever.GetDocument(application);
				}
				catch (Exception ex)
				{
					error = ex;
				}
				yield return (retriever.GetType().Name, document, error);
			}
		}

		/// <summary>
		/// A timeline file is JSON: the timeline's type name, its key and its properties, as the host keeps them.
		/// </summary>
		public Timeline LoadTimeline(string file)
		{
			// With DateParseHandling.None, date-like strings stay strings, so a property such as
			// "2020-01-01T00:00:00" reaches the timeline as written instead of as a DateTime.
			var json = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(file), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })!;
			var typeName = (string)json["type"]!;
			// The same type name is passed as both the timeline type and the source type.
			var timeline = _provider.GetRequiredService<ITimelineFactory>().Create(typeName, typeName);
			timeline.TimelineKey = (string?)json["key"];
			foreach (var property in (JObject?)json["properties"] ?? new JObject())
				timeline.Properties[property.Key] = property.Value!.Type == JTokenType.String ? (string)property.Value! : property.Value!;
			return timeline;
		}

		/// <summary>
		/// Asks the day-view loader of each timeline's type for one day, and waits for every timeline's answer.
		/// </summary>
		public Dictionary<Timeline, (DayViewLoadResult? Result, Exception? Error)> LoadDay(IEnumerable<Timeline> timelines, DateTime date)
		{
			// The shift is added to both ends: with a 4-hour shift, the day runs from 04:00 to
			// 04:00 of the next day.
			var shift = Settings.DayStartShift.Shift;
			// Concurrent because loaders may call back on other threads.
			var answers = new ConcurrentDictionary<Timeline, (DayViewLoadResult?, Exception?)>();
			var all = timelines.ToArray();
			// One signal is needed per timeline. With no timelines the count is zero, so the event
			// is already set and an empty dictionary comes back at once.
			using var done = new CountdownEvent(all.Length);
			foreach (var sameType in all.GroupBy(x => x.TimelineType.TypeName))
			{
				// Each type gets one BeginLoad call, with every timeline's state passed as null. A
				// timeline given twice makes ToDictionary throw ArgumentException.
				Registry.DayViewLoaders[sameType.Key].BeginLoad(sameType.ToDictionary(x => x, x => (object)null!), date.Date + shift, date.Date.AddDays(1) + shift, (results, error) =>
				{
					// TryAdd keeps only the first answer per timeline, so a repeated callback
					// can't signal twice. A second signal could take the count below zero, and
					// CountdownEvent throws on that. The callback's error is recorded for every
					// timeline in that callback.
					foreach (var (timeline, result) in results)
						if (answers.TryAdd(timeline, (result, error)))
							done.Signal();
				});
			}
			// Waits at most two minutes for all timelines together, not per loader.
			if (!done.Wait(TimeSpan.FromMinutes(2)))
				throw new TimeoutException("The day-view loaders did not answer for every timeline.");
			return new Dictionary<Timeline, (DayViewLoadResult?, Exception?)>(answers);
		}

		/// <summary>
		/// The registered activity fetcher's activities of a timeline from one day to another.
		/// </summary>
		public IEnumerable<Activity> Search(Timeline timeline, DateTime from, DateTime to)
		{
			// Both bounds pass through DateTimeHelper.FromUnshiftedDateTime before reaching the
			// fetcher, and its sequence is returned as it comes.
			return Registry.ActivityFetchers[timeline.TimelineType.TypeName]
				.Enumerate(timeline, DateTimeHelper.FromUnshiftedDateTime(from), DateTimeHelper.FromUnshiftedDateTime(to), null!, false);
		}

		/// <summary>
		/// Types that fail to load appear as null entries in ReflectionTypeLoadException.Types;
		/// dropping them still lets the loadable configurators and plug-ins run.
		/// </summary>
		private static Type[] LoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				// Views need the Windows desktop runtime, which this OS lacks; the other types load.
				return ex.Types.Where(x => x != null).ToArray()!;
			}
		}

		private object CreatePlugin(Type type, PluginContext context)
		{
			// Single throws when a plug-in type has no public constructor or has more than one.
			var constructor = type.GetConstructors().Single();
			var arguments = constructor.GetParameters().Select(parameter =>
			{
				var parameterType = parameter.ParameterType;
				// Arguments are filled as follows: PluginContext gets this assembly's context,
				// Func<T> gets a factory, and anything else must be registered or
				// GetRequiredService throws InvalidOperationException.
				if (parameterType == typeof(PluginContext))
					return context;
				// CreateFactory is generic, and T is known only at run time, so it is closed over
				// the parameter's type argument by reflection.
				if (parameterType.IsGenericType && parameterType.GetGenericTypeDefinition() == typeof(Func<>))
					return typeof(PluginHost).GetMethod(nameof(CreateFactory), BindingFlags.NonPublic | BindingFlags.Instance)!
						.MakeGenericMethod(parameterType.GetGenericArguments()).Invoke(this, null);
				return _provider.GetRequiredService(parameterType);
			}).ToArray();
			return constructor.Invoke(arguments);
		}

		private Func<T> CreateFactory<T>() where T : notnull
		{
			// Each call returns the registered T if there is one; otherwise it constructs a new T,
			// taking its constructor arguments from the provider.
			return () => ActivatorUtilities.GetServiceOrCreateInstance<T>(_provider);
		}

		public void Dispose()
		{
			// Plug-ins are disposed first, while the services they hold are still alive; then the
			// provider disposes the disposable services it created.
			foreach (var plugin in _plugins.OfType<IDisposable>())
				plugin.Dispose();
			_provider.Dispose();
		}
	}
}
