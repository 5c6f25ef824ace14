using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Brarovo.Front.Api.Host.Logging;
using Brarovo.Front.Api.Ipc;

namespace Brarovo.Front.Api.Host
{
	/// <summary>
	/// Lives in the plugin domain: connects to the front's services, initializes the plugin contexts and creates the plugin.
	/// </summary>
	internal sealed class PluginLoader : MarshalByRefObject
	{
		private readonly SerializableLog log;
		private IDisposable plugin;

		public PluginLoader(SerializableLog log)
		{
			this.log = log;
		}

		/// <summary>
		/// Creates the plugin; false when its assembly holds no plugin class or it could not be created.
		/// </summary>
		public bool Start(HostSetup setup, string servicesUrl, IShutdownSignal shutdownSignal)
		{
			try
			{
				ChannelServices.RegisterChannel(new IpcClientChannel(), false);
				var services = (IServiceProvider)Activator.GetObject(typeof(IServiceProvider), servicesUrl);
				VersionSpecificOperations.InitializePluginContextsAndCurrentVersion(services, shutdownSignal, log);

				string version = null;
				Type pluginType = Assembly.LoadFrom(setup.AssemblyPath).GetTypes()
					.FirstOrDefault(t => t.IsClass && !t.IsAbstract && (version = VersionSpecificOperations.InitializeApiVersionAndGetName(t)) != null);
				if (pluginType == null)
				{
					log.Error("No plugin class in " + setup.AssemblyPath);
					return false;
				}

				log.InfoFormat("Plugin {0}: API {1}, licence module {2}, configuration directory “{3}”", pluginType.FullName, version,
					VersionSpecificOperations.TryGetModuleId(pluginType), VersionSpecificOperations.TryGetConfigurationDirectory(services));
				VersionSpecificOperations.InitializePluginCulture();
				plugin = (IDisposable)Activator.CreateInstance(pluginType);
				return true;
			}
			catch (Exception e)
			{
				log.Error("Couldn't start plugin " + setup.PluginName, e);
				return false;
			}
		}

		public void Stop()
		{
			log.Info("Disposing plugin...");
			plugin.Dispose();
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
