/*
 * Newtonsoft.Json reads and writes amount, currency, exchange rate and markup under the
 * lower-camel-case names in the attributes.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Models
{
    public class DccDetails
    {
        [JsonProperty("amount")]
        public double Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("exchangeRate")]
        public double ExchangeRate { get; set; }

        [JsonProperty("markup")]
        public double Markup { get; set; }
    }
}
