/*
 * Defines copy helpers for PaymentEntity and the LINQ to SQL mapping of the Transactions table,
 * which links each logged request and response to a payment id.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Storage
{
    internal static class StorageEntityExtensions
    {
        /// <summary>
        /// Returns a new PaymentEntity built from payment by its constructor.
        /// </summary>
        internal static PaymentEntity ToEntity(this PaymentEntity payment)
        {
            return new PaymentEntity(payment);
        }

        /// <summary>
        /// Overwrites these nine fields of dest with the values from source; anything else in dest
        /// is left alone.
        /// </summary>
        internal static void CopyTo(this PaymentEntity source, PaymentEntity dest)
        {
            dest.PaymentId = source.PaymentId;
            dest.OrderId = source.OrderId;
            dest.CafeSessionId = source.CafeSessionId;
            dest.CardType = source.CardType;
            dest.PaymentDate = source.PaymentDate;
            dest.PaymentSum = source.PaymentSum;
            dest.IsRefund = source.IsRefund;
            dest.CashierName = source.CashierName;
            dest.PaymentSystemKey = source.PaymentSystemKey;
        }
    }

    [Table(Name = "Transactions")]
    public sealed class TransactionEntity
    {
        /// <summary>
        /// LINQ to SQL needs this parameterless constructor to materialize rows.
        /// </summary>
        public TransactionEntity() { }

        public TransactionEntity(Guid id, Guid paymentId, string request, string response, bool isRefund)
        {
            Id = id;
            PaymentId = paymentId;
            Request = request;
            Responce = response;
            IsRefund = isRefund;
        }

        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public Guid Id { get; set; }

        [Column(CanBeNull = false)]
        public Guid PaymentId { get; set; }

        [Column(CanBeNull = false)]
        public string Request { get; set; }

        /// <summary>
        /// Responce is the only nullable column, so a transaction can be stored before a response
        /// exists.
        /// </summary>
        [Column(CanBeNull = true)]
        public string Responce { get; set; }

        [Column(CanBeNull = false)]
        public bool IsRefund { get; set; }
    }
}
