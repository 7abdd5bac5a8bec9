/*
 * Tells the host whether a payment may run without UI, by reading the SilentPay flag from the JSON
 * custom data held in the payment's data context.
 */
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Helpers;
using System;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin
{
  public sealed partial class VivaWalletPaymentProcessor
  {
    /// <summary>
    /// Returns true only when the serialized PaymentAdditionalData carries SilentPay; missing or
    /// undeserializable data is logged and yields false rather than throwing.
    /// </summary>
    public bool CanPaySilently(
      Decimal sum,
      Guid? orderId,
      Guid paymentTypeId,
      IPaymentDataContext context)
    {
      PluginContext.Log.Debug("CanPaySilently :: started.");
      bool result = false;
      try
      {
        string customData = context.GetCustomData();
        // Null custom data skips deserialization and falls into the same thrown-and-caught path as
        // data that does not deserialize.
        PaymentAdditionalData additionalData = customData == null ? null : PluginHelpers.TryDeserialize<PaymentAdditionalData>(customData);
        if (additionalData == null)
          throw new Exception("PaymentAdditionalData not exist.");
        PluginContext.Log.Debug("CanPaySilently :: PaymentAdditionalData exist.");
        result = additionalData.SilentPay;
      }
      catch (Exception ex)
      {
        PluginContext.Log.Error("CanPaySilently :: " + ex.Message, ex);
      }
      // The result is logged on every path, including the failure path, where it stays false.
      PluginContext.Log.Debug(string.Format("CanPaySilently :: finished with result {0}.", result));
      return result;
    }
  }
}
