using System.Runtime.Serialization;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Enums
{
    /// <summary>
    /// Terminal operation; the EnumMember value ends the transaction path, e.g.
    /// "/ecr/isv/v1/transactions:sale".
    /// </summary>
    internal enum PaymentType
    {
        [EnumMember(Value = "sale")]
        Sale,

        [EnumMember(Value = "refund")]
        Refund
    }
}
