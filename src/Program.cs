/*
 * Runs one plugin in its own domain until a shutdown is asked for, either by the plugin through
 * the signal handed to its loader or by a line or the end of standard input, then stops the plugin
 * and disposes its domain.
 */
using System;
using System.Threading;
using Brarovo.Front.Api.Host.Logging;
using Brarovo.Front.Api.Ipc;

namespace Brarovo.Front.Api.Host
{
	/// <summary>
	/// The host process that the front starts for each plugin.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.Error.WriteLine("Usage: Brarovo.Front.Api.Host.exe <pluginName> <pluginAssemblyPath> <front services url>");
				return 2;
			}

			var setup = new HostSetup { PluginName = args[0], AssemblyPath = args[1] };
			var log = new SerializableLog();
			var shutdownSignal = new ShutdownSignal();
			using (var domain = new PluginDomain(setup, log))
			{
				var loader = domain.Create<PluginLoader>(log);
				if (!loader.Start(setup, args[2], shutdownSignal))
					return 1;

				// The thread is a background one, so the process can still end when the plugin
				// asks first while this thread is blocked reading.
				new Thread(() =>
				{
					Console.In.ReadLine();
					shutdownSignal.Shutdown();
				}) { IsBackground = true }.Start();
				shutdownSignal.Requested.WaitOne();
				loader.Stop();
			}
			return 0;
		}
	}

	/// <summary>
	/// Set when the plugin asks the host to shut down.
	/// </summary>
	internal sealed class ShutdownSignal : MarshalByRefObject, IShutdownSignal
	{
		public readonly ManualResetEvent Requested = new ManualResetEvent(false);

		public void Shutdown()
		{
			Requested.Set();
		}

		/// <summary>
		/// A null lease keeps the signal's proxy in the plugin domain valid for the whole life of
		/// the host.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
