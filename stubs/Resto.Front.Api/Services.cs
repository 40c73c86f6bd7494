// Stand-in for the POS front's plug-in SDK (Resto.Front.Api), which no registry serves: the
// services the plug-in calls, with only the members it calls. The host implements them.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;

namespace Resto.Front.Api
{
    /// <summary>
    /// What the host creates when it loads a plug-in, and disposes when it unloads it.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>
    /// The hand-over: the host fills it with its services before it creates a plug-in.
    /// </summary>
    public static class HostServices
    {
        public static IServiceProvider Provider { get; set; }
    }

    public interface IOperationService
    {
        IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool onlyNotPrinted);
        IOrder GetOrderById(Guid orderId);
        IDeliveryOrder GetDeliveryOrderById(Guid orderId);
        void PayOrder(IOrder order, bool isProcessed, ICredentials credentials);
        IEditSession CreateEditSession();
        ISubmittedEntities SubmitChanges(IEditSession editSession, ICredentials credentials);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
    }

    public interface INotificationService
    {
        IObservable<DateTime> CafeSessionOpening { get; }
        IObservable<DateTime> CafeSessionClosing { get; }
        IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; }
    }

    public interface IPluginIntegrationService
    {
        string GetDataStorageDirectoryPath();
        string GetConfigsDirectoryPath();
    }

    public interface ILicensingService
    {
    }

    public interface ILog
    {
    }

    public interface ISubmittedEntities
    {
    }
}
