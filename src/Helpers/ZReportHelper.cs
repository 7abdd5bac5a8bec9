/*
 * Builds and prints the card report for a closing cafe session. PrintZReport collects the ids of
 * every order the host returns and asks storage for this session's payments of those orders.
 * CreateReport folds those payments into counts and sums per card type and overall. CreateDoc then
 * renders the result as the host's receipt XML of center and pair elements before it goes to the
 * printer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Models;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Resources;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Storage;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Helpers
{
    /// <summary>
    /// Daily reconciliation printed when the cafe session closes: the session's card payments and
    /// refunds of the host's orders, from local storage, by card type and in total.
    /// </summary>
    internal static class ZReportHelper
    {
        internal static void PrintZReport(ICafeSession cafeSession, IReceiptPrinter printer, Storage.Storage storage)
        {
            PluginContext.Log.Info($"PrintZReport :: cafe session #{cafeSession.Number}");
            // Orders are not filtered here: every order the host lists is passed, and the session
            // id goes to the storage query alongside them.
            var orderIds = PluginContext.Operations.GetOrders().Select(order => order.Id).ToList();
            var payments = storage.TryGetCurrentSessionPaymentsByOrderIds(orderIds, cafeSession.Id).ToList();
            printer.Print(new ReceiptSlip
            {
                Doc = CreateDoc(CreateReport(cafeSession, payments))
            });
        }

        private static DailyReport CreateReport(ICafeSession cafeSession, List<PaymentEntity> payments)
        {
            // Payments without a card type are grouped under the empty string, so they share one
            // section with a blank heading. For example, a Visa sale of 10, a Visa refund of 3 and
            // an untyped sale of 5 give "Visa" with 1 payment of 10 and 1 refund of 3, and "" with
            // 1 payment of 5.
            var details = payments.GroupBy(payment => payment.CardType ?? string.Empty)
                .Select(group => new PaymentDetails
                {
                    CardType = group.Key,
                    NumberOfPayments = group.Count(payment => !payment.IsRefund),
                    TotalPaymentsAmount = group.Where(payment => !payment.IsRefund).Sum(payment => payment.PaymentSum),
                    NumberOfRefunds = group.Count(payment => payment.IsRefund),
                    TotalRefundAmount = group.Where(payment => payment.IsRefund).Sum(payment => payment.PaymentSum)
                })
                .ToList();
            // The overall totals are summed from the per-type rows, so they always equal the sum
            // of the sections printed above them. With no payments, both transaction fields are
            // empty strings rather than Min or Max over an empty list, and every count and amount
            // is zero.
            return new DailyReport
            {
                Terminal = Settings.Default.terminal_id,
                TillShift = cafeSession.Number.ToString(),
                FirstTransaction = payments.Count == 0 ? string.Empty : payments.Min(payment => payment.PaymentDate).ToString(),
                LastTransaction = payments.Count == 0 ? string.Empty : payments.Max(payment => payment.PaymentDate).ToString(),
                PaymentDetails = details,
                NumberOfPayments = details.Sum(detail => detail.NumberOfPayments),
                TotalPaymentsAmount = details.Sum(detail => detail.TotalPaymentsAmount),
                NumberOfRefunds = details.Sum(detail => detail.NumberOfRefunds),
                TotalRefundAmount = details.Sum(detail => detail.TotalRefundAmount)
            };
        }

        /// <summary>
        /// Elements print in the order they are added: two headings, then terminal, shift, first
        /// and last transaction, then one section per card type, then the TOTAL section.
        /// </summary>
        private static XElement CreateDoc(DailyReport report)
        {
            var doc = new XElement("doc");
            doc.Add(new XElement("center", Resource.PrintDailyReport));
            doc.Add(new XElement("center", Resource.PrintReport));
            doc.Add(Pair("Terminal", report.Terminal));
            doc.Add(Pair("Till shift", report.TillShift));
            doc.Add(Pair("First transaction", report.FirstTransaction));
            doc.Add(Pair("Last transaction", report.LastTransaction));
            foreach (var detail in report.PaymentDetails)
            {
                doc.Add(new XElement("center", detail.CardType));
                AddTotals(doc, detail.NumberOfPayments, detail.TotalPaymentsAmount, detail.NumberOfRefunds, detail.TotalRefundAmount);
            }
            doc.Add(new XElement("center", "TOTAL"));
            AddTotals(doc, report.NumberOfPayments, report.TotalPaymentsAmount, report.NumberOfRefunds, report.TotalRefundAmount);
            return doc;
        }

        private static void AddTotals(XElement doc, int numberOfPayments, decimal paymentsAmount, int numberOfRefunds, decimal refundAmount)
        {
            doc.Add(Pair("Payments", numberOfPayments.ToString()));
            // Amounts always show two decimals in the current culture; for example, 12.5 prints as
            // "12.50" followed by a space and the currency setting.
            doc.Add(Pair("Payments amount", paymentsAmount.ToString("0.00") + " " + Settings.Default.currency));
            doc.Add(Pair("Refunds", numberOfRefunds.ToString()));
            doc.Add(Pair("Refunds amount", refundAmount.ToString("0.00") + " " + Settings.Default.currency));
        }

        private static XElement Pair(string left, string right)
        {
            // XAttribute rejects a null value, so missing right-hand text becomes an empty
            // attribute instead of an exception.
            return new XElement("pair", new XAttribute("left", left), new XAttribute("right", right ?? string.Empty));
        }
    }
}
