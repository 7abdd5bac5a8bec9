// The ISV's parameters (client secret, source code and ISV fee) are kept encrypted, and neither
// they nor their decoding are part of these sources. Nothing here decodes them and no plain values
// stand in their place: every field stays unset, so the ISV fee is 0 and no secret or source code
// is sent.
namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Encrypt
{
    internal static class EncrytptedParameters
    {
        internal static readonly Parameters Data = new Parameters();

        internal sealed class Parameters
        {
            public string client_secret;

            public string source;

            /// <summary> Fee read according to type; when empty, fixed_amount plus percent_amount applies. </summary>
            public string amount;

            /// <summary> 0: amount is a percent of the sum, 1: amount is fixed. </summary>
            public int type;

            public string fixed_amount;

            public string percent_amount;
        }
    }
}
