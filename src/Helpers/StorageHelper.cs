/*
 * Builds records of the types Storage inserts. A payment entity is stamped with the first cafe
 * session, the cashier name and the current time. A transaction entity pairs a request with its
 * response under a new id.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Storage;


namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Helpers
{
    public static class StorageHelper
    {
        /// <summary>
        /// Takes the first cafe session. If there is none, or cashier is null, that field stays
        /// empty; any other error is logged and an empty entity is returned instead of throwing.
        /// </summary>
        internal static PaymentEntity CreatePaymentEntity(Guid paymentItemId, Guid orderId, IUser cashier,
                string paymentSystemKey, decimal sum, string cardTypeResp, bool isRefund)
        {
            // Fetched before the try block, so a failure here reaches the caller instead of being
            // logged.
            var cafeSession = PluginContext.Operations.GetCafeSessions()
                .FirstOrDefault();

            // Starts as an empty entity, so the catch path still returns a non-null object.
            var paymentEntity = new PaymentEntity();

            try
            {
                paymentEntity = new PaymentEntity
                {
                    PaymentId = paymentItemId,
                    OrderId = orderId,
                    CafeSessionId = cafeSession?.Id ?? Guid.Empty,
                    CashierName = cashier?.Name,
                    PaymentSystemKey = paymentSystemKey,
                    PaymentDate = DateTime.Now,
                    PaymentSum = sum,
                    CardType = cardTypeResp,
                    IsRefund = isRefund
                };
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($@"CreatePaymentEntity error: {e}");
            }

            return paymentEntity;
        }

        internal static TransactionEntity CreateTransactionEntity(Guid paymentItemId, string request, string response,
                bool isRefund)
        {
            // Each call draws a fresh Guid, so several transactions can share one paymentItemId.
            return new TransactionEntity(Guid.NewGuid(), paymentItemId, request, response, isRefund);
        }
    }
}
