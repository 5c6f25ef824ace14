/*
 * Gives one plugin its own application domain, creates objects inside it by type and unloads it on
 * disposal. The constructor builds the domain setup from the host setup. Assemblies are probed
 * under Plugins/<plugin name> when that folder exists beside the executing assembly, otherwise
 * under Plugins. A configuration file is attached when one exists for the plugin assembly. Create
 * only works before Dispose, because Dispose unloads the domain the instances live in.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using Brarovo.Front.Api.Host.Logging;

namespace Brarovo.Front.Api.Host
{
	/// <summary>
	/// Plugin's application domain.
	/// </summary>
	internal sealed partial class PluginDomain : IDisposable
	{
		/// <summary>
		/// CreateInstance with public instance binding lets Create pick a public constructor whose
		/// parameters match the supplied args.
		/// </summary>
		private const BindingFlags ConstructorBindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.CreateInstance;

		private readonly AppDomain domain;
		private readonly SerializableLog log;

		public PluginDomain(HostSetup setup, SerializableLog log)
		{
			if (setup == null)
				throw new ArgumentNullException("setup");
			if (log == null)
				throw new ArgumentNullException("log");

			this.log = log;
			// The new domain reuses the current domain's evidence, so it gets the same security
			// evidence as the host.
			domain = AppDomain.CreateDomain(setup.PluginName, AppDomain.CurrentDomain.Evidence, CreateDomainSetup(setup));
			log.InfoFormat("Created plugin domain “{0}” using “{1}”", setup.PluginName, domain.SetupInformation.ConfigurationFile);
		}

		public void Dispose()
		{
			log.Info("Unloading plugin domain...");
			try
			{
				// Unload failures are logged and not rethrown, so Dispose never throws because of
				// them.
				AppDomain.Unload(domain);
			}
			catch (CannotUnloadAppDomainException e)
			{
				log.Error(e.Message);
			}
			catch (Exception e)
			{
				log.Error("Couldn't unload plugin domain", e);
			}
		}

		public T Create<T>(params object[] args) where T : MarshalByRefObject
		{
			// The proxy can be cast to T because T derives from MarshalByRefObject, so calls on it
			// cross into the plugin domain.
			return (T)
				domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName, false, ConstructorBindingFlags, null, args, null, null);
		}

		private AppDomainSetup CreateDomainSetup(HostSetup hostSetup)
		{
			if (hostSetup == null)
				throw new ArgumentNullException("hostSetup");

			string probingPath = Path.Combine("Plugins", hostSetup.PluginName);
			// Example: for plugin "Foo", the check is on <assembly dir>\Plugins\Foo; if that is
			// missing, the shared Plugins folder is probed instead.
			if (!Directory.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", probingPath)))
				probingPath = "Plugins"; // backward compatibility with everything-in-one-folder deployment

// ReSharper disable AssignNullToNotNullAttribute
			var domainSetup = new AppDomainSetup
								{
									PrivateBinPath = probingPath + ";",
									PrivateBinPathProbe = string.Empty
								};
// ReSharper restore AssignNullToNotNullAttribute

			var configuration = ConfigurationManager.OpenExeConfiguration(hostSetup.AssemblyPath);
			// OpenExeConfiguration looks for "<assembly path>.config"; when that file is absent,
			// ConfigurationFile is left unset.
			if (configuration.HasFile)
				domainSetup.ConfigurationFile = configuration.FilePath;

			return domainSetup;
		}
	}
}
