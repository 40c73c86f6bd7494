using Resto.Front.Api;
using System;
using System.Collections.Generic;

namespace Plugin.AutoClosing
{
    /// <summary>
    /// What the host creates to load the plugin. Disposing it releases what Run started, last
    /// started first.
    /// </summary>
    public sealed class AutoClosingPlugin : IFrontPlugin
    {
        private readonly Stack<IDisposable> subscriptions = new Stack<IDisposable>();

        public AutoClosingPlugin()
        {
            PluginContext.Initialize();
            Main.Run(subscriptions);
        }

        public void Dispose()
        {
            while (subscriptions.Count > 0)
            {
                subscriptions.Pop().Dispose();
            }
            Main.Stop();
        }
    }
}
