/*
 * Stores and reads typed values in an order's external data, serialized as JSON wrapped in a
 * single "data" property. Writing goes through a retry policy. Each attempt reloads the order and
 * submits a fresh edit session, so version conflicts from concurrent edits can clear between
 * tries.
 */
using System;
using Newtonsoft.Json;
using Polly;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Serilog;
using static Polly.Retry.RetryPolicy;

namespace Plugin.AutoClosing.App.Extensions.Order
{
    public static class OrderExternalDataExtensions
    {
        /// <summary>
        /// Wrapper that gives every stored value the same JSON shape, for example {"data":5} for an
        /// int.
        /// </summary>
        public class OrderExternalData<T>
        {
            [JsonProperty("data")]
            public T Data { get; set; }
        }
        public static IOrder TrySetExternalData<T>(
            this IOrder order, 
            string key, 
            T data,
            IOperationService operationService = null)
        {
            if (order == null)
                return order;

            OrderExternalData<T> externalData = null;
            // Up to 5 retries, 500 ms apart, so at most 6 attempts; after the last one the
            // exception leaves Execute.
            var policy = Policy.Handle<EntityAlreadyInUseException>()
                .Or<EntityModifiedException>()
                .WaitAndRetry(
                    5,
                    _ => TimeSpan.FromMilliseconds(500),
                    (ex, timeSpan, retryNumber, context) =>
                        Log.Information(
                            "Set external data failed. ErrorType={ErrorType}. ErrorMessage={ErrorMessage}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}.",
                            ex.GetType(), ex.Message, timeSpan, retryNumber));
            try
            {
                policy.Execute(() => externalData = order.SetExternalData(key, data, operationService));
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                // On a remoting failure with the given service, the whole retried write is
                // repeated through the plugin's own operation service; exceptions thrown here
                // leave this method without reaching the catches below.
                policy.Execute(() => externalData = order.SetExternalData(key, data, PluginContext.Operations));
            }
            catch (EntityAlreadyInUseException)
            {
                // An in-use error that outlasts all retries is only logged, and the order is
                // returned with no data set.
                Log.Error("External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data} because entity already in use exception.", 
                    order.Number, order.Id, key, externalData);
            }
            catch (Exception ex)
            {
                // Any other failure, including a modified-entity error that outlasts the retries,
                // is logged and rethrown.
                Log.Error(ex, "External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}", 
                    order.Number, order.Id, key, externalData, ex.Message);
                throw;
            }
            return order;
        }
        private static OrderExternalData<T> SetExternalData<T>(
            this IOrder order, 
            String key, 
            T data,
            IOperationService operationService = null) 
        {
            if (order == null)
                return null;
            operationService = operationService ?? PluginContext.Operations;
            var externalData = new OrderExternalData<T>()
            {
                Data = data
            };
            var serializedData =  externalData.ToJson(Newtonsoft.Json.Formatting.None);
            var editSession = operationService.CreateEditSession(); 
            // Reloading gives the edit the order's current version; the reload uses the plugin's
            // shared service even when another service was passed.
            order = order.GetCurrentVersion();
            editSession.AddOrderExternalData(key, serializedData, true, order);
            // A constraint violation returns null: nothing was saved, so no success is logged.
            if (editSession.SubmitChanges(operationService) == null)
                return null;
            Log.Information("Set external data to order {OrderNum}:{OrderId} key:{Key} data:{@Data}", 
                order.Number, order.Id, key, externalData);
            return externalData;
        }
        public static T GetExternalData<T>(this IOrder order, string key) 
        {
            string data = PluginContext.Operations.TryGetOrderExternalDataByKey(order, key);
            // Missing data reads as "{}", so the result is default(T), for example null for a
            // class or 0 for an int.
            var externalData = (data ?? "{}").FromJson<OrderExternalData<T>>();
            return externalData.Data;
        }
    }
}
