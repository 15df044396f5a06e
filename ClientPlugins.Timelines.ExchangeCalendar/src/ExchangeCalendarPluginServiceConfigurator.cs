/*
 * Registers the plugin's services with the dependency injection container. Authentication, the
 * calendar service, credentials, the day view loader and the activity fetcher are each one shared
 * instance. The add-timeline view model is transient, so each resolution yields a fresh one.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Microsoft.Extensions.DependencyInjection;
using ManicTime;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarPluginServiceConfigurator: IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<Office365Authentication>();
            services.AddSingleton<Office365CalendarService>();
            services.AddTransient<AddExchangeCalendarSourceTimelineViewModel>();
            services.AddSingleton<ExchangeCalendarDayViewLoader>();
            services.AddSingleton<ExchangeCalendarActivityFetcher>();
            services.AddSingleton<Office365Credentials>();
        }
    }
}
