/*
 * Gathers shared plug-in steps: pin-based operator authentication, JSON conversion, ISV fee
 * calculation and XML receipt building. GetIsvAmount and ParseAmount read the static
 * EncrytptedParameters.Data on each call. CreateDoc calls SetReceipt once for each receipt copy.
 * Card names and the currency label come from Settings.Default.
 */
using System;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Encrypt;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet;
using System.Windows;
using System.Xml.Linq;
using System.Globalization;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Helpers
{
    internal static class PluginHelpers
    {       
        // The plug-in user's pin is the operator's setting.
        private static string Pin => Settings.Default.pin;
        
        /// <summary>
        /// A null service throws ArgumentNullException; an AuthenticationException is logged as a
        /// warning and then rethrown.
        /// </summary>
        internal static Data.Security.ICredentials GetCredentials(this IOperationService operationService)
        {
            if (operationService == null)
            {
                throw new ArgumentNullException(nameof(operationService));
            }

            try
            {
                return operationService.AuthenticateByPin(Pin);
            }
            catch (AuthenticationException)
            {
                PluginContext.Log.Warn("Cannot authenticate. Check pin for plugin user.");
                throw;
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so a failure shows only as an empty string.
        /// </summary>
        internal static string TrySerialize<TRequest>(this TRequest cls) where TRequest : class
        {
            var jsonString = string.Empty;

            try
            {
                jsonString = JsonConvert.SerializeObject(cls);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{nameof(TrySerialize)} :: {e.Message}", e);
            }

            return jsonString;
        }

        /// <summary>
        /// Unlike TrySerialize, errors are logged and then rethrown.
        /// </summary>
        internal static TResponse TryDeserialize<TResponse>(this string jsonString)
            where TResponse : class
        {
            try
            {
                return JsonConvert.DeserializeObject<TResponse>(jsonString);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{nameof(TryDeserialize)} :: {e.Message}", e);
                throw;
            }
        }

        /// <summary>
        /// When amount is set, type 0 makes it a percent of sum and type 1 a fixed fee; any other
        /// type yields zero. Example: sum 50 with amount "2.5" gives 1.25 for type 0 and 2.5 for
        /// type 1. Without amount, the result is fixed_amount plus percent_amount of sum, and a
        /// missing value counts as zero: sum 20, fixed "0.30" and percent "1.5" give 0.30 + 0.30 =
        /// 0.60.
        /// </summary>
        internal static decimal GetIsvAmount(decimal sum)
        {
            if (!string.IsNullOrEmpty(EncrytptedParameters.Data.amount))
            {
                var amount= ParseAmount(EncrytptedParameters.Data.amount);                            

                // Percent
                if (EncrytptedParameters.Data.type == 0)
                {
                    return sum * amount / 100;
                }

                // Fixed
                if (EncrytptedParameters.Data.type == 1)
                {
                    return amount;
                }
            }
            else
            {
                // fixed_amount
                var fixed_amount = ParseAmount(EncrytptedParameters.Data.fixed_amount ?? "0.00");

                // percent_amount
                var percent_amount = sum * ParseAmount(EncrytptedParameters.Data.percent_amount ?? "0.00") / 100;

                return fixed_amount + percent_amount;
            }

            return decimal.Zero;
        }

        /// <summary>
        /// Truncates toward zero into minor units, so 12.345 becomes 1234; a result beyond the int
        /// range throws OverflowException.
        /// </summary>
        internal static int ToMoney(this decimal value)
        {
            return (int)(value * 100);
        }

        /// <summary>
        /// Writes the merchant copy, a cut, then the customer copy, and each copy stamps its own
        /// DateTime.Now.
        /// </summary>
        internal static XElement CreateDoc(this VivaWallet.Response response, decimal sum)
        {
            var doc = new XElement("doc");

            doc.Add(new XElement("center", "MERCHANT RECEIPT"));
            SetReceipt(doc, response, sum);
            doc.Add(new XElement("cut"));

            doc.Add(new XElement("center", "CUSTOMER RECEIPT"));
            SetReceipt(doc, response, sum);
            
            return doc;
        }

        /// <summary>
        /// The first configured type, in list order, that occurs case-insensitively inside
        /// card_type wins and is returned in its configured spelling, so "VISA DEBIT" gives "visa".
        /// Text with no match comes back unchanged.
        /// </summary>
        internal static string GetCardType(string card_type)
        {
            foreach (var type in Settings.Default.card_types)
            {
                if (card_type.ToLower().Contains(type.ToLower()))
                {
                    return type;
                }
            }

            return card_type;
        }

        /// <summary>
        /// A null tipping object counts as no tip.
        /// </summary>
        internal static decimal GetTipsAmount(PaymentAdditionalData tipping)
        {
            if (tipping != null)
            {
                return tipping.TipAmount;
            }

            return decimal.Zero;
        }

        /// <summary>
        /// Writes one receipt block, and AUTH and the order code print empty when they are missing.
        /// </summary>
        private static void SetReceipt(XElement doc, VivaWallet.Response response, decimal sum)
        {            
            doc.Add(new XElement("center", DateTime.Now.ToString()));
            
            doc.Add(new XElement("center", response.ApplicationLabel));
            doc.Add(new XElement("center", response.PrimaryAccountNumberMasked));
            doc.Add(new XElement("center", "SALE:"));
            doc.Add(new XElement("center", response.Amount + " " + Settings.Default.currency));
            doc.Add(new XElement("pair", new XAttribute("left", "SUM"), new XAttribute("right", string.Format("{0} {1}", sum, Settings.Default.currency))));
            doc.Add(new XElement("center", "Transaction approved"));
            doc.Add(new XElement("pair", new XAttribute("left", "TID"), new XAttribute("right", response.TerminalId.Trim())));
            doc.Add(new XElement("pair", new XAttribute("left", "RRN"), new XAttribute("right", response.RetrievalReferenceNumber)));
            doc.Add(new XElement("pair", new XAttribute("left", "AUTH"), new XAttribute("right", response?.AuthorizationId?.Trim() ?? string.Empty)));
            doc.Add(new XElement("pair", new XAttribute("left", "Order code"), new XAttribute("right", response?.OrderCode?.Trim() ?? string.Empty)));
        }

        /// <summary>
        /// Both '.' and ',' become the current culture's decimal separator, so "1.5" and "1,5"
        /// parse to the same value. Non-numeric text makes decimal.Parse throw.
        /// </summary>
        private static decimal ParseAmount(string amount)
        {
            return decimal.Parse(amount.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
        }
    }
}
