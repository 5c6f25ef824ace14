using System;

namespace Brarovo.Front.Api.Host
{
	/// <summary>
	/// What the host is started with: the plugin's name and its assembly file.
	/// </summary>
	[Serializable]
	internal sealed class HostSetup
	{
		public string PluginName { get; set; }

		public string AssemblyPath { get; set; }
	}
}
