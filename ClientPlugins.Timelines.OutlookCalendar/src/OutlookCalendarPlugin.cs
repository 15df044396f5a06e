/*
 * Registers the Outlook calendar timeline with the host, doing all its work in the constructor. It
 * builds one timeline type that permits several instances. It then registers a timeline factory,
 * the type itself and an activity entity factory, followed by the day view loader, activity
 * fetcher, add-timeline wizard factory and source type, all keyed by the same type name. The
 * loader and fetcher arrive as dependencies, while the wizard view model is created on demand
 * through the injected factory.
 */
using System;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.OutlookCalendar {
	[Plugin]
	public class OutlookCalendarPlugin {
		public const string SourceTypeName = "ManicTime/OutlookCalendar";
		/// <summary>
		/// Equal to SourceTypeName, so the source and timeline registrations share one key.
		/// </summary>
		public const string TimelineTypeName = "ManicTime/OutlookCalendar";

		/// <summary>
		/// How often a new timeline is updated unless the wizard is told otherwise.
		/// </summary>
		public const int DefaultUpdateIntervalInSeconds = 120;

		/// <summary>
		/// Translation key used for the translated display names of the timeline type and source
		/// type, and also passed as both the type name and the generic type name of each new
		/// timeline.
		/// </summary>
		private const string OutlookCalendarPluginNameKey = "ManicTime.Plugin.OutlookCalendar.Name";

		public OutlookCalendarPlugin(
			ITranslator translator,
			ITimelineTypeRegistry timelineTypeRegistry,
			ISourceTypeRegistry sourceTypeRegistry,
			PluginContext pluginContext,
			OutlookCalendarDayViewLoader loader,
			Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel,
			OutlookCalendarActivityFetcher outlookCalendarActivityFetcher) {
			// Multiple instances are allowed, so different sets of calendars can be separate timelines.
			var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(OutlookCalendarPluginNameKey))
				.WithAllowMultipleInstances(true);

			timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
				() => new OutlookCalendarTimeline(timelineType, OutlookCalendarPluginNameKey, OutlookCalendarPluginNameKey,
					a => a.TimelineType.GetDefaultDisplayName()));
			timelineTypeRegistry.RegisterTimeline(timelineType);
			// Activities are grouped by category or subject, so they are plain activities.
			timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new Activity());

			sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, loader);
			sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, outlookCalendarActivityFetcher);
			sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, createAddOutlookCalendarSourceTimelineViewModel);
			sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(OutlookCalendarPluginNameKey), 1)
				.WithHelpTopic(WebTopics.HelpAddOutlookTimeline));
		}
	}
}
