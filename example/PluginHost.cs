using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Example
{
	/// <summary>
	/// Does the host's part: registers each plug-in's services, then creates its [Plugin] classes.
	/// </summary>
	public sealed class PluginHost : IDisposable
	{
		public static readonly string[] PluginAssemblies =
		{
			"Plugins.BluebeamRevu",
			"Plugins.AutoDeskInventor",
			"Plugins.MsProject",
			"Plugins.CustomTitle",
		};

		private readonly ServiceProvider _provider;
		private readonly List<object> _plugins = new();

		public PluginHost(IDictionary<string, string> settings)
		{
			var dataDir = Path.GetFullPath(settings.TryGetValue("DataDir", out var dir) ? dir : "data");
			Settings = new GlobalAppSettings(settings);
			Settings.Set("DataDir", dataDir);
			var services = new ServiceCollection();
			services.AddSingleton(Settings);
			var contexts = new Dictionary<Assembly, PluginContext>();
			foreach (var assembly in PluginAssemblies.Select(Assembly.Load))
			{
				var name = assembly.GetName().Name!;
				var context = new PluginContext(Path.GetDirectoryName(assembly.Location)!, Path.Combine(dataDir, "Plugins", name, "Content"));
				Directory.CreateDirectory(context.ContentDir);
				contexts.Add(assembly, context);
				foreach (var type in assembly.GetTypes().Where(x => typeof(IServiceConfigurator).IsAssignableFrom(x) && !x.IsAbstract))
				{
					var configurator = type.GetConstructor(new[] { typeof(PluginContext) }) is { } withContext
						? withContext.Invoke(new object[] { context })
						: Activator.CreateInstance(type);
					((IServiceConfigurator)configurator!).ConfigureServices(services);
				}
			}
			_provider = services.BuildServiceProvider();
			foreach (var (assembly, context) in contexts)
				foreach (var type in assembly.GetTypes().Where(x => x.GetCustomAttribute<PluginAttribute>() != null))
					_plugins.Add(CreatePlugin(type, context));
		}

		public IServiceProvider Services => _provider;

		public GlobalAppSettings Settings { get; }

		/// <summary>
		/// Every registered document retriever, in the order the tracker calls them.
		/// </summary>
		public IEnumerable<IDocumentRetreiver> DocumentRetrievers =>
			_provider.GetServices<IDocumentRetreiver>().OrderBy(x => x.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);

		/// <summary>
		/// Asks every retriever for the window's document; a retriever's exception is its answer.
		/// </summary>
		public IEnumerable<(string Retriever, DocumentInfo? Document, Exception? Error)> FindDocuments(ApplicationInfo application)
		{
			foreach (var retriever in DocumentRetrievers)
			{
				DocumentInfo? document = null;
				Exception? error = null;
				try
				{
					document = retriever.GetDocument(application);
				}
				catch (Exception ex)
				{
					error = ex;
				}
				yield return (retriever.GetType().Name, document, error);
			}
		}

		private object CreatePlugin(Type type, PluginContext context)
		{
			var constructor = type.GetConstructors().Single();
			var arguments = constructor.GetParameters().Select(parameter =>
			{
				var parameterType = parameter.ParameterType;
				if (parameterType == typeof(PluginContext))
					return context;
				if (parameterType.IsGenericType && parameterType.GetGenericTypeDefinition() == typeof(Func<>))
					return typeof(PluginHost).GetMethod(nameof(CreateFactory), BindingFlags.NonPublic | BindingFlags.Instance)!
						.MakeGenericMethod(parameterType.GetGenericArguments()).Invoke(this, null);
				return _provider.GetRequiredService(parameterType);
			}).ToArray();
			return constructor.Invoke(arguments);
		}

		private Func<T> CreateFactory<T>() where T : notnull
		{
			return () => ActivatorUtilities.GetServiceOrCreateInstance<T>(_provider);
		}

		public void Dispose()
		{
			foreach (var plugin in _plugins.OfType<IDisposable>())
				plugin.Dispose();
			_provider.Dispose();
		}
	}
}
