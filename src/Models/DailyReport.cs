/*
 * Report totals for a terminal: shift and first and last transaction markers, payment and refund
 * counts and amounts, and a breakdown per card type in PaymentDetails.
 */
using System.Collections.Generic;

using Brarovo.Front.Api;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Models
{
    class DailyReport
    {
        public string Terminal { get; set; }
        public string TillShift { get; set; }
        public string FirstTransaction { get; set; }
        public string LastTransaction { get; set; }
        public List<PaymentDetails> PaymentDetails { get; set; }

        public int NumberOfPayments { get; set; }

        public decimal TotalPaymentsAmount { get; set; }

        public int NumberOfRefunds { get; set; }

        public decimal TotalRefundAmount { get; set; }
    }
}
