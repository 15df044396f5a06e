/*
 * Builds one JumpListRecentFileRetriever and one CustomTitleRetreiver that wraps it. It registers
 * these exact instances as singletons, so every consumer, including the plugin constructor, gets
 * the same objects.
 */
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using JumpList;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.CustomTitle;

public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
{
    private readonly PluginContext _pluginContext;

    public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
    {
        _pluginContext = pluginContext;
    }

    public void ConfigureServices(IServiceCollection services)
    {
        JumpListRecentFileRetriever jumpListRecentFileRetriever = new();
        var customTitleRetreiver = new CustomTitleRetreiver(_pluginContext.AssemblyDir, _pluginContext.ContentDir, jumpListRecentFileRetriever);
        services.AddSingleton(jumpListRecentFileRetriever);
        // Registered under the interface and under its concrete type; resolving either one returns
        // the same instance.
        services.AddSingleton<IDocumentRetreiver>(customTitleRetreiver);
        services.AddSingleton(customTitleRetreiver);
    }
}
