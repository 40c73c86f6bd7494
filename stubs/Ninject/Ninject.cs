// Stand-in for Ninject, which no registry serves: a kernel built from modules, with only the
// members the plug-in calls. Each binding is a factory run on every Get, as in Ninject's transient
// scope; ToConstant hands out its one instance. Microsoft.Extensions.DependencyInjection is not
// used, as it keeps IServiceProvider to itself and the plug-in binds it to the host's.
using System;
using System.Collections.Generic;
using Ninject.Activation;
using Ninject.Modules;

namespace Ninject
{
    public interface IKernel
    {
        T Get<T>();
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Func<object>> bindings = new Dictionary<Type, Func<object>>();

        public StandardKernel(params NinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.Bindings = bindings;
                module.Load();
            }
        }

        public T Get<T>()
        {
            if (!bindings.TryGetValue(typeof(T), out var resolve))
                throw new InvalidOperationException($"No binding for {typeof(T)}.");
            return (T)resolve();
        }
    }
}

namespace Ninject.Activation
{
    /// <summary>
    /// The context a ToMethod factory is given. The plug-in reads nothing from it.
    /// </summary>
    public interface IContext
    {
    }
}

namespace Ninject.Modules
{
    public abstract class NinjectModule
    {
        internal Dictionary<Type, Func<object>> Bindings { get; set; }

        public abstract void Load();

        protected Binding<T> Bind<T>() => new Binding<T>(Bindings);
    }

    public class Binding<T>
    {
        private readonly Dictionary<Type, Func<object>> bindings;

        internal Binding(Dictionary<Type, Func<object>> bindings)
        {
            this.bindings = bindings;
        }

        public void ToMethod(Func<IContext, T> method) => bindings[typeof(T)] = () => method(null);

        public void ToConstant(T value) => bindings[typeof(T)] = () => value;
    }
}
