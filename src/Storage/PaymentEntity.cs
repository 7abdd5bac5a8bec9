/*
 * Maps one row of the Payments table for LINQ to SQL: PaymentId is the primary key, and the Guid,
 * date and sum columns are declared non-nullable. The copy constructor copies all nine mapped
 * properties into a new object that no context tracks yet.
 */
using System;
using System.Data.Linq.Mapping;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Storage
{
    [Table(Name = "Payments")]
    public sealed class PaymentEntity
    {
        public PaymentEntity()
        { }

        /// <summary>
        /// Fields are copied one by one, so a column added to the class must also be added here or
        /// it is dropped from the copy.
        /// </summary>
        public PaymentEntity(PaymentEntity payment)
        {
            PaymentId = payment.PaymentId;
            OrderId = payment.OrderId;
            CafeSessionId = payment.CafeSessionId;
            CardType = payment.CardType;
            PaymentDate = payment.PaymentDate;
            PaymentSum = payment.PaymentSum;
            IsRefund = payment.IsRefund;
            CashierName = payment.CashierName;
            PaymentSystemKey = payment.PaymentSystemKey;
        }

        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public Guid PaymentId { get; set; }
        [Column(CanBeNull = false)]
        public Guid OrderId { get; set; }
        [Column(CanBeNull = false)]
        public Guid CafeSessionId { get; set; }
        /// <summary>
        /// VISA,MASTER и т.п.
        /// </summary>
        [Column(CanBeNull = true)]
        public string CardType { get; set; }
        [Column(CanBeNull = false)]
        public DateTime PaymentDate { get; set; }
        [Column(CanBeNull = false)]
        public decimal PaymentSum { get; set; }
        [Column]
        public bool IsRefund { get; set; }
        [Column]
        public string CashierName { get; set; }
        [Column]
        public string PaymentSystemKey { get; set; }
    }
}
