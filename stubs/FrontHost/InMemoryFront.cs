// In-memory stand-in for the POS front (the host, which is not rebuilt here). It implements the
// SDK services over a list of delivery orders, raises the cafe session events when told to, and
// loads a plug-in the way the front does: it fills the SDK's hand-over, then creates the plug-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;

namespace FrontHost
{
    public class InMemoryFront : IOperationService, INotificationService, IPluginIntegrationService,
        ILicensingService, ILog, ICredentials, IServiceProvider
    {
        private readonly List<DeliveryOrder> orders = new List<DeliveryOrder>();
        private readonly Subject<DateTime> cafeSessionOpening = new Subject<DateTime>();
        private readonly Subject<DateTime> cafeSessionClosing = new Subject<DateTime>();
        private readonly Subject<EntityChangedEventArgs<IDeliveryOrder>> deliveryOrderChanged =
            new Subject<EntityChangedEventArgs<IDeliveryOrder>>();
        private readonly string dataStorageDirectoryPath;
        private readonly string configsDirectoryPath;

        public InMemoryFront(string dataStorageDirectoryPath, string configsDirectoryPath)
        {
            this.dataStorageDirectoryPath = dataStorageDirectoryPath;
            this.configsDirectoryPath = configsDirectoryPath;
        }

        public TPlugin LoadPlugin<TPlugin>() where TPlugin : IFrontPlugin, new()
        {
            HostServices.Provider = this;
            return new TPlugin();
        }

        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

        /// <summary>
        /// Adds the order if it is new, then raises DeliveryOrderChanged for it.
        /// </summary>
        public void ChangeOrder(DeliveryOrder order)
        {
            lock (orders)
            {
                if (!orders.Contains(order))
                    orders.Add(order);
            }
            deliveryOrderChanged.OnNext(new EntityChangedEventArgs<IDeliveryOrder>(order));
        }

        public void OpenCafeSession() => cafeSessionOpening.OnNext(DateTime.Now);

        public void CloseCafeSession() => cafeSessionClosing.OnNext(DateTime.Now);

        public IObservable<DateTime> CafeSessionOpening => cafeSessionOpening;
        public IObservable<DateTime> CafeSessionClosing => cafeSessionClosing;
        public IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged => deliveryOrderChanged;

        public string GetDataStorageDirectoryPath() => dataStorageDirectoryPath;

        public string GetConfigsDirectoryPath() => configsDirectoryPath;

        public IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool onlyNotPrinted)
        {
            lock (orders)
            {
                return orders.ToList();
            }
        }

        public IOrder GetOrderById(Guid orderId) => GetDeliveryOrderById(orderId);

        public IDeliveryOrder GetDeliveryOrderById(Guid orderId) => Find(orderId);

        /// <summary>
        /// Closes a fully paid order. A closed or not fully paid order is refused.
        /// </summary>
        public void PayOrder(IOrder order, bool isProcessed, ICredentials credentials)
        {
            var paidOrder = Find(order.Id);
            if (paidOrder.Status == OrderStatus.CLOSED)
                throw new PaymentActionFailedException($"Order {paidOrder.Number} is already closed.");
            if (paidOrder.ProcessedPaymentsSum < paidOrder.ResultSum)
                throw new PaymentActionFailedException($"Order {paidOrder.Number} is not fully paid.");
            paidOrder.Status = OrderStatus.CLOSED;
        }

        public IEditSession CreateEditSession() => new EditSession();

        /// <summary>
        /// Applies the session's edits in order, then raises DeliveryOrderChanged once for each
        /// order they changed.
        /// </summary>
        public ISubmittedEntities SubmitChanges(IEditSession editSession, ICredentials credentials)
        {
            var changed = new List<DeliveryOrder>();
            foreach (var (orderId, apply) in ((EditSession)editSession).Edits)
            {
                var order = Find(orderId);
                apply(order);
                if (!changed.Contains(order))
                    changed.Add(order);
            }
            changed.ForEach(order => deliveryOrderChanged.OnNext(new EntityChangedEventArgs<IDeliveryOrder>(order)));
            return new SubmittedEntities();
        }

        public string TryGetOrderExternalDataByKey(IOrder order, string key) =>
            Find(order.Id).ExternalData.TryGetValue(key, out var value) ? value : null;

        private DeliveryOrder Find(Guid orderId)
        {
            lock (orders)
            {
                return orders.FirstOrDefault(order => order.Id == orderId)
                    ?? throw new EntityNotFoundException($"Order {orderId} not found.");
            }
        }

        private class SubmittedEntities : ISubmittedEntities
        {
        }
    }
}
