// Stand-in for the host's registries of timeline and source types, and the factories that create through them.
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Views.DayView
{
	public interface IDayViewLoader
	{
		/// <summary>
		/// Loads the activities of the given timelines between the two times and reports them through onLoadComplete.
		/// </summary>
		void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
			Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
	}

	public class DayViewLoadResult
	{
		public DayViewLoadResult(Activity[] activities, Folder[] folders, object timestamp)
		{
			Activities = activities;
			Folders = folders;
			Timestamp = timestamp;
		}

		public Activity[] Activities { get; }
		public Folder[] Folders { get; }
		public object Timestamp { get; }
	}
}

namespace Finkit.ManicTime.Client.Plugins
{
	public interface IActivityFetcher
	{
		/// <summary>
		/// The timeline's activities from day startDate to day endDate (day numbers).
		/// </summary>
		IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
	}
}

namespace Finkit.ManicTime.Plugins
{
	public class SourceType
	{
		private readonly Func<string> _getTitle;
		private Func<string> _getDescription;

		public SourceType(string name, Func<string> getTitle, int order)
		{
			Name = name;
			_getTitle = getTitle;
			Order = order;
		}

		public string Name { get; }
		public int Order { get; }
		public string HelpTopic { get; private set; }
		public string Icon32Path { get; private set; }
		public string Title => _getTitle();
		public string Description => _getDescription?.Invoke();

		public SourceType WithHelpTopic(string helpTopic)
		{
			HelpTopic = helpTopic;
			return this;
		}

		public SourceType WithIcon32Path(string icon32Path)
		{
			Icon32Path = icon32Path;
			return this;
		}

		public SourceType WithGetDescription(Func<string> getDescription)
		{
			_getDescription = getDescription;
			return this;
		}
	}

	public interface ISourceTypeRegistry
	{
		void RegisterDayViewLoader(string timelineTypeName, IDayViewLoader loader);
		void RegisterActivityFetcher(string timelineTypeName, IActivityFetcher fetcher);
		void RegisterAddTimelineViewModelFactory(string timelineTypeName, Func<object> createViewModel);
		void RegisterSourceType(SourceType sourceType);
	}

	public interface ITimelineEntityFactory
	{
		T Create<T>(Timeline timeline) where T : class;
	}

	/// <summary>
	/// Keeps what the plug-ins register, by timeline type name.
	/// </summary>
	public class TypeRegistry : ISourceTypeRegistry, ITimelineTypeRegistry
	{
		public Dictionary<string, TimelineType> TimelineTypes { get; } = new();
		public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new();
		public Dictionary<string, Func<Activity>> EntityFactories { get; } = new();
		public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
		public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();
		public Dictionary<string, Func<object>> AddTimelineViewModelFactories { get; } = new();
		public Dictionary<string, SourceType> SourceTypes { get; } = new();

		public void RegisterTimeline(TimelineType timelineType) => TimelineTypes.Add(timelineType.TypeName, timelineType);
		public void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline) => TimelineFactories.Add(timelineTypeName, createTimeline);
		public void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> createActivity) => EntityFactories.Add(timelineTypeName, createActivity);
		public void RegisterDayViewLoader(string timelineTypeName, IDayViewLoader loader) => DayViewLoaders.Add(timelineTypeName, loader);
		public void RegisterActivityFetcher(string timelineTypeName, IActivityFetcher fetcher) => ActivityFetchers.Add(timelineTypeName, fetcher);
		public void RegisterAddTimelineViewModelFactory(string timelineTypeName, Func<object> createViewModel) => AddTimelineViewModelFactories.Add(timelineTypeName, createViewModel);
		public void RegisterSourceType(SourceType sourceType) => SourceTypes.Add(sourceType.Name, sourceType);
	}

	/// <summary>
	/// Creates timelines and their entities through the registered factories.
	/// </summary>
	public class TimelineFactory : Common.ITimelineFactory, ITimelineEntityFactory
	{
		private readonly TypeRegistry _registry;

		public TimelineFactory(TypeRegistry registry)
		{
			_registry = registry;
		}

		public Timeline Create(string timelineTypeName, string sourceTypeName)
		{
			if (!_registry.TimelineFactories.TryGetValue(timelineTypeName, out var createTimeline))
				throw new ArgumentException("No timeline type registered as " + timelineTypeName);
			var timeline = createTimeline();
			timeline.SourceTypeName = sourceTypeName;
			return timeline;
		}

		public T Create<T>(Timeline timeline) where T : class
		{
			if (typeof(T) == typeof(Activity) && _registry.EntityFactories.TryGetValue(timeline.TimelineType.TypeName, out var createActivity))
				return (T)(object)createActivity();
			if (typeof(T) == typeof(Activity) || typeof(T) == typeof(Group))
				return Activator.CreateInstance<T>();
			throw new ArgumentException("No entity of type " + typeof(T).Name);
		}
	}
}
