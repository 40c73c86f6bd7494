using Ninject;
using Ninject.Modules;

namespace Plugin.AutoClosing.App.DependencyInjection.Controllers
{
    /// <summary>
    /// Holds the kernel PluginContext resolves from. SetModule swaps in a kernel built from another
    /// module; ResetModule goes back to the kernel built from the module given at construction.
    /// </summary>
    public class NinjectController
    {
        private readonly IKernel defaultKernel;

        public NinjectController(NinjectModule module)
        {
            defaultKernel = new StandardKernel(module);
            Kernel = defaultKernel;
        }

        public IKernel Kernel { get; private set; }

        public void SetModule(NinjectModule module) => Kernel = new StandardKernel(module);

        public void ResetModule() => Kernel = defaultKernel;
    }
}
