/*
 * JSON data shapes for requests: Base carries session, terminal, cash register, amount, currency,
 * merchant reference and tip, and nests an IsvDetails object under "isvDetails". Newtonsoft.Json
 * maps each property to the camel-case name in its JsonProperty attribute. When IsvDetails is read
 * back, it is built through its annotated constructor. ISVSettings holds static credentials that
 * are filled once, before the class is first used, from application settings and
 * EncrytptedParameters.Data.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Encrypt;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet
{
    public class Base
    {
        /// <summary>
        /// The public parameterless constructor lets Newtonsoft.Json create an empty Base and then
        /// fill each property through its setter.
        /// </summary>
        public Base() { }

        public Base(string sessionId, string terminalId, string cashRegisterId, 
            int amount, string currencyCode, string merchantReference, int tipAmount, IsvDetails isvDetails)
        {
            this.SessionId = sessionId;
            this.TerminalId = terminalId;
            this.CashRegisterId = cashRegisterId;
            this.Amount = amount;
            this.CurrencyCode = currencyCode;
            this.MerchantReference = merchantReference;
            this.TipAmount = tipAmount;
            this.IsvDetails = isvDetails;
        }

        [JsonProperty(PropertyName = "sessionId")] public string SessionId { get; set; }

        [JsonProperty(PropertyName = "terminalId")] public string TerminalId { get; set; }

        [JsonProperty(PropertyName = "cashRegisterId")]

        public string CashRegisterId { get; set; }

        [JsonProperty(PropertyName = "amount")] public int Amount { get; set; }

        [JsonProperty(PropertyName = "currencyCode")] public string CurrencyCode { get; set; }
        [JsonProperty(PropertyName = "merchantReference")] public string MerchantReference { get; set; }
        [JsonProperty(PropertyName = "tipAmount")] public int TipAmount { get; set; }
        [JsonProperty(PropertyName = "isvDetails")] public IsvDetails IsvDetails { get; set; }


    }

    public class IsvDetails
    {
        /// <summary>
        /// Nullable, so the amount can be left unset; with default settings Newtonsoft.Json writes
        /// it as null.
        /// </summary>
        [JsonProperty(PropertyName = "amount")]
        public int? Amount { get; set; }

        [JsonProperty(PropertyName = "terminalMerchantId")]
        public string TerminalMerchantId { get; set; }

        [JsonProperty(PropertyName = "sourceCode")]
        public string SourceCode { get; set; }

        /// <summary>
        /// JsonConstructor makes Newtonsoft.Json deserialize through this constructor instead of
        /// the empty one. It matches JSON names to parameter names without regard to case.
        /// </summary>
        [JsonConstructor]
        public IsvDetails(int? amount, string terminalMerchantId, string sourceCode)
        {
            Amount = amount;
            TerminalMerchantId = terminalMerchantId;
            SourceCode = sourceCode;
        }

        public IsvDetails()
        {
        }

        internal static IsvDetails CreateNew(int? amount, string terminalMerchantId, string sourceCode)
        {
            return new IsvDetails(amount,terminalMerchantId,sourceCode);
        }
    }

    public static class ISVSettings
    {
        /// <summary>
        /// Chosen once at type initialization, so changing Demo afterwards leaves this value as it
        /// was unless the setter is called.
        /// </summary>
        public static string ISV_clientId { get; set; } = Settings.Default.Demo ? Settings.Default.DemoISV_clientId : Settings.Default.ISV_clientId;
        /// <summary>
        /// If reading EncrytptedParameters.Data throws here, the type initializer fails and every
        /// later access to ISVSettings throws TypeInitializationException.
        /// </summary>
        public static string ISV_clientSecret { get; set; } = EncrytptedParameters.Data.client_secret;
        public static string ISV_sourceCode { get; set; } = EncrytptedParameters.Data.source;
    }
}
