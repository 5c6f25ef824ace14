// API V8: what a plugin written against V8 implements, is handed by the host and asks the front for.
using System;
using System.Globalization;

namespace Brarovo.Front.Api.V8
{
	public interface IFrontPlugin : IDisposable
	{
	}

	public interface IPluginIntegrationService
	{
		string GetConfigsDirectoryPath();
	}

	public interface IOperationService
	{
		Data.Organization.IHostTerminalSettings GetHostTerminalSettings();
	}

	public sealed class PluginContext : PluginContextBase<PluginContext>
	{
		public static IOperationService Operations => (IOperationService)Services.GetService(typeof(IOperationService));
	}
}

namespace Brarovo.Front.Api.V8.Data.Organization
{
	public interface IHostTerminalSettings
	{
		CultureInfo Culture { get; }
		CultureInfo UICulture { get; }
	}
}

namespace Brarovo.Front.Api.V8.Attributes
{
	public sealed class PluginLicenseModuleIdAttribute : PluginLicenseModuleIdAttributeBase
	{
		public PluginLicenseModuleIdAttribute(int moduleId) : base(moduleId)
		{
		}
	}
}
