/*
 * Holds one implementation per supported plugin API version and routes version-dependent work to
 * the one matching the loaded plugin. The static constructor registers the V6, V7, V7Preview7, V8
 * and V8Preview1 implementations into a shared list. InitializeApiVersionAndGetName picks the
 * target implementation by testing which IFrontPlugin interface the plugin type implements.
 * TryGetModuleId and TryGetConfigurationDirectory ask the V5 API first and then fall back to that
 * target, while InitializePluginCulture uses only the target. Until a target is chosen, and for V5
 * plugins, those fallbacks return null or do nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brarovo.Front.Api.Host.Logging;
using Brarovo.Front.Api.Ipc;

namespace Brarovo.Front.Api.Host
{
    /// <summary>
    /// Operations, specific to the API version used by current plugin.
    /// </summary>
    internal static partial class VersionSpecificOperations
    {
        /// <summary>
        /// Created lazily by RegisterVersion because it has no initializer; registration order is
        /// the order in which plugin contexts are initialized.
        /// </summary>
        private static List<IVersionSpecificImplementation> versions;
        /// <summary>
        /// Null until InitializeApiVersionAndGetName finds a matching registered version; it stays
        /// null for V5 plugins and for types that match no version.
        /// </summary>
        private static IVersionSpecificImplementation targetApiVersion;

        /// <summary>
        /// Each flag only records that registration ran, since RegisterVersion returns true
        /// unconditionally.
        /// </summary>
        private static readonly bool RegisteredV6;
        private static readonly bool RegisteredV7;
        private static readonly bool RegisteredV7Preview7;
        private static readonly bool RegisteredV8;
        private static readonly bool RegisteredV8Preview1;

        /// <summary>
        /// Runs once before the class is first used, so versions is populated before any public
        /// method reads it.
        /// </summary>
        static VersionSpecificOperations()
        {
            RegisteredV6 = RegisterVersion<V6SpecificOperations>();
            RegisteredV7 = RegisterVersion<V7SpecificOperations>();
            RegisteredV7Preview7 = RegisterVersion<V7Preview7SpecificOperations>();
            RegisteredV8 = RegisterVersion<V8SpecificOperations>();
            RegisteredV8Preview1 = RegisterVersion<V8Preview1SpecificOperations>();
        }

        /// <summary>
        /// Creates the list on the first call, then adds a fresh instance of T; calling it twice
        /// for the same T adds two entries.
        /// </summary>
        private static bool RegisterVersion<T>() where T : IVersionSpecificImplementation, new()
        {
            if (versions == null)
                versions = new List<IVersionSpecificImplementation>();

            versions.Add(new T());
            return true;
        }

        /// <summary>
        /// Initializes plugin contexts of all versions. Selects current version.
        /// </summary>
        public static void InitializePluginContextsAndCurrentVersion(IServiceProvider services, IShutdownSignal shutdownSignal, SerializableLog log)
        {
            if (services == null)
                throw new ArgumentNullException(nameof(services));
            if (shutdownSignal == null)
                throw new ArgumentNullException(nameof(shutdownSignal));
            if (log == null)
                throw new ArgumentNullException(nameof(log));

            // V5 has no registered implementation, so it is initialized directly; then every
            // registered version is initialized in registration order, whether or not the plugin
            // targets it.
            V5.PluginContext.Initialize(services, shutdownSignal.Shutdown, log);
            versions.ForEach(i => i.InitializePluginContext(services, shutdownSignal, log));
        }

        public static void InitializePluginCulture()
        {
            // Does nothing when no target was selected; the V6 and V7Preview7 implementations also
            // leave culture unchanged.
            targetApiVersion?.InitializeCulture();
        }

        public static int? TryGetModuleId(Type pluginType)
        {
            if (pluginType == null)
                throw new ArgumentNullException(nameof(pluginType));

            // The V5 attribute is tried first for every plugin type. Example: a V8 plugin carrying
            // only the V8 attribute gets null here, then its id from V8SpecificOperations.
            int? moduleId = TryGetModuleIdFromAttribute<V5.Attributes.PluginLicenseModuleIdAttribute>(pluginType,
                a => a.ModuleId);

            if (moduleId == null)
            {
                // Null when there is no target version or the target's attribute is absent.
                moduleId = targetApiVersion?.TryGetModuleId(pluginType);
            }

            return moduleId;
        }

        public static string InitializeApiVersionAndGetName(Type pluginType)
        {
            if (pluginType == null)
                throw new ArgumentNullException(nameof(pluginType));

            // Returns without setting targetApiVersion, so later version-specific fallbacks do
            // nothing for V5 plugins.
            if (typeof(V5.IFrontPlugin).IsAssignableFrom(pluginType))
                return "V5"; //starting with API V5 plugin version is unrelated to API version of attributes

            // Each implementation is asked for its name. SingleOrDefault throws
            // InvalidOperationException if the type implements more than one version's
            // IFrontPlugin. If none match, it yields the default tuple, so targetApiVersion
            // becomes null and null is returned.
            var version = versions.Select(v => (implementation: v, versionName: v.TryGetApiVersionName(pluginType)))
                .SingleOrDefault(x => x.versionName != null);

            targetApiVersion = version.implementation;
            return version.versionName;
        }

        public static string TryGetConfigurationDirectory(IServiceProvider services)
        {
            if (services == null)
                throw new ArgumentNullException(nameof(services));

            // When GetService returns null, configDir is null and the target version's own
            // integration service is tried next.
            string configDir = ((V5.IPluginIntegrationService)services.GetService(typeof(V5.IPluginIntegrationService)))?.GetConfigsDirectoryPath();
            return configDir ?? targetApiVersion?.TryGetConfigurationDirectory(services);
        }

        private static int? TryGetModuleIdFromAttribute<TAttribute>(Type pluginType, Func<TAttribute, int> getModuleId) where TAttribute : Attribute
        {
            // Inherited attributes are ignored; SingleOrDefault throws if more than one instance
            // of the attribute is found.
            var a = pluginType.GetCustomAttributes<TAttribute>(false).SingleOrDefault();
            // Null means the attribute is absent, which callers keep distinct from a module id of
            // 0.
            return a == null ? null : (int?)getModuleId(a);
        }

        private partial interface IVersionSpecificImplementation
        {
            /// <summary>
            /// Called for every registered version at startup, not only the plugin's target.
            /// </summary>
            void InitializePluginContext(IServiceProvider services, IShutdownSignal shutdownSignal, SerializableLog log);
            /// <summary>
            /// Called only on the selected target, after its plugin context has been initialized.
            /// </summary>
            void InitializeCulture();
            int? TryGetModuleId(Type pluginType);
            /// <summary>
            /// Returns the version name when the type implements that version's IFrontPlugin,
            /// otherwise null; InitializeApiVersionAndGetName expects at most one non-null result.
            /// </summary>
            string TryGetApiVersionName(Type pluginType);
            /// <summary>
            /// Returns null when the version's integration service is not available from services.
            /// </summary>
            string TryGetConfigurationDirectory(IServiceProvider services);
        }

        /// <summary>
        /// Differs from V7 and V8 by leaving culture untouched and not setting the remoting
        /// disconnect function.
        /// </summary>
        private sealed class V6SpecificOperations : IVersionSpecificImplementation
        {
            void IVersionSpecificImplementation.InitializePluginContext(IServiceProvider services, IShutdownSignal shutdownSignal, SerializableLog log)
            {
                V6.PluginContext.Initialize(services, shutdownSignal.Shutdown, log);
            }

            void IVersionSpecificImplementation.InitializeCulture() { }

            int? IVersionSpecificImplementation.TryGetModuleId(Type pluginType)
            {
                return TryGetModuleIdFromAttribute<V6.Attributes.PluginLicenseModuleIdAttribute>(pluginType, a => a.ModuleId);
            }

            string IVersionSpecificImplementation.TryGetApiVersionName(Type pluginType)
            {
                if (pluginType == null)
                    throw new ArgumentNullException(nameof(pluginType));

                return typeof(V6.IFrontPlugin).IsAssignableFrom(pluginType) ? "V6" : null;
            }

            string IVersionSpecificImplementation.TryGetConfigurationDirectory(IServiceProvider services)
            {
                return ((V6.IPluginIntegrationService)services.GetService(typeof(V6.IPluginIntegrationService)))?.GetConfigsDirectoryPath();
            }
        }

        private sealed class V7SpecificOperations : IVersionSpecificImplementation
        {
            void IVersionSpecificImplementation.InitializePluginContext(IServiceProvider services, IShutdownSignal shutdownSignal,
                                                                                                   SerializableLog log)
            {
                V7.PluginContext.Initialize(services, shutdownSignal.Shutdown, log);
                // Sets the shared helper's disconnect function to the .NET Remoting one; V8 and
                // V8Preview1 assign the same function, so the order of initialization does not
                // change the result.
                RemotingHelpers.DisconnectableMarshalByRefObject.Disconnect = System.Runtime.Remoting.RemotingServices.Disconnect;
            }

            void IVersionSpecificImplementation.InitializeCulture()
            {
                // Reads settings through V7.PluginContext, so InitializePluginContext must have
                // run first.
                V7.Data.Organization.IHostTerminalSettings hostTerminalSettings = V7.PluginContext.Operations.GetHostTerminalSettings();

                // The chained assignment sets the default culture for new threads and the current
                // thread to the same host value.
                Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = hostTerminalSettings.Culture;
                Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = hostTerminalSettings.UICulture;
            }

            int? IVersionSpecificImplementation.TryGetModuleId(Type pluginType)
            {
                return TryGetModuleIdFromAttribute<V7.Attributes.PluginLicenseModuleIdAttribute>(pluginType, a => a.ModuleId);
            }

            string IVersionSpecificImplementation.TryGetApiVersionName(Type pluginType)
            {
                if (pluginType == null)
                    throw new ArgumentNullException(nameof(pluginType));

                return typeof(V7.IFrontPlugin).IsAssignableFrom(pluginType) ? "V7" : null;
            }

            string IVersionSpecificImplementation.TryGetConfigurationDirectory(IServiceProvider services)
            {
                return ((V7.IPluginIntegrationService)services.GetService(typeof(V7.IPluginIntegrationService)))?.GetConfigsDirectoryPath();
            }
        }

        /// <summary>
        /// Like V6, it initializes only the plugin context and leaves culture unchanged.
        /// </summary>
        private sealed class V7Preview7SpecificOperations : IVersionSpecificImplementation
        {
            void IVersionSpecificImplementation.InitializePluginContext(IServiceProvider services, IShutdownSignal shutdownSignal, SerializableLog log)
            {
                V7Preview7.PluginContext.Initialize(services, shutdownSignal.Shutdown, log);
            }

            void IVersionSpecificImplementation.InitializeCulture() { }

            int? IVersionSpecificImplementation.TryGetModuleId(Type pluginType)
            {
                return TryGetModuleIdFromAttribute<V7Preview7.Attributes.PluginLicenseModuleIdAttribute>(pluginType, a => a.ModuleId);
            }

            string IVersionSpecificImplementation.TryGetApiVersionName(Type pluginType)
            {
                if (pluginType == null)
                    throw new ArgumentNullException(nameof(pluginType));

                return typeof(V7Preview7.IFrontPlugin).IsAssignableFrom(pluginType) ? "V7Preview7" : null;
            }

            string IVersionSpecificImplementation.TryGetConfigurationDirectory(IServiceProvider services)
            {
                return ((V7Preview7.IPluginIntegrationService)services.GetService(typeof(V7Preview7.IPluginIntegrationService)))?.GetConfigsDirectoryPath();
            }
        }

        /// <summary>
        /// Same shape as V7SpecificOperations, bound to the V8 API types.
        /// </summary>
        private sealed class V8SpecificOperations : IVersionSpecificImplementation
        {
            void IVersionSpecificImplementation.InitializePluginContext(IServiceProvider services, IShutdownSignal shutdownSignal,
                                                                                                   SerializableLog log)
            {
                V8.PluginContext.Initialize(services, shutdownSignal.Shutdown, log);
                RemotingHelpers.DisconnectableMarshalByRefObject.Disconnect = System.Runtime.Remoting.RemotingServices.Disconnect;
            }

            void IVersionSpecificImplementation.InitializeCulture()
            {
                // Depends on V8.PluginContext having been initialized by InitializePluginContext.
                V8.Data.Organization.IHostTerminalSettings hostTerminalSettings = V8.PluginContext.Operations.GetHostTerminalSettings();

                // Both the default for new threads and the current thread take the host's culture
                // and UI culture.
                Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = hostTerminalSettings.Culture;
                Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = hostTerminalSettings.UICulture;
            }

            int? IVersionSpecificImplementation.TryGetModuleId(Type pluginType)
            {
                return TryGetModuleIdFromAttribute<V8.Attributes.PluginLicenseModuleIdAttribute>(pluginType, a => a.ModuleId);
            }

            string IVersionSpecificImplementation.TryGetApiVersionName(Type pluginType)
            {
                if (pluginType == null)
                    throw new ArgumentNullException(nameof(pluginType));

                return typeof(V8.IFrontPlugin).IsAssignableFrom(pluginType) ? "V8" : null;
            }

            string IVersionSpecificImplementation.TryGetConfigurationDirectory(IServiceProvider services)
            {
                return ((V8.IPluginIntegrationService)services.GetService(typeof(V8.IPluginIntegrationService)))?.GetConfigsDirectoryPath();
            }
        }

        /// <summary>
        /// Same shape as V8SpecificOperations, bound to the V8Preview1 API types.
        /// </summary>
        private sealed class V8Preview1SpecificOperations : IVersionSpecificImplementation
        {
            void IVersionSpecificImplementation.InitializePluginContext(IServiceProvider services, IShutdownSignal shutdownSignal,
                                                                                                   SerializableLog log)
            {
                V8Preview1.PluginContext.Initialize(services, shutdownSignal.Shutdown, log);
                RemotingHelpers.DisconnectableMarshalByRefObject.Disconnect = System.Runtime.Remoting.RemotingServices.Disconnect;
            }

            void IVersionSpecificImplementation.InitializeCulture()
            {
                // Depends on V8Preview1.PluginContext having been initialized by
                // InitializePluginContext.
                V8Preview1.Data.Organization.IHostTerminalSettings hostTerminalSettings = V8Preview1.PluginContext.Operations.GetHostTerminalSettings();

                Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = hostTerminalSettings.Culture;
                Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = hostTerminalSettings.UICulture;
            }

            int? IVersionSpecificImplementation.TryGetModuleId(Type pluginType)
            {
                return TryGetModuleIdFromAttribute<V8Preview1.Attributes.PluginLicenseModuleIdAttribute>(pluginType, a => a.ModuleId);
            }

            string IVersionSpecificImplementation.TryGetApiVersionName(Type pluginType)
            {
                if (pluginType == null)
                    throw new ArgumentNullException(nameof(pluginType));

                // Matched by its own IFrontPlugin interface, separately from V8, so the name
                // reported for a V8Preview1 plugin is "V8Preview1".
                return typeof(V8Preview1.IFrontPlugin).IsAssignableFrom(pluginType) ? "V8Preview1" : null;
            }

            string IVersionSpecificImplementation.TryGetConfigurationDirectory(IServiceProvider services)
            {
                return ((V8Preview1.IPluginIntegrationService)services.GetService(typeof(V8Preview1.IPluginIntegrationService)))?.GetConfigsDirectoryPath();
            }
        }
    }
}
