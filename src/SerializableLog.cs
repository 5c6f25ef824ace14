using System;

namespace Brarovo.Front.Api.Host.Logging
{
	/// <summary>
	/// Writes each line to the console with its level. Serializable, so that the copy handed into the plugin domain writes there too.
	/// </summary>
	[Serializable]
	internal sealed class SerializableLog : ILog
	{
		public void Info(string message) => Write("INFO", message);

		public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args));

		public void Error(string message) => Write("ERROR", message);

		public void Error(string message, Exception exception) => Write("ERROR", message + ": " + exception);

		private static void Write(string level, string message) => Console.WriteLine("{0} {1}", level, message);
	}
}
