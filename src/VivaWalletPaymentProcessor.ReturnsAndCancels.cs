/*
 * Holds the payment processor's refund and cancel hooks, of which only ReturnPayment does real
 * work. It reads the earlier response from the payment's rollback data, builds a refund request
 * with CreateRefundRequest, and shows a wait window on the WPF dispatcher whose closing cancels
 * the terminal call. It then sends the refund through VivaWallet.Refund and, on success, records
 * it via CreateEntities, writes the refund response to the context and may print a receipt. The
 * other hooks throw a not-supported exception, return false or do nothing.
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
using System.Threading;
using System.Windows;
using Application = System.Windows.Application;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin
{
    public sealed partial class VivaWalletPaymentProcessor
    {
        /// <summary>
        /// An interactive emergency cancel always fails with NotImplementedException carrying the
        /// OperationNotSupported text; only the silent form returns normally.
        /// </summary>
        public void EmergencyCancelPayment(
      Decimal sum,
      Guid? orderId,
      Guid paymentTypeId,
      Guid transactionId,
      IPointOfSale pointOfSale,
      IUser cashier,
      IReceiptPrinter printer,
      IViewManager viewManager,
      IPaymentDataContext context)
        {
            throw new NotImplementedException(Resource.OperationNotSupported);
        }

        /// <summary>
        /// Does nothing, so a silent emergency cancel always succeeds without contacting the
        /// terminal.
        /// </summary>
        public void EmergencyCancelPaymentSilently(
          Decimal sum,
          Guid? orderId,
          Guid paymentTypeId,
          Guid transactionId,
          IPointOfSale pointOfSale,
          IUser cashier,
          IReceiptPrinter printer,
          IPaymentDataContext context)
        {
        }

        public bool OnPreliminaryPaymentEditing(
          IOrder order,
          IPaymentItem paymentItem,
          IUser cashier,
          IOperationService operationService,
          IReceiptPrinter printer,
          IViewManager viewManager,
          IPaymentDataContext context)
        {
            // Always false, without touching the order or the terminal.
            return false;
        }

        public void ReturnPaymentWithoutOrder(
          Decimal sum,
          Guid? orderId,
          Guid paymentTypeId,
          IPointOfSale pointOfSale,
          IUser cashier,
          IReceiptPrinter printer,
          IViewManager viewManager)
        {
            // Refunds without an order are refused with the same not-supported exception.
            throw new NotImplementedException(Resource.OperationNotSupported);
        }

        public void ReturnPaymentSilently(
          Decimal sum,
          Guid? orderId,
          Guid paymentTypeId,
          Guid transactionId,
          IPointOfSale pointOfSale,
          IUser cashier,
          IReceiptPrinter printer,
          IPaymentDataContext context)
        {
            // Silent refunds are refused too, so ReturnPayment is the only refund path that
            // reaches the terminal.
            throw new NotImplementedException(Resource.OperationNotSupported);
        }

        /// <summary>
        /// Deleting a payment contacts neither the terminal nor local storage.
        /// </summary>
        public void OnPaymentDeleting(
          IOrder order,
          IPaymentItem paymentItem,
          IUser cashier,
          IOperationService operationService,
          IReceiptPrinter printer,
          IViewManager viewManager,
          IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Nothing is stored when the payment entity cannot be created; the transaction row is only
        /// inserted after the payment row.
        /// </summary>
        private void CreateEntities(
          Guid paymentItemId,
          Guid orderId,
          IUser cashier,
          Decimal sum,
          string cardTypeResp,
          string request,
          string response,
          bool isRefund)
        {
            PaymentEntity paymentEntity = StorageHelper.CreatePaymentEntity(paymentItemId, orderId, cashier, VivaWalletPaymentProcessor.PaymentSystemKey, sum, cardTypeResp, isRefund);
            // The transaction record keeps the request and response text exactly as passed in;
            // ReturnPayment passes both as JSON.
            TransactionEntity transactionEntity = StorageHelper.CreateTransactionEntity(paymentItemId, request, response, isRefund);
            if (paymentEntity == null)
                return;
            this.Storage.InsertOrUpdate(paymentEntity);
            this.Storage.Insert(transactionEntity);
        }

        public void ReturnPayment(
          Decimal sum,
          Guid? orderId,
          Guid paymentTypeId,
          Guid transactionId,
          IPointOfSale pointOfSale,
          IUser cashier,
          IReceiptPrinter printer,
          IViewManager viewManager,
          IPaymentDataContext context)
        {
            Extensions.WatchTimer(() =>
            {
                PluginContext.Log.Info(string.Format("Start return payment for order #{0}, the amount is {1}", orderId, sum));
                Response rollbackData = context.GetRollbackData<Response>();
                // A refund needs the SessionId of the original sale taken from rollback data;
                // without it the refund fails before any UI is shown.
                if (rollbackData == null || string.IsNullOrEmpty(rollbackData.SessionId))
                    throw new PaymentActionFailedException(Resource.OperationNotFoundInLocalDb, false);
                // Everything inside this try reaches the host as a PaymentActionFailedException
                // with canRetry false. Those already of that type are rethrown unchanged, and any
                // other exception is logged and wrapped with its message.
                try
                {
                    // A null orderId makes .Value throw here, and the general catch turns that
                    // into a PaymentActionFailedException.
                    IOrder orderById = PluginContext.Operations.GetOrderById(orderId.Value);
                    // The original tip is added back into the refund amount, so the refund covers
                    // both the order sum and the tip.
                    int tipAmount = rollbackData?.TipAmount ?? 0;
                    SaleRequest refundRequest = this.CreateRefundRequest(rollbackData.SessionId, sum, tipAmount, orderById.Number);
                    // Closing the wait window, whether by the user or by CloseWindow, cancels this
                    // token, which is the one handed to Refund. Closing it while the refund is
                    // pending therefore signals cancellation to the terminal call.
                    CancellationTokenSource source = new CancellationTokenSource();
                    WaitWindow waitWindow = null;
                    // Invoke runs the block synchronously on the WPF dispatcher thread, where the
                    // window must be created and shown, so waitWindow is already set when Invoke
                    // returns.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        waitWindow = new WaitWindow("Please wait");
                        waitWindow.Show();
                        waitWindow.Closing += (o, e) =>
                        {
                            // The handler cancels at most once. When CloseWindow closes the window
                            // after Refund has returned, the token it cancels is no longer in use.
                            if (source.IsCancellationRequested)
                                return;
                            source.Cancel();
                        };
                    });
                    // In cash-only refund mode, the device is not contacted and nothing is stored,
                    // yet the method still returns successfully.
                    if (Settings.Default.onlyCashRefunds)
                    {
                        PluginContext.Log.Info("onlyCashRefunds = true, refund command didn't send to device");
                        // In this branch the method returns with the rollback data left as read
                        // and no receipt printed.
                        VivaWalletPaymentProcessor.CloseWindow(waitWindow);
                    }
                    else
                    {
                        string error;
                        // Failures come back either through the error out-parameter or through a
                        // response whose Success is false; the error is checked first.
                        Response refundResponse = VivaWallet.VivaWallet.Refund(refundRequest, source.Token, out error);
                        string cardType;
                        // Falls back to the original sale's card label when the refund response
                        // carries none.
                        if (refundResponse == null || string.IsNullOrEmpty(refundResponse?.ApplicationLabel))
                            cardType = PluginHelpers.GetCardType(rollbackData?.ApplicationLabel ?? string.Empty);
                        else
                            cardType = PluginHelpers.GetCardType(refundResponse?.ApplicationLabel);
                        // The window is closed before the result checks, so it is already gone
                        // when a failure is thrown.
                        VivaWalletPaymentProcessor.CloseWindow(waitWindow);
                        if (!string.IsNullOrEmpty(error))
                            throw new PaymentActionFailedException(error, false);
                        if (!refundResponse.Success)
                            throw new PaymentActionFailedException(refundResponse.Message, false);
                        // Refund records are keyed by this transactionId, not by a payment item
                        // id.
                        this.CreateEntities(transactionId, orderId.Value, cashier, sum, cardType, JsonConvert.SerializeObject(refundRequest), JsonConvert.SerializeObject(refundResponse), true);
                        // The refund response is written as this payment's rollback data, where
                        // the sale's response was read from above.
                        context.SetRollbackData(refundResponse);
                        // The masked card number and the card type are handed to the host for its
                        // reports.
                        context.SetInfoForReports(refundResponse.PrimaryAccountNumberMasked, cardType);
                        // This return leaves only the lambda given to WatchTimer, so the finally
                        // block still logs the finish.
                        if (!Settings.Default.print_receipt)
                            return;
                        printer.Print(new ReceiptSlip()
                        {
                            Doc = refundResponse.CreateDoc(sum)
                        });
                    }
                }
                catch (PaymentActionFailedException ex)
                {
                    PluginContext.Log.Error(ex.ToString());
                    throw;
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error(ex.ToString());
                    throw new PaymentActionFailedException(ex.Message, false);
                }
                finally
                {
                    PluginContext.Log.Info("Return payment finish");
                }
            });
        }

        /// <summary>
        /// Closes the window on the dispatcher thread. A null window is skipped, and an exception
        /// from Close is logged and dropped, so closing never replaces the refund's own outcome.
        /// </summary>
        private static void CloseWindow(WaitWindow waitWindow)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    waitWindow?.Close();
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error(ex.ToString());
                }
            });
        }

        /// <summary>
        /// Builds a fresh sale-style request for a refund. It takes a new GUID as its id, the
        /// terminal id and currency from settings, and a reference made from the order number; for
        /// example, order 57 gives "braratro-order-57".
        /// </summary>
        private SaleRequest CreateRefundRequest(
          string paymentSessionId,
          Decimal sum,
          int tipAmount,
          int orderNumber)
        {
            // The ISV details carry the merchant id from settings and the ISV source code.
            IsvDetails isvDetails = IsvDetails.CreateNew(0, Settings.Default.terminal_merchant_id, ISVSettings.ISV_sourceCode);
            // Adds the tip amount from the sale response to the refund sum, e.g. 30.00 is 3000
            // minor units, plus a tip of 500 gives 3500. The separate tip field is sent as 0, and
            // the session id links the refund to the original sale.
            return SaleRequest.CreateNew(Guid.NewGuid().ToString(), Settings.Default.terminal_id, "braratro", PluginHelpers.ToMoney(sum) + tipAmount, Settings.Default.currency, "braratro-order-" + orderNumber, 0, isvDetails, paymentSessionId);
        }
    }
}
