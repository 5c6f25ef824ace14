// API V5: what a plugin written against V5 implements, is handed by the host and asks the front for.
using System;

namespace Brarovo.Front.Api.V5
{
	public interface IFrontPlugin : IDisposable
	{
	}

	public interface IPluginIntegrationService
	{
		string GetConfigsDirectoryPath();
	}

	public sealed class PluginContext : PluginContextBase<PluginContext>
	{
	}
}

namespace Brarovo.Front.Api.V5.Attributes
{
	public sealed class PluginLicenseModuleIdAttribute : PluginLicenseModuleIdAttributeBase
	{
		public PluginLicenseModuleIdAttribute(int moduleId) : base(moduleId)
		{
		}
	}
}
