/*
 * Adds the plugin's services to the container as singletons; GoogleCalendarService is built here
 * from the plugin's content directory, while the fetcher, importer and day view loader are
 * constructed by the container.
 */
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarPluginServiceConfigurator : ManicTime.IServiceConfigurator
{
    private readonly PluginContext context;

    public GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext)
    {
        context = pluginContext;
    }

    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton(new GoogleCalendarService(context.ContentDir));
        services.AddSingleton<GoogleCalendarActivityFetcher>();
        services.AddSingleton<GoogleCalendarImporter>();
        services.AddSingleton<GoogleCalendarDayViewLoader>();
    }
}
