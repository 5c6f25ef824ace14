using System;

namespace Brarovo.Front.Api
{
	public interface ILog
	{
		void Info(string message);
		void InfoFormat(string format, params object[] args);
		void Error(string message);
		void Error(string message, Exception exception);
	}

	/// <summary>
	/// What every version's PluginContext holds: the front's services, the log and the way to ask the host to shut down.
	/// Each version's PluginContext closes it on itself, so each keeps its own values.
	/// </summary>
	public abstract class PluginContextBase<TContext> where TContext : PluginContextBase<TContext>
	{
		private static Action shutdown;

		protected static IServiceProvider Services { get; private set; }

		public static ILog Log { get; private set; }

		public static void Initialize(IServiceProvider services, Action shutdown, ILog log)
		{
			Services = services;
			PluginContextBase<TContext>.shutdown = shutdown;
			Log = log;
		}

		public static void Shutdown()
		{
			shutdown();
		}
	}

	/// <summary>
	/// Base of every version's PluginLicenseModuleIdAttribute: the licence module that the plugin needs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public abstract class PluginLicenseModuleIdAttributeBase : Attribute
	{
		protected PluginLicenseModuleIdAttributeBase(int moduleId)
		{
			ModuleId = moduleId;
		}

		public int ModuleId { get; }
	}
}

namespace Brarovo.Front.Api.Ipc
{
	/// <summary>
	/// The host's signal that the plugin asks to shut down.
	/// </summary>
	public interface IShutdownSignal
	{
		void Shutdown();
	}
}

namespace Brarovo.Front.Api.RemotingHelpers
{
	/// <summary>
	/// Base of the objects that a plugin hands to the front; the host sets how they are disconnected.
	/// </summary>
	public abstract class DisconnectableMarshalByRefObject : MarshalByRefObject
	{
		public static Func<MarshalByRefObject, bool> Disconnect { get; set; }
	}
}
