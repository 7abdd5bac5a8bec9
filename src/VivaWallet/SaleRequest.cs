/*
 * Builds the body posted to start a sale or refund: Base's eight fields plus parentSessionId. The
 * constructor is private, so other code creates one through CreateNew, while the JsonConstructor
 * attribute still lets Newtonsoft build one from JSON.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet
{
    internal class SaleRequest : Base
    {
        [JsonProperty(PropertyName = "parentSessionId")]
        public string ParentSessionId { get; private set; }

        [JsonConstructor]
        private SaleRequest(string sessionId, string terminalId, string cashRegisterId, int amount, string currencyCode,
            string merchantReference, int tipAmount, IsvDetails isvDetails, string parentSessionId)
            : base(sessionId, terminalId, cashRegisterId, amount, currencyCode, merchantReference, tipAmount, isvDetails)
        {
            ParentSessionId = parentSessionId;
        }

        /// <summary>
        /// Passes its arguments straight through; POST serializes with nulls included, so a null
        /// parentSessionId is sent as an explicit null.
        /// </summary>
        internal static SaleRequest CreateNew(string sessionId, string terminalId, string cashRegisterId,
            int amount, string currencyCode, string merchantReference, int tipAmount, 
            IsvDetails isvDetails, string parentSessionId)
        {
            return new SaleRequest(
                sessionId,
                terminalId,
                cashRegisterId,
                amount,
                currencyCode,
                merchantReference,
                tipAmount,
                isvDetails,
                parentSessionId);
        }
    }
}
