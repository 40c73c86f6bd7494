// Stand-in for the POS front's plug-in SDK (Resto.Front.Api): the edit session, with only the
// edits the plug-in makes. They take effect when the session is submitted.
using System;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Editors
{
    public interface IEditSession
    {
        void SetDeliveryDelivered(IDeliveryOrder deliveryOrder);
        void ChangeDeliveryActualDeliverTime(DateTime actualDeliverTime, IDeliveryOrder deliveryOrder);
        void SetDeliveryCloseTime(DateTime closeTime, IDeliveryOrder deliveryOrder);
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order);
    }
}
