/*
 * Exercises VersionSpecificOperations on the test plugin types. One theory checks, per type, the
 * version name, the licence module id and the configuration directory. The other initializes every
 * context with one log and signal, checks that each passes both on, and then checks which versions
 * set the thread's cultures from the terminal settings.
 */
using System;
using System.Globalization;
using System.Threading;
using Brarovo.Front.Api.Host.Logging;
using Xunit;

namespace Brarovo.Front.Api.Host.Tests
{
	// One class, so that its tests, which share VersionSpecificOperations' current version, never run at once.
	public sealed class VersionSpecificOperationsTests
	{
		/// <summary>
		/// The columns are the type, the expected version, the expected module id, and whether
		/// TestServices answers V5's service. With answersV5 true the directory is "V5" whatever
		/// the version. TestServices is no plugin, so it expects null for all three.
		/// </summary>
		[Theory]
		[InlineData(typeof(V5Plugin), "V5", 5, true)]
		[InlineData(typeof(V6Plugin), "V6", 6, false)]
		[InlineData(typeof(V7Plugin), "V7", 7, false)]
		[InlineData(typeof(V7Preview7Plugin), "V7Preview7", null, false)]
		[InlineData(typeof(V8Plugin), "V8", 8, false)] // the attribute of the plugin's version, not V6's
		[InlineData(typeof(V8Preview1Plugin), "V8Preview1", 81, false)]
		[InlineData(typeof(V5AttributedV7Plugin), "V7", 5, true)] // V5's attribute and service win
		[InlineData(typeof(TestServices), null, null, false)]
		public void PluginsVersionNamesItAndGivesItsModuleIdAndConfigurationDirectory(Type pluginType, string version, int? moduleId, bool answersV5)
		{
			// Called first, since the directory lookup below takes no plugin type and depends on
			// the version this call records.
			Assert.Equal(version, VersionSpecificOperations.InitializeApiVersionAndGetName(pluginType));
			Assert.Equal(moduleId, VersionSpecificOperations.TryGetModuleId(pluginType));
			Assert.Equal(answersV5 ? "V5" : version,
				VersionSpecificOperations.TryGetConfigurationDirectory(new TestServices { AnswersV5 = answersV5 }));
		}

		[Theory]
		[InlineData(typeof(V7Plugin), true)]
		[InlineData(typeof(V8Plugin), true)]
		[InlineData(typeof(V8Preview1Plugin), true)]
		[InlineData(typeof(V6Plugin), false)]
		public void EveryPluginContextHandsOnTheLogAndSignalAndFromV7OnThePluginTakesTheTerminalsCulture(Type pluginType, bool takesTerminalCulture)
		{
			var services = new TestServices();
			var log = new SerializableLog();
			var signal = new ShutdownSignal();
			VersionSpecificOperations.InitializePluginContextsAndCurrentVersion(services, signal, log);
			// Each context must return the same log and reach the same signal. Resetting before
			// each call keeps an earlier Set from passing a later check.
			foreach (var (contextLog, shutdown) in new (ILog, Action)[]
			{
				(V5.PluginContext.Log, V5.PluginContext.Shutdown), (V6.PluginContext.Log, V6.PluginContext.Shutdown),
				(V7.PluginContext.Log, V7.PluginContext.Shutdown), (V7Preview7.PluginContext.Log, V7Preview7.PluginContext.Shutdown),
				(V8.PluginContext.Log, V8.PluginContext.Shutdown), (V8Preview1.PluginContext.Log, V8Preview1.PluginContext.Shutdown)
			})
			{
				Assert.Same(log, contextLog);
				signal.Requested.Reset();
				shutdown();
				Assert.True(signal.Requested.WaitOne(0));
			}

			// Records the version that decides whether InitializePluginCulture takes the
			// terminal's cultures. V6 has no IOperationService, and its row expects the invariant
			// cultures to stay.
			VersionSpecificOperations.InitializeApiVersionAndGetName(pluginType);
			// Starting from the invariant culture makes a change visible. A V7-or-later plugin
			// should end with de-DE and fr-FR.
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
			VersionSpecificOperations.InitializePluginCulture();
			Assert.Equal(takesTerminalCulture ? services.Culture : CultureInfo.InvariantCulture, Thread.CurrentThread.CurrentCulture);
			Assert.Equal(takesTerminalCulture ? services.UICulture : CultureInfo.InvariantCulture, Thread.CurrentThread.CurrentUICulture);
			// Resets the process-wide default cultures, so no culture set during this test reaches
			// threads used by later tests.
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
		}
	}
}
