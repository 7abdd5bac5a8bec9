/*
 * Charges orders by card through VivaWallet.Sale and records the outcome. Pay reuses the tip data
 * saved by CollectData or asks for it, has the cashier confirm the total, and builds a
 * SaleRequest. It then shows a wait window whose closing cancels the sale. After a successful
 * response it stores entities, sets rollback and report data, books any tip as a donation and
 * optionally prints a slip. PaySilently makes no terminal call and only copies card details from
 * the stored tip data into the report info, while PaymentType finds this processor's payment type.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Helpers;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Resources;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Storage;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.WpfWindow;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Application = System.Windows.Application;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin
{
    public sealed partial class VivaWalletPaymentProcessor : IPaymentProcessor
    {
        public readonly Storage.Storage Storage = new Storage.Storage();

        /// <summary>
        /// The same string serves as both key and display name. PaymentType compares this key with
        /// each payment type's system key.
        /// </summary>
        public static string PaymentSystemKey => "Viva Wallet Next";

        public static string PaymentSystemName => "Viva Wallet Next";

        string IPaymentProcessor.PaymentSystemKey => VivaWalletPaymentProcessor.PaymentSystemKey;

        string IPaymentProcessor.PaymentSystemName => VivaWalletPaymentProcessor.PaymentSystemName;

        public static IPaymentType PaymentType
        {
            get
            {
                // Takes the last external payment type whose system key matches, so when several
                // match, the one listed last wins; yields null when none match. The lookup runs
                // again on every access.
                return PluginContext.Operations.GetPaymentTypes().LastOrDefault(paymentType => paymentType.Kind == PaymentTypeKind.External
                                                                                                                         && PluginContext.Operations.GetPaymentSystemKey(paymentType) == PaymentSystemKey
                );
            }
        }

        public void Pay(
          Decimal sum,
          IOrder order,
          IPaymentItem paymentItem,
          Guid transactionId,
          IPointOfSale pointOfSale,
          IUser cashier,
          IOperationService operationService,
          IReceiptPrinter printer,
          IViewManager viewManager,
          IPaymentDataContext context)
        {
            try
            {
                PluginContext.Log.Info(string.Format("Start pay order #{0}, the amount is {1}", order.Number, sum));
                // A zero sum is refused before any tip prompt or terminal call.
                if (sum == 0M)
                    throw new PaymentActionFailedException(Resource.SumCantbeNull, false);
                // GetTips may prompt the cashier, and it throws a cancellation if the cashier
                // declines the total with tip.
                PaymentAdditionalData tips = this.GetTips(sum, order, paymentItem, operationService, context, viewManager);
                SaleRequest request = this.CreateSalesRequest(transactionId, sum, tips, order.Number);
                CancellationTokenSource source = new CancellationTokenSource();
                // The wait window is tied to the token source, so closing it cancels the pending
                // sale.
                WaitWindow waitWindow = VivaWalletPaymentProcessor.StartWaitingWindow(source);
                string error;
                Response response = VivaWallet.VivaWallet.Sale(request, source.Token, out error);
                // The card type is worked out before the error checks, using an empty label when
                // there is no response.
                string cardType = PluginHelpers.GetCardType(response?.ApplicationLabel ?? string.Empty);
                // The window is closed before any failure is thrown, so it never stays open after
                // an error.
                VivaWalletPaymentProcessor.ClosedWaitingWindow(waitWindow);
                if (!string.IsNullOrEmpty(error))
                    throw new PaymentActionFailedException(error, false);
                if (!response.Success)
                    throw new PaymentActionFailedException(response.Message, false);
                // The serialized request and response are stored, and rollback data set, only
                // after the terminal reports success.
                this.CreateEntities(paymentItem.Id, order.Id, cashier, sum, cardType, JsonConvert.SerializeObject(request), JsonConvert.SerializeObject(response), false);
                context.SetRollbackData(response);
                context.SetInfoForReports(response.PrimaryAccountNumberMasked, cardType);
                // Tips are booked only after a successful sale, so no donation is added for a
                // failed charge.
                if (tips != null)
                    this.ProcessTips(response, order, tips, operationService, context);
                // Printing depends on the print_receipt setting. Returning here still runs the
                // finally block's log.
                if (!Settings.Default.print_receipt)
                    return;
                printer.Print(new ReceiptSlip()
                {
                    Doc = response.CreateDoc(sum)
                });
            }
            catch (PaymentActionFailedException ex)
            {
                PluginContext.Log.Error(ex.ToString());
                // Payment failures are rethrown unchanged, while any other exception is wrapped so
                // that callers see a single failure type.
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
                throw new PaymentActionFailedException(ex.Message, false);
            }
            finally
            {
                PluginContext.Log.Info("Pay finish");
            }
        }

        private static void ClosedWaitingWindow(WaitWindow waitWindow)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // The two-second pause runs on the UI thread before the close, keeping the
                    // window visible briefly. Errors while closing are logged, not raised.
                    Thread.Sleep(2000);
                    waitWindow?.Close();
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error(ex.ToString());
                }
            });
        }

        private static WaitWindow StartWaitingWindow(
          CancellationTokenSource source)
        {
            WaitWindow waitWindow = null;
            // Invoke is synchronous, so the captured window reference is set before it is
            // returned.
            Application.Current.Dispatcher.Invoke(() =>
            {
                waitWindow = new WaitWindow(Resource.PleasePresentYourCard);
                waitWindow.Show();
                // Closing the window cancels the sale token unless it is already cancelled; this
                // is how a waiting sale is aborted.
                waitWindow.Closing += (o, e) =>
                {
                    if (source.IsCancellationRequested)
                        return;
                    source.Cancel();
                };
            });
            return waitWindow;
        }

        private SaleRequest CreateSalesRequest(
      Guid transactionId,
      Decimal sum,
      PaymentAdditionalData tipping,
      int orderNumber)
        {
            Decimal tipsAmount = PluginHelpers.GetTipsAmount(tipping);
            // The value from GetIsvAmount is rounded to two decimals and scaled to whole minor
            // units. For example, 1.236 rounds to 1.24 and becomes 124; the cast drops any
            // fraction that remains.
            int isvAmount = (int)(Math.Round(PluginHelpers.GetIsvAmount(sum), 2) * 100M);
            IsvDetails isvDetails = IsvDetails.CreateNew(isvAmount, Settings.Default.terminal_merchant_id, ISVSettings.ISV_sourceCode);
            // Sum and tip go in as separate amounts through ToMoney. The order number forms the
            // reference, so order 57 gives braratro-order-57.
            return SaleRequest.CreateNew(transactionId.ToString(), Settings.Default.terminal_id, "braratro", PluginHelpers.ToMoney(sum), Settings.Default.currency, "braratro-order-" + orderNumber, PluginHelpers.ToMoney(tipsAmount), isvDetails, null);
        }

        private void ProcessTips(
          Response response,
          IOrder order,
          PaymentAdditionalData tipping,
          IOperationService operationService,
          IPaymentDataContext context)
        {
            // Card details are copied in and saved to the context before the settings check, so
            // they are stored even when tips are disabled.
            tipping.CardNumber = response?.PrimaryAccountNumberMasked;
            tipping.CardType = response?.ApplicationLabel;
            context.SetCustomData(PluginHelpers.TrySerialize(tipping));
            if (!Settings.Default.enableTips)
                return;
            PluginContext.Log.Debug("Pay.ProcessTips :: Trying to add tips");
            if (tipping.TipAmount == 0M)
                return;
            PluginContext.Log.Debug(string.Format("Pay.ProcessTips :: Tips amount {0}", tipping.TipAmount));
            // The donation type must be compatible with the order and must accept this processor's
            // external payment type, so the tip is paid through the same processor.
            IDonationType donationType = operationService.GetDonationTypesCompatibleWith(order).FirstOrDefault(dt => dt.PaymentTypes.Any(x => x.Kind == PaymentTypeKind.External && x.Id == VivaWalletPaymentProcessor.PaymentType.Id));
            if (donationType == null)
            {
                PluginContext.Log.Debug("Pay.ProcessTips :: Suitable donationType wasn't found");
            }
            else
            {
                PluginContext.Log.Debug(string.Format("Pay.ProcessTips :: donationType is {0} - {1}", donationType.Name, donationType.Id));
                // Picks the matching payment type inside the chosen donation type; if there is
                // none, this is logged and the tip is not booked.
                IPaymentType donationPayment = donationType.PaymentTypes.FirstOrDefault(x => x.Kind == PaymentTypeKind.External && x.Id == VivaWalletPaymentProcessor.PaymentType.Id);
                if (donationPayment == null)
                {
                    PluginContext.Log.Debug("Pay.ProcessTips :: Selected donationType does'nt contain suitable paymentType");
                }
                else
                {
                    PluginContext.Log.Debug(string.Format("Pay.ProcessTips :: paymentType is {0} - {1}", donationPayment.Name, donationPayment.Id));
                    PluginContext.Log.Debug("Pay.ProcessTips :: Donation adding started");
                    // SilentPay is set before serializing, so the donation's custom data carries
                    // it together with CardNumber and CardType, which PaySilently reads back from
                    // its context.
                    tipping.SilentPay = true;
                    operationService.AddDonation(order, donationType, donationPayment, new ExternalPaymentItemAdditionalData()
                    {
                        CustomData = PluginHelpers.TrySerialize(tipping)
                    }, false, tipping.TipAmount, PluginHelpers.GetCredentials(operationService), null);
                    PluginContext.Log.Debug("Pay.ProcessTips :: Donation adding finished");
                }
            }
        }

        private PaymentAdditionalData GetTips(
          Decimal sum,
          IOrder order,
          IPaymentItem paymentItem,
          IOperationService operationService,
          IPaymentDataContext context,
          IViewManager viewManager)
        {
            Decimal total = sum;
            string customData = context.GetCustomData();
            // A record saved by CollectData is reused; without one, the tip prompt is shown here
            // instead.
            PaymentAdditionalData paymentAdditionalData = (customData == null ? null : PluginHelpers.TryDeserialize<PaymentAdditionalData>(customData)) ?? this.GetPaymentAdditionalData(order, viewManager);
            if (paymentAdditionalData == null)
            {
                operationService.DeletePaymentItem(paymentItem, operationService.GetOrderById(order.Id), PluginHelpers.GetCredentials(operationService));
                throw new PaymentActionFailedException("Tips data not exist.", false);
            }
            if (paymentAdditionalData.TipAmount > 0M)
            {
                // With a sum of 20.00 and a tip of 5.00, the cashier is asked to confirm 25.00.
                // Declining throws a cancellation rather than a failure.
                total += paymentAdditionalData.TipAmount;
                if (!viewManager.ShowYesNoPopup(VivaWalletPaymentProcessor.PaymentSystemName, string.Format(Resource.PaymentProcessor_Pay_TotalWithTipsContinue, total), null, null))
                    throw new PaymentActionCancelledException("Cancelled by user", false);
            }
            return paymentAdditionalData;
        }

        public void PaySilently(
          Decimal sum,
          IOrder order,
          IPaymentItem paymentItem,
          Guid transactionId,
          IPointOfSale pointOfSale,
          IUser cashier,
          IReceiptPrinter printer,
          IPaymentDataContext context)
        {
            PluginContext.Log.Debug("PaySilently :: started.");
            try
            {
                string customData = context.GetCustomData();
                // Expects the record that ProcessTips stored with the card number and type; when
                // it is missing, control goes to the catch.
                PaymentAdditionalData additionalData = customData == null ? null : PluginHelpers.TryDeserialize<PaymentAdditionalData>(customData);
                if (additionalData == null)
                    throw new Exception("PaymentAdditionalData doesn't exist.");
                PluginContext.Log.Debug(additionalData);
                PluginContext.Log.Debug("PaySilently :: (SetInfoForReports) - (" + additionalData?.CardNumber + " / " + additionalData?.CardType + ")");
                context.SetInfoForReports(additionalData?.CardNumber, additionalData?.CardType);
                PluginContext.Log.Debug("PaySilently :: finished.");
            }
            catch (Exception ex)
            {
                // Every exception here is logged and swallowed, so a silent payment does not fail
                // over missing report data.
                PluginContext.Log.Error("PaySilently :: " + ex.Message, ex);
            }
        }
    }
}
