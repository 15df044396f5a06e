/*
 * When the plugin is constructed, it registers the calendar timeline with the host. It registers
 * the timeline type itself, factories for its timelines and entities, the day view loader, the
 * activity fetcher and the add-timeline view model factory. It also registers a source type with a
 * translated name and description, a help topic and an icon. Every registration except the source
 * type is keyed by TimelineTypeName. Display names are passed as lambdas, so translation happens
 * each time they are read.
 */
using System;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Plugin]
    public class ExchangeCalendarPlugin
    {
        const string ExchangeCalendarPluginNameKey = "ManicTime.Plugin.ExchangeCalendar.Name";

        public ExchangeCalendarPlugin(
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            ExchangeCalendarDayViewLoader loader,
            Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel,
            ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher
        )
        {
            // WithAllowMultipleInstances(true) lets a user add several calendar timelines of this
            // type.
            var timelineType = new TimelineType(
                    pluginContext.Spec,
                    ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    () => translator.GetTranslation(ExchangeCalendarPluginNameKey))
                .WithAllowMultipleInstances(true);


            // Each new timeline gets the name key as both its type name and its generic type name,
            // and takes its default display name from the timeline type.
            timelineTypeRegistry.RegisterTimelineFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new ExchangeCalendarTimeline(timelineType, ExchangeCalendarPluginNameKey, ExchangeCalendarPluginNameKey,
                    a => a.TimelineType.GetDefaultDisplayName()));
            timelineTypeRegistry.RegisterTimeline(timelineType);
            // Entities on this timeline are created as SingleGroupActivity instances.
            timelineTypeRegistry.RegisterTimelineEntityFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, loader);
            sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, exchangeCalendarActivityFetcher);

            // Passed as a factory rather than an instance, so the add-timeline view model is
            // created only when asked for.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                createAddExchangeCalendarSourceTimelineViewModel);

            // The title is the plug-in's name; the description has its own key.
            sourceTypeRegistry.RegisterSourceType(new SourceType(
                ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                () => translator.GetTranslation(ExchangeCalendarPluginNameKey), 1)
                .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                .WithIcon32Path("/ClientPlugins.Timelines.ExchangeCalendar;component/Images/exchangeCalendar32.png")
                .WithGetDescription(() =>
                    translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Description")));
        }
    }
}
