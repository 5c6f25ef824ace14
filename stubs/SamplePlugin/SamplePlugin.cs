// Stand-in for a plugin, which a plugin's maker writes against the API: not this project's code.
using System.Configuration;
using System.Globalization;
using Brarovo.Front.Api.V8;
using Brarovo.Front.Api.V8.Attributes;

namespace SamplePlugin
{
	[PluginLicenseModuleId(21005)]
	public sealed class SamplePlugin : IFrontPlugin
	{
		public SamplePlugin()
		{
			PluginContext.Log.InfoFormat("SamplePlugin created: culture {0}, UI culture {1}, Greeting “{2}”", CultureInfo.CurrentCulture.Name,
				CultureInfo.CurrentUICulture.Name, ConfigurationManager.AppSettings["Greeting"]);
		}

		public void Dispose()
		{
			PluginContext.Log.Info("SamplePlugin disposed");
		}
	}
}
