/*
 * Asks the cashier, before a card payment, whether and how to add a tip, and stores the answer as
 * serialized PaymentAdditionalData in the payment context. CollectData builds that record through
 * GetPaymentAdditionalData, which prompts only when the enableTips setting is on and otherwise
 * returns a record with no tip. OnPaymentAdded must run after CollectData has saved the record. It
 * reads the record back and, when a tip was chosen, reduces the new payment item to the order part
 * so that the tip is not counted in the item's sum.
 */
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Helpers;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Resources;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.WpfWindow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin
{
  public sealed partial class VivaWalletPaymentProcessor
  {
    public void CollectData(
      Guid orderId,
      Guid paymentTypeId,
      IUser cashier,
      IReceiptPrinter printer,
      IViewManager viewManager,
      IPaymentDataContext context)
    {
      // The record is saved even when there is no tip, so OnPaymentAdded and GetTips in Pay can
      // read it back instead of prompting again.
      PaymentAdditionalData additionalData = this.GetPaymentAdditionalData(orderId, viewManager);
      context.SetCustomData(PluginHelpers.TrySerialize(additionalData));
    }

    private PaymentAdditionalData GetPaymentAdditionalData(
      Guid orderId,
      IViewManager viewManager)
    {
      // Looks up the order by id through the plugin operations and passes it to the overload that
      // takes the order.
      return this.GetPaymentAdditionalData(PluginContext.Operations.GetOrderById(orderId), viewManager);
    }

    private PaymentAdditionalData GetPaymentAdditionalData(
      IOrder order,
      IViewManager viewManager)
    {
      // The order of these labels fixes the chooser indices handled below: index 0 takes a total
      // that includes the tip, and index 1 takes the tip alone. Index 2 has no case below, so it
      // leaves the tip at zero.
      List<string> stringList = new List<string>()
      {
        Resource.CollectData_AmountWithTipsAmount,
        Resource.CollectData_TipsAmount,
        Resource.CollectData_WithoutTips
      };
      // These defaults are what the method returns when tips are disabled or no entry is accepted.
      PaymentAdditionalData additionalData = new PaymentAdditionalData()
      {
        SilentPay = false,
        TipAmount = 0M
      };
      if (Settings.Default.enableTips)
      {
        Decimal? paidSum = order.Payments?.Sum(x => x.Sum);
        // This is the amount still owed on the order, against which entries are split into order
        // part and tip. For example, ResultSum 50.00 with 30.00 already paid gives 20.00.
        Decimal remainingSum = (order.ResultSum - paidSum) ?? 0.0M;
        string message = string.Format(Resource.CollectData_PayWithTipsOrderSumPayd, order.ResultSum.ToString("0.00"), remainingSum.ToString("0.00"));
        int defaultIndex = -1;
        string footer = null;
        int selectChoice = viewManager.ShowChooserPopup(message, stringList, defaultIndex, ButtonWidth.Wide, footer);
        additionalData.Choice = selectChoice;
        switch (selectChoice)
        {
          case 0:
          case 1:
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            PluginContext.Log.Debug("CollectData :: external screen started");
            KeypadWindow keypadWindow = null;
            // The keypad must be created on the WPF UI thread, so the task marshals onto the
            // application dispatcher. Wait then blocks here until the modal keypad closes, so its
            // result can be read right after.
            Task keypadTask = new Task(() => System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
              try
              {
                keypadWindow = new KeypadWindow(stringList[selectChoice], false, 9);
                keypadWindow.ShowDialog();
                cancellationTokenSource.Cancel();
              }
              catch (Exception ex)
              {
                // A failure while building or showing the keypad is only logged, and the check
                // below then treats it as no tip.
                PluginContext.Log.Info(ex.ToString());
              }
            }));
            keypadTask.Start();
            keypadTask.Wait();
            Decimal result;
            // Only an entry that parses and is strictly positive is used; anything else leaves
            // TipAmount at zero.
            if (keypadWindow != null && Decimal.TryParse(keypadWindow.Result, out result) && result > 0M)
            {
              switch (selectChoice)
              {
                case 0:
                  // With 20.00 remaining, an entry of 25.00 gives a tip of 5.00 and ToPay 20.00.
                  // An entry of 20.00 or less is refused with a popup, and no tip is set.
                  if (result > remainingSum)
                  {
                    additionalData.TipAmount = result - remainingSum;
                    additionalData.ToPay = result - additionalData.TipAmount;
                    break;
                  }
                  viewManager.ShowOkPopup(VivaWalletPaymentProcessor.PaymentSystemName, Resource.CollectData_AmountWithTipsLessOrderSumSumNotAccepted, null);
                  break;
                // Here the entry is the tip itself, so 3.00 gives TipAmount 3.00 while ToPay stays
                // the full remaining amount.
                case 1:
                  additionalData.TipAmount = result;
                  additionalData.ToPay = remainingSum;
                  break;
              }
            }
            break;
        }
        PluginContext.Log.Debug("CollectData :: external screen finished");
        // The confirmation popup appears only when a tip was accepted.
        if (additionalData.TipAmount > 0M)
        {
          string tipMessage = string.Format(Resource.CollectData_YourTipping, additionalData.TipAmount.ToString("0.00"));
          viewManager.ShowOkPopup(VivaWalletPaymentProcessor.PaymentSystemName, tipMessage, null);
        }
      }
      return additionalData;
    }

    public void OnPaymentAdded(
      IOrder order,
      IPaymentItem paymentItem,
      IUser cashier,
      IOperationService operationService,
      IReceiptPrinter printer,
      IViewManager viewManager,
      IPaymentDataContext context)
    {
      // Reads the record CollectData saved. Without it, the payment item just added is deleted
      // before the failure is thrown, so no item is left in the order without tip data.
      string customData = context.GetCustomData();
      PaymentAdditionalData additionalData = customData == null ? null : PluginHelpers.TryDeserialize<PaymentAdditionalData>(customData);
      if (additionalData == null)
      {
        operationService.DeletePaymentItem(paymentItem, operationService.GetOrderById(order.Id), PluginHelpers.GetCredentials(operationService));
        throw new Brarovo.Front.Api.Exceptions.PaymentActionFailedException("Tipping data not exist.", false);
      }
      // With a tip, the item sum is set to ToPay, the order part alone, because Pay sends the tip
      // separately to the terminal and books it as a donation.
      if (additionalData.TipAmount > 0M)
        operationService.ChangePaymentItemSum(additionalData.ToPay, null, null, paymentItem, operationService.GetOrderById(order.Id), PluginHelpers.GetCredentials(operationService));
    }
  }
}
