/*
 * Gives each API version a plugin class that passes its own version's PluginContext.Shutdown to
 * TestPlugin. Tests then tell through a ShutdownSignal whether that context was initialized. The
 * licence attributes carry distinct module ids, and some classes carry a second version's
 * attribute to test which one wins. TestServices answers each version's integration service with
 * that version's name, so the configuration directory shows which service answered.
 */
using System;
using System.Globalization;
using Brarovo.Front.Api.Stubs;

namespace Brarovo.Front.Api.Host.Tests
{
	// A test plugin asks its version's PluginContext to shut down when it is created and when it is disposed.
	public abstract class TestPlugin : IDisposable
	{
		private readonly Action shutdown;

		protected TestPlugin(Action shutdown)
		{
			this.shutdown = shutdown;
			// Called in the constructor, so a context whose shutdown action was never set makes
			// creation itself throw a NullReferenceException.
			shutdown();
		}

		public void Dispose() => shutdown();
	}

	[V5.Attributes.PluginLicenseModuleId(5)]
	public sealed class V5Plugin : TestPlugin, V5.IFrontPlugin { public V5Plugin() : base(V5.PluginContext.Shutdown) { } }

	[V6.Attributes.PluginLicenseModuleId(6)]
	public sealed class V6Plugin : TestPlugin, V6.IFrontPlugin { public V6Plugin() : base(V6.PluginContext.Shutdown) { } }

	[V7.Attributes.PluginLicenseModuleId(7)]
	public sealed class V7Plugin : TestPlugin, V7.IFrontPlugin { public V7Plugin() : base(V7.PluginContext.Shutdown) { } }

	/// <summary>
	/// It has no attribute, so the tests expect a null module id.
	/// </summary>
	public sealed class V7Preview7Plugin : TestPlugin, V7Preview7.IFrontPlugin { public V7Preview7Plugin() : base(V7Preview7.PluginContext.Shutdown) { } }

	/// <summary>
	/// It also carries V6's attribute, and the tests expect 8, the id from its own version.
	/// </summary>
	[V6.Attributes.PluginLicenseModuleId(6), V8.Attributes.PluginLicenseModuleId(8)]
	public sealed class V8Plugin : TestPlugin, V8.IFrontPlugin { public V8Plugin() : base(V8.PluginContext.Shutdown) { } }

	[V8Preview1.Attributes.PluginLicenseModuleId(81)]
	public sealed class V8Preview1Plugin : TestPlugin, V8Preview1.IFrontPlugin { public V8Preview1Plugin() : base(V8Preview1.PluginContext.Shutdown) { } }

	/// <summary>
	/// V5's attribute sits on a V7 plugin, and the tests expect module id 5 and V5's directory.
	/// </summary>
	[V5.Attributes.PluginLicenseModuleId(5), V7.Attributes.PluginLicenseModuleId(7)]
	public sealed class V5AttributedV7Plugin : TestPlugin, V7.IFrontPlugin { public V5AttributedV7Plugin() : base(V7.PluginContext.Shutdown) { } }

	// The front's services, each integration service naming its version as the directory; V5's answers only when asked to.
	public sealed class TestServices : FrontServices, IServiceProvider, V5.IPluginIntegrationService, V6.IPluginIntegrationService,
		V7.IPluginIntegrationService, V7Preview7.IPluginIntegrationService, V8.IPluginIntegrationService, V8Preview1.IPluginIntegrationService
	{
		/// <summary>
		/// When false, GetService returns null for V5's integration service, so the directory has
		/// to come from the plugin's own version.
		/// </summary>
		public bool AnswersV5 = true;

		/// <summary>
		/// The base directory is null because the explicit methods below give each version's
		/// answer. de-DE and fr-FR are the cultures a V7-or-later plugin is expected to take.
		/// </summary>
		public TestServices() : base(null, new CultureInfo("de-DE"), new CultureInfo("fr-FR"))
		{
		}

		/// <summary>
		/// Re-implementing the interface routes calls made through IServiceProvider, as remote
		/// callers make them, via this filter. Every other type goes to FrontServices.GetService.
		/// </summary>
		object IServiceProvider.GetService(Type serviceType) =>
			AnswersV5 || serviceType != typeof(V5.IPluginIntegrationService) ? GetService(serviceType) : null;

		/// <summary>
		/// These take precedence over the base's shared method for the re-declared interfaces.
		/// </summary>
		string V5.IPluginIntegrationService.GetConfigsDirectoryPath() => "V5";
		string V6.IPluginIntegrationService.GetConfigsDirectoryPath() => "V6";
		string V7.IPluginIntegrationService.GetConfigsDirectoryPath() => "V7";
		string V7Preview7.IPluginIntegrationService.GetConfigsDirectoryPath() => "V7Preview7";
		string V8.IPluginIntegrationService.GetConfigsDirectoryPath() => "V8";
		string V8Preview1.IPluginIntegrationService.GetConfigsDirectoryPath() => "V8Preview1";
	}
}
