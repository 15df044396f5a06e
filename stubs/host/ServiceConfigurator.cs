// Stand-in for the host's plug-in service registration entry point.
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime
{
	/// <summary>
	/// Created by the host for each plug-in assembly; registers the plug-in's services.
	/// </summary>
	public interface IServiceConfigurator
	{
		void ConfigureServices(IServiceCollection services);
	}
}
