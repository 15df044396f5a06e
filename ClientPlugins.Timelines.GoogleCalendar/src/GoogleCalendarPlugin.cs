/*
 * Registers the Google Calendar timeline and source type with the host during construction. The
 * constructor builds a multi-instance timeline type and registers factories for
 * GoogleCalendarTimeline objects and plain Activity entities. It then hooks the day view loader,
 * activity fetcher and add-timeline wizard factory under the timeline type name, and finally
 * registers the source type with its help topic.
 */
using System;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar;

[Plugin]
public class GoogleCalendarPlugin
{
    /// <summary>
    /// Source and timeline types share one string, and every registration in the constructor is
    /// keyed by TimelineTypeName.
    /// </summary>
    public const string SourceTypeName = "ManicTime/GoogleCalendar";
    public const string TimelineTypeName = "ManicTime/GoogleCalendar";

    private const string googleCalendarNameKey = "ManicTime.Plugin.GoogleCalendar.Name";

    public GoogleCalendarPlugin(
        ITranslator translator,
        ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry,
        PluginContext pluginContext,
        GoogleCalendarDayViewLoader loader,
        Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel,
        GoogleCalendarActivityFetcher googleCalendarActivityFetcher)
    {
        // Multiple instances are allowed, so each account or set of calendars is its own timeline.
        var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(googleCalendarNameKey))
            .WithAllowMultipleInstances(true);

        // The same translation key is passed for both name arguments, and the display name is
        // taken from the timeline type's default display name.
        timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
            () => new GoogleCalendarTimeline(timelineType, googleCalendarNameKey, googleCalendarNameKey,
                a => a.TimelineType.GetDefaultDisplayName()));
        timelineTypeRegistry.RegisterTimeline(timelineType);
        // Activities belong to one group per calendar, so they are plain activities.
        timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new Activity());

        sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, loader);
        sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, googleCalendarActivityFetcher);
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, createAddGoogleCalendarTimelineViewModel);
        sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(googleCalendarNameKey), 1)
            .WithHelpTopic(WebTopics.HelpAddGoogleTimeline));
    }
}
