/*
 * Wraps a new DeliveryCloseWorker in a CompositeDisposable and pushes it onto the caller's stack,
 * so disposing that entry disposes the worker.
 */
using Awesome.Worker.Base;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace Plugin.AutoClosing.App.Workers
{
    public static class Workers
    {
        public static void Initialize(Stack<IDisposable> subscriptions)
        {
            subscriptions.Push(new CompositeDisposable(new DeliveryCloseWorker()));
        }
    }
}
