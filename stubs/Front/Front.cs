// Stand-in for the front, the point-of-sale program that starts one host per plugin: not this project's code.
// It serves only the services that the host asks for, over .NET Remoting's IPC channel, until it is stopped.
using System;
using System.Globalization;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;

namespace Brarovo.Front.Api.Stubs
{
	internal static class Front
	{
		// Front.exe <ipc port name> <configs directory> <culture> <UI culture>
		private static void Main(string[] args)
		{
			ChannelServices.RegisterChannel(new IpcServerChannel(args[0]), false);
			RemotingServices.Marshal(new FrontServices(args[1], new CultureInfo(args[2]), new CultureInfo(args[3])), "services");
			Console.WriteLine("Front serves ipc://{0}/services", args[0]);
			Thread.Sleep(Timeout.Infinite);
		}
	}

	/// <summary>
	/// Answers every version's IPluginIntegrationService and IOperationService, null for anything else; it is its own terminal settings.
	/// </summary>
	public class FrontServices : MarshalByRefObject, IServiceProvider, V5.IPluginIntegrationService, V6.IPluginIntegrationService,
		V7.IPluginIntegrationService, V7Preview7.IPluginIntegrationService, V8.IPluginIntegrationService, V8Preview1.IPluginIntegrationService,
		V7.IOperationService, V8.IOperationService, V8Preview1.IOperationService, V7.Data.Organization.IHostTerminalSettings,
		V8.Data.Organization.IHostTerminalSettings, V8Preview1.Data.Organization.IHostTerminalSettings
	{
		private readonly string configsDirectory;

		public FrontServices(string configsDirectory, CultureInfo culture, CultureInfo uiCulture)
		{
			this.configsDirectory = configsDirectory;
			Culture = culture;
			UICulture = uiCulture;
		}

		public CultureInfo Culture { get; }

		public CultureInfo UICulture { get; }

		public object GetService(Type serviceType)
		{
			return serviceType.IsInterface && serviceType.Name.EndsWith("Service") && serviceType.IsInstanceOfType(this) ? this : null;
		}

		public string GetConfigsDirectoryPath()
		{
			return configsDirectory;
		}

		V7.Data.Organization.IHostTerminalSettings V7.IOperationService.GetHostTerminalSettings() => this;

		V8.Data.Organization.IHostTerminalSettings V8.IOperationService.GetHostTerminalSettings() => this;

		V8Preview1.Data.Organization.IHostTerminalSettings V8Preview1.IOperationService.GetHostTerminalSettings() => this;

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
