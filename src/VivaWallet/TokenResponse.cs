/*
 * Holds the token reply that Auth deserializes, with property names equal to its JSON keys.
 */
namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet
{
    internal class TokenResponse
    {
        public string access_token { get; set; }

        public int expires_in { get; set; }

        public string token_type { get; set; }

        public string scope { get; set; }
    }
}
