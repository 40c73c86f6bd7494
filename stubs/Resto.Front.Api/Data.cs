// Stand-in for the POS front's plug-in SDK (Resto.Front.Api): the order data the plug-in reads.
// Each enum holds the values the plug-in names and those an order that is still open needs.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Organization;

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        OrderStatus Status { get; }
        decimal ResultSum { get; }
        decimal ProcessedPaymentsSum { get; }
        IReadOnlyList<IOrderItem> Items { get; }
        DeliveryStatus DeliveryStatus { get; }
        IOrderType OrderType { get; }
    }

    public interface IOrderItem
    {
        OrderItemStatus Status { get; }
    }

    public enum OrderStatus
    {
        NEW,
        CLOSED,
        DELETED
    }

    public enum OrderItemStatus
    {
        ADDED,
        STARTED,
        COOKED
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public enum DeliveryStatus
    {
        WAITING,
        ON_THE_WAY,
        DELIVERED
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IOrderType
    {
        OrderServiceTypes OrderServiceType { get; }
    }

    public enum OrderServiceTypes
    {
        COURIER_DELIVERY,
        SELF_DELIVERY
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Common
{
    /// <summary>
    /// One change of an entity, as the notification service raises it.
    /// </summary>
    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }
}
