/*
 * Carries the terminal service's JSON reply about a session, adding result, card, abort and order
 * fields to the ones Base holds. Newtonsoft builds it through the attributed constructor, which
 * hands the eight shared values to Base and assigns the rest to properties whose JsonProperty
 * names match the reply's keys. VivaWallet reads it from session polls, where a non-empty Message
 * ends the polling, and from error bodies, where only Message is used.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Models;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet
{
    public class Response : Base
    {
        /// <summary>
        /// Leaves every field at its default; deserialization goes through the attributed
        /// constructor below instead.
        /// </summary>
        public Response() : base()
        {
        }

        /// <summary>
        /// Newtonsoft pairs each parameter with the same-named property, so the keys in the
        /// JsonProperty attributes feed them. A key the reply lacks arrives as the type's default:
        /// a body without success or amount gives false and 0, and one without eventId gives null.
        /// </summary>
        [JsonConstructor]
        public Response(string sessionId, string terminalId, string cashRegisterId, int amount, string currencyCode, string merchantReference, object customerTrns,
            object showReceipt, object showTransactionResult, int tipAmount, bool success, int? eventId, string authorizationId, string transactionId, string transactionTypeId,
            long? retrievalReferenceNumber, string panEntryMode, string applicationLabel, string aid, string primaryAccountNumberMasked, System.DateTime? transactionDateTime,
            bool abortOperation, object abortAckTime, bool? abortSuccess, object loyaltyInfo, string verificationMethod, string tid, string shortOrderCode, int? installments,
            string message, bool preauth, int? referenceNumber, string orderCode, int? transactionEventId, string cardType, string bankId, IsvDetails isvDetails, object aadeTransactionId,
            object aadeResultCommand, DccDetails dccDetails, int? surchargeAmount)
            : base(sessionId, terminalId, cashRegisterId, amount, currencyCode, merchantReference, tipAmount, isvDetails)
        {
            // Copies the remaining thirty-three values; the eight shared ones were already passed
            // to Base.
            PrimaryAccountNumberMasked = primaryAccountNumberMasked;
            RetrievalReferenceNumber = retrievalReferenceNumber;
            ShowTransactionResult = showTransactionResult;
            TransactionDateTime = transactionDateTime;
            TransactionEventId = transactionEventId;
            VerificationMethod = verificationMethod;
            TransactionTypeId = transactionTypeId;
            AadeTransactionId = aadeTransactionId;
            AadeResultCommand = aadeResultCommand;
            ApplicationLabel = applicationLabel;
            ReferenceNumber = referenceNumber;
            SurchargeAmount = surchargeAmount;
            AuthorizationId = authorizationId;
            ShortOrderCode = shortOrderCode;
            AbortOperation = abortOperation;
            TransactionId = transactionId;
            CustomerTrns = customerTrns;
            PanEntryMode = panEntryMode;
            AbortAckTime = abortAckTime;
            AbortSuccess = abortSuccess;
            Installments = installments;
            ShowReceipt = showReceipt;
            LoyaltyInfo = loyaltyInfo;
            DccDetails = dccDetails;
            OrderCode = orderCode;
            CardType = cardType;
            Success = success;
            EventId = eventId;
            Message = message;
            Preauth = preauth;
            BankId = bankId;
            Aid = aid;
            Tid = tid;
        }

        /// <summary>
        /// Typed as object, so whatever JSON value arrives is kept as Newtonsoft produces it and
        /// must be inspected before use; the same holds for the other object properties below.
        /// </summary>
        [JsonProperty("customerTrns")]
        public object CustomerTrns { get; set; }

        [JsonProperty("showReceipt")]
        public object ShowReceipt { get; set; }

        [JsonProperty("showTransactionResult")]
        public object ShowTransactionResult { get; set; }

        /// <summary>
        /// Non-nullable, so a reply with no success key reads as false, the same as an explicit
        /// failure.
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// Nullable ints like this one keep an absent key distinct from zero.
        /// </summary>
        [JsonProperty("eventId")]
        public int? EventId { get; set; }

        [JsonProperty("authorizationId")]
        public string AuthorizationId { get; set; }

        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }

        [JsonProperty("transactionTypeId")]
        public string TransactionTypeId { get; set; }

        [JsonProperty("retrievalReferenceNumber")]
        public long? RetrievalReferenceNumber { get; set; }

        [JsonProperty("panEntryMode")]
        public string PanEntryMode { get; set; }

        [JsonProperty("applicationLabel")]
        public string ApplicationLabel { get; set; }

        [JsonProperty("aid")]
        public string Aid { get; set; }

        [JsonProperty("primaryAccountNumberMasked")]
        public string PrimaryAccountNumberMasked { get; set; }

        [JsonProperty("transactionDateTime")]
        public System.DateTime? TransactionDateTime { get; set; }

        /// <summary>
        /// AbortSuccess is nullable, so an absent value stays distinct from false, while
        /// AbortOperation falls back to false.
        /// </summary>
        [JsonProperty("abortOperation")]
        public bool AbortOperation { get; set; }

        [JsonProperty("abortAckTime")]
        public object AbortAckTime { get; set; }

        [JsonProperty("abortSuccess")]
        public bool? AbortSuccess { get; set; }

        [JsonProperty("loyaltyInfo")]
        public object LoyaltyInfo { get; set; }

        [JsonProperty("verificationMethod")]
        public string VerificationMethod { get; set; }

        [JsonProperty("tid")]
        public string Tid { get; set; }

        [JsonProperty("shortOrderCode")]
        public string ShortOrderCode { get; set; }

        [JsonProperty("installments")]
        public int? Installments { get; set; }

        /// <summary>
        /// The poll loop in VivaWallet returns this object as soon as Message is non-empty. Auth
        /// uses Message as the error text for a failed token request, falling back to the raw body.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("preauth")]
        public bool Preauth { get; set; }

        [JsonProperty("referenceNumber")]
        public int? ReferenceNumber { get; set; }

        [JsonProperty("orderCode")]
        public string OrderCode { get; set; }

        [JsonProperty("transactionEventId")]
        public int? TransactionEventId { get; set; }

        [JsonProperty("cardType")]
        public string CardType { get; set; }

        [JsonProperty("bankId")]
        public string BankId { get; set; }

        [JsonProperty("aadeTransactionId")]
        public object AadeTransactionId { get; set; }

        [JsonProperty("aadeResultCommand")]
        public object AadeResultCommand { get; set; }

        /// <summary>
        /// DccDetails, like the IsvDetails passed to Base, is a nested object deserialized by its
        /// own type.
        /// </summary>
        [JsonProperty("dccDetails")]
        public DccDetails DccDetails { get; set; }

        [JsonProperty("surchargeAmount")]
        public int? SurchargeAmount { get; set; }
    }
}
