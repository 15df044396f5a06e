/*
 * Registers MsProjectRetriever with the dependency container as a singleton IDocumentRetreiver, so
 * one instance is shared by everything that resolves that service.
 */
using Microsoft.Extensions.DependencyInjection;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.MsProject;

public class MsProjectPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IDocumentRetreiver, MsProjectRetriever>();
    }
}
