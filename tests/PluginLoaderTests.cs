/*
 * Runs PluginLoader end to end against TestServices, served on a fresh IPC port in the test's own
 * process. It runs first with this test assembly, whose plugin classes reach the shutdown signal
 * through their context, and then with the host assembly, which holds no plugin class and must be
 * refused.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Brarovo.Front.Api.Host.Logging;
using Xunit;

namespace Brarovo.Front.Api.Host.Tests
{
	public sealed class PluginLoaderTests
	{
		[Fact]
		public void LoaderCreatesThePluginWithItsContextStopDisposesItAndAnAssemblyWithoutOneIsRefused()
		{
			// A unique port name keeps repeated or parallel runs from colliding on one IPC port.
			string portName = "HostTests" + Guid.NewGuid().ToString("N");
			var channel = new IpcServerChannel(portName);
			ChannelServices.RegisterChannel(channel, false);
			RemotingServices.Marshal(new TestServices(), "services");
			try
			{
				var log = new SerializableLog();
				var signal = new ShutdownSignal();
				var plugin = new HostSetup { PluginName = "TestPlugin", AssemblyPath = typeof(TestPlugin).Assembly.Location };
				using (var domain = new PluginDomain(plugin, log))
				{
					var loader = domain.Create<PluginLoader>(log);
					Assert.True(loader.Start(plugin, "ipc://" + portName + "/services", signal));
					Assert.True(signal.Requested.WaitOne(0)); // the plugin's constructor reached the signal through its PluginContext

					// The event stays set, so without this reset the constructor's signal would
					// also satisfy the check after Stop.
					signal.Requested.Reset();
					loader.Stop();
					Assert.True(signal.Requested.WaitOne(0)); // so did its Dispose
				}

				var noPlugin = new HostSetup { PluginName = "NoPlugin", AssemblyPath = typeof(PluginDomain).Assembly.Location };
				using (var domain = new PluginDomain(noPlugin, log))
					Assert.False(domain.Create<PluginLoader>(log).Start(noPlugin, "ipc://" + portName + "/services", signal));
			}
			finally
			{
				// Unregistered in finally, so a failed assertion does not leave the channel
				// holding its port.
				ChannelServices.UnregisterChannel(channel);
			}
		}
	}
}
