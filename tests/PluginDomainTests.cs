/*
 * Checks PluginDomain against an empty .dll file written to the temp folder, with an optional
 * .config beside it. A Probe created in the domain reads the domain's friendly name, its private
 * bin path and an appSettings value from inside that domain, so each test sees the domain's own
 * setup and not the test runner's.
 */
using System;
using System.Configuration;
using System.IO;
using Brarovo.Front.Api.Host.Logging;
using Xunit;

namespace Brarovo.Front.Api.Host.Tests
{
	public sealed class PluginDomainTests
	{
		/// <summary>
		/// Marshal-by-ref, so each property runs in the domain where Create made the object and not
		/// in the test's domain.
		/// </summary>
		public sealed class Probe : MarshalByRefObject
		{
			public string DomainName => AppDomain.CurrentDomain.FriendlyName;
			public string PrivateBinPath => AppDomain.CurrentDomain.SetupInformation.PrivateBinPath;
			public string Greeting => ConfigurationManager.AppSettings["Greeting"];
		}

		private static PluginDomain CreateDomain(string pluginName, bool withConfig = false)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dll");
			// The file is empty, because these tests need only its path and, optionally, the
			// .config next to it.
			File.WriteAllText(path, "");
			if (withConfig)
				File.WriteAllText(path + ".config", "<configuration><appSettings><add key='Greeting' value='Hello' /></appSettings></configuration>");
			return new PluginDomain(new HostSetup { PluginName = pluginName, AssemblyPath = path }, new SerializableLog());
		}

		[Fact]
		public void ProbingPathIsThePluginsFolderWhenItStandsBesideTheHostElsePlugins()
		{
			// A fresh name means no Plugins folder for it exists beside the host at first, so
			// "Plugins;" is expected. Once Plugins\<name> is created there, the path becomes that
			// folder.
			string pluginName = Guid.NewGuid().ToString("N");
			using (var domain = CreateDomain(pluginName))
				Assert.Equal("Plugins;", domain.Create<Probe>().PrivateBinPath);

			var folder = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(typeof(PluginDomain).Assembly.Location), "Plugins", pluginName));
			using (var domain = CreateDomain(pluginName))
				Assert.Equal(Path.Combine("Plugins", pluginName) + ";", domain.Create<Probe>().PrivateBinPath);
			folder.Delete();
		}

		[Fact]
		public void PluginsConfigIsTheDomainsConfigurationWhenItExists()
		{
			using (var domain = CreateDomain("WithConfig", true))
				Assert.Equal("Hello", domain.Create<Probe>().Greeting);
			using (var domain = CreateDomain("WithoutConfig"))
				Assert.Null(domain.Create<Probe>().Greeting);
		}

		[Fact]
		public void CreateMakesTheObjectInsideTheDomainNamedAfterThePluginAndDisposeUnloadsIt()
		{
			Probe probe;
			using (var domain = CreateDomain("Inside"))
			{
				probe = domain.Create<Probe>();
				Assert.Equal("Inside", probe.DomainName);
			}
			// The domain was unloaded by Dispose, so any call through the probe's proxy now
			// throws.
			Assert.Throws<AppDomainUnloadedException>(() => probe.DomainName);
		}
	}
}
