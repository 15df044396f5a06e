/*
 * Registers InventorRetriever as the IDocumentRetreiver implementation, as a singleton so the
 * container keeps one shared instance.
 */
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.AutoDeskInventor;

public class AutoDeskInventorPluginServiceConfigurator : IServiceConfigurator
{
	public void ConfigureServices(IServiceCollection services)
	{
		services.AddSingleton<IDocumentRetreiver, InventorRetriever>();
	}
}
