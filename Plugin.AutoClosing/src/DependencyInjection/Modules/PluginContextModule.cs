using System;
using LazyCache;
using Ninject.Modules;
using Plugin.AutoClosing.App.Helpers.Config;
using Plugin.AutoClosing.App.Models.Config;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;

namespace Plugin.AutoClosing.App.DependencyInjection.Modules
{
    /// <summary>
    /// Binds every type PluginContext resolves. Host services are read from the host's hand-over on
    /// each resolve, and the config is loaded anew on each resolve, so an edit shows at the next read.
    /// </summary>
    public class PluginContextModule : NinjectModule
    {
        public override void Load()
        {
            Bind<ILog>().ToMethod(_ => FromHost<ILog>());
            Bind<ICredentials>().ToMethod(_ => FromHost<ICredentials>());
            Bind<IServiceProvider>().ToMethod(_ => HostServices.Provider);
            Bind<ILicensingService>().ToMethod(_ => FromHost<ILicensingService>());
            Bind<IOperationService>().ToMethod(_ => FromHost<IOperationService>());
            Bind<INotificationService>().ToMethod(_ => FromHost<INotificationService>());
            Bind<IPluginIntegrationService>().ToMethod(_ => FromHost<IPluginIntegrationService>());
            Bind<IAppCache>().ToConstant(new CachingService());
            Bind<IPluginConfig>().ToMethod(_ => new PluginConfigLoader().Load());
        }

        private static T FromHost<T>() => (T)HostServices.Provider.GetService(typeof(T));
    }
}
