/*
 * Payment and refund counts and totals for one card type, as held in DailyReport.PaymentDetails.
 */
namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Models
{
    class PaymentDetails
    {
        public string CardType { get; set; }

        public int NumberOfPayments { get; set; }

        public decimal TotalPaymentsAmount { get; set; }

        public int NumberOfRefunds { get; set; }

        public decimal TotalRefundAmount { get; set; }
    }
}
