/*
 * Starts the plugin. Run logs the storage and configs directories and the resolved config, then
 * creates the three handlers and the worker. It pushes each one onto the caller's stack, so
 * popping the stack disposes the last-created one first. Stop does nothing.
 */
using Plugin.AutoClosing.App.Handlers;
using Plugin.AutoClosing.App.Workers;
using System;
using System.Collections.Generic;

namespace Plugin.AutoClosing
{
    public static class Main
    {
        public static void Run(Stack<IDisposable> subscriptions)
        {
            Serilog.Log.Information("Storage directory: {DataStorageDirectoryPath}\nConfigs directory: {ConfigsDirectoryPath}\nPlugin config: {@PluginConfig}\n",
                PluginContext.Integration.GetDataStorageDirectoryPath(),
                PluginContext.Integration.GetConfigsDirectoryPath(),
                PluginContext.PluginConfig);

            // Handlers begin their subscriptions in their constructors, as
            // CafeSessionChangeHandler does, so they are live once pushed.
            subscriptions.Push(new CafeSessionChangeHandler());
            subscriptions.Push(new OrderChangeHandler());
            subscriptions.Push(new TimeChangeHandler());

            // The worker is pushed after the handlers, so it sits at the top of the stack.
            App.Workers.Workers.Initialize(subscriptions);
        }

        public static void Stop()
        {
        }
    }
}
