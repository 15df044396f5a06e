// Stand-in for the host's plug-in attribute and per-plug-in context.
using System;

namespace Finkit.ManicTime.Shared.Plugins
{
	/// <summary>
	/// Marks a class that the host creates from the container once the plug-in's services are registered.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class PluginAttribute : Attribute
	{
	}
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
	/// <summary>
	/// What the host tells one plug-in about itself: where its assembly lies and where it keeps its files.
	/// </summary>
	public class PluginContext
	{
		public PluginContext(string name, string assemblyDir, string contentDir)
		{
			AssemblyDir = assemblyDir;
			ContentDir = contentDir;
			Spec = new PluginSpec(name);
		}

		public PluginSpec Spec { get; }

		public string AssemblyDir { get; }

		public string ContentDir { get; }
	}
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
	/// <summary>
	/// Names the plug-in that registers a type.
	/// </summary>
	public class PluginSpec
	{
		public PluginSpec(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}
