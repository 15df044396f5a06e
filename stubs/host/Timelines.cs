// Stand-in for the host's timeline model: timeline types, timelines with their properties, activities, groups and folders.
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Plugins.Groups
{
	public class Group
	{
		public int Color { get; set; }
		public string DisplayKey { get; set; }
		public string DisplayName { get; set; }
		public string SourceId { get; set; }
	}
}

namespace Finkit.ManicTime.Plugins.Activities
{
	public class Activity
	{
		public string SourceId { get; set; }
		public string DisplayName { get; set; }
		public string AdditionalData { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		public bool IsActive { get; set; } = true;
		public Groups.Group Group { get; set; }
	}
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
	/// <summary>
	/// An activity of a timeline whose activities all belong to one group.
	/// </summary>
	public class SingleGroupActivity : Activity
	{
	}
}

namespace Finkit.ManicTime.Plugins.Folders
{
	public class Folder
	{
		public string DisplayName { get; set; }
	}
}

namespace Finkit.ManicTime.Plugins.Timelines
{
	public class TimelineType
	{
		private readonly Func<string> _getDefaultDisplayName;

		public TimelineType(PluginSpec spec, string typeName, Func<string> getDefaultDisplayName)
		{
			Spec = spec;
			TypeName = typeName;
			_getDefaultDisplayName = getDefaultDisplayName;
		}

		public PluginSpec Spec { get; }

		public string TypeName { get; }

		public bool AllowMultipleInstances { get; private set; }

		public TimelineType WithAllowMultipleInstances(bool allowMultipleInstances)
		{
			AllowMultipleInstances = allowMultipleInstances;
			return this;
		}

		public string GetDefaultDisplayName() => _getDefaultDisplayName();
	}

	/// <summary>
	/// One timeline as the host keeps it: its type, its settings and its plug-in properties by name.
	/// </summary>
	public class Timeline
	{
		private readonly Func<Timeline, string> _getDefaultDisplayName;
		private string _displayName;

		public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
		{
			TimelineType = timelineType;
			TypeName = typeName;
			GenericTypeName = genericTypeName;
			_getDefaultDisplayName = getDefaultDisplayName;
		}

		public TimelineType TimelineType { get; }
		public string TypeName { get; }
		public string GenericTypeName { get; }
		public Dictionary<string, object> Properties { get; } = new();
		public string TimelineKey { get; set; }
		public string SourceTypeName { get; set; }
		public string SourceAddress { get; set; }
		public TimeSpan UpdateInterval { get; set; }
		public object Timestamp { get; set; }

		public string DisplayName
		{
			get => _displayName ?? _getDefaultDisplayName?.Invoke(this);
			set => _displayName = value;
		}

		/// <summary>
		/// A property kept as JSON (as read from a stored timeline) is converted to the type asked for.
		/// </summary>
		protected T GetPropertyValueOrDefault<T>(string name)
		{
			if (!Properties.TryGetValue(name, out var value) || value == null)
				return default;
			return value is JToken token ? token.ToObject<T>() : (T)value;
		}
	}

	public interface ITimelineTypeRegistry
	{
		void RegisterTimeline(TimelineType timelineType);
		void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline);
		void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> createActivity);
	}
}
