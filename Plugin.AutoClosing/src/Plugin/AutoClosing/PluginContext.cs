/*
 * Static access point for the plugin's services. A single Ninject controller is built from
 * PluginContextModule. Each service property asks the kernel again on every read rather than
 * caching, so the binding scope decides whether repeated reads return the same object. SetModule
 * and ResetModule delegate to the controller. Initialize sets Serilog's global logger to write
 * plugin.log in the data storage directory. Serilog calls made before Initialize do not reach that
 * file.
 */
using LazyCache;
using Ninject;
using Ninject.Modules;
using Plugin.AutoClosing.App.DependencyInjection.Controllers;
using Plugin.AutoClosing.App.DependencyInjection.Modules;
using Plugin.AutoClosing.App.Models.Config;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Serilog;
using System;
using System.IO;

namespace Plugin.AutoClosing
{
    public static class PluginContext
    {
        /// <summary>
        /// It is created when the class is first touched, and every property below goes through its
        /// kernel.
        /// </summary>
        private static readonly NinjectController Controller = new NinjectController(new PluginContextModule());

        public static IKernel Kernel => Controller.Kernel;
        public static ILog SyrveLogger => Kernel.Get<ILog>();
        public static IAppCache AppCache => Kernel.Get<IAppCache>();
        public static ICredentials Credentials => Kernel.Get<ICredentials>();
        public static IServiceProvider Services => Kernel.Get<IServiceProvider>();
        public static ILicensingService Licensing => Kernel.Get<ILicensingService>();
        public static IOperationService Operations => Kernel.Get<IOperationService>();
        public static INotificationService Notifications => Kernel.Get<INotificationService>();
        public static IPluginIntegrationService Integration => Kernel.Get<IPluginIntegrationService>();
        /// <summary>
        /// Handlers and Main read the config through this property, so each access is a kernel
        /// resolution.
        /// </summary>
        public static IPluginConfig PluginConfig => Kernel.Get<IPluginConfig>();

        public static void ResetModule() => Controller.ResetModule();
        public static void SetModule(NinjectModule module) => Controller.SetModule(module);
        /// <summary>
        /// Points Serilog at plugin.log in the data storage directory.
        /// </summary>
        public static void Initialize()
        {
            // Integration must already be resolvable from the kernel when this runs, because it
            // supplies the log directory.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(Integration.GetDataStorageDirectoryPath(), "plugin.log"))
                .CreateLogger();
        }
    }
}
