// Part of the in-memory stand-in for the POS front (the host, which is not rebuilt here): a
// delivery order as the host keeps it, and an edit session that records edits to apply later.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Editors;

namespace FrontHost
{
    public class DeliveryOrder : IDeliveryOrder, IOrderType
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public decimal ResultSum { get; set; }
        public decimal ProcessedPaymentsSum { get; set; }
        public IReadOnlyList<IOrderItem> Items { get; set; } = new OrderItem[0];
        public DeliveryStatus DeliveryStatus { get; set; }
        public OrderServiceTypes OrderServiceType { get; set; }
        public IOrderType OrderType => this;
        public DateTime? ActualDeliverTime { get; set; }
        public DateTime? CloseTime { get; set; }
        public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();
    }

    public class OrderItem : IOrderItem
    {
        public OrderItemStatus Status { get; set; }
    }

    internal class EditSession : IEditSession
    {
        public List<(Guid OrderId, Action<DeliveryOrder> Apply)> Edits { get; } = new List<(Guid, Action<DeliveryOrder>)>();

        public void SetDeliveryDelivered(IDeliveryOrder deliveryOrder) =>
            Edits.Add((deliveryOrder.Id, order => order.DeliveryStatus = DeliveryStatus.DELIVERED));

        public void ChangeDeliveryActualDeliverTime(DateTime actualDeliverTime, IDeliveryOrder deliveryOrder) =>
            Edits.Add((deliveryOrder.Id, order => order.ActualDeliverTime = actualDeliverTime));

        public void SetDeliveryCloseTime(DateTime closeTime, IDeliveryOrder deliveryOrder) =>
            Edits.Add((deliveryOrder.Id, order => order.CloseTime = closeTime));

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order) =>
            Edits.Add((order.Id, changed => changed.ExternalData[key] = value));
    }
}
