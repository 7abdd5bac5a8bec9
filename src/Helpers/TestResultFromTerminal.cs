/*
 * Holds one fixed JSON payment-terminal response as a compile-time constant on a struct that has
 * no other members.
 */
namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Helpers
{
    /// <summary>
    /// The struct has no fields or instance state, so callers read the constant through the type
    /// name.
    /// </summary>
    struct TestResultFromTerminal
    {
        /// <summary>
        /// The JSON has "success" set to true and "abortOperation" set to false, with an amount of
        /// 1 and a tipAmount of 0. Because it is a const, any code that reads it gets this exact
        /// text.
        /// </summary>
        internal const string SuccessResult = "{\"sessionId\":\"90270c2f-6cf0-47fd-a953-48de4ca77c73\",\"terminalId\":\"16235398\",\"cashRegisterId\":\"braratro\",\"amount\":1,\"currencyCode\":\"826\",\"merchantReference\":\"braratro-order-6\",\"customerTrns\":null,\"showReceipt\":null,\"showTransactionResult\":null,\"tipAmount\":0,\"success\":true,\"eventId\":0,\"authorizationId\":\"545119\",\"transactionId\":\"fd419cdd-539a-465e-9b3e-0c4f44879a40\",\"transactionTypeId\":5,\"retrievalReferenceNumber\":424213920221,\"panEntryMode\":\"07\",\"applicationLabel\":\"Visa DEBIT\",\"aid\":\"A0000000031010\",\"primaryAccountNumberMasked\":\"483192******3905\",\"transactionDateTime\":\"2024-08-29T13:10:50.833000Z\",\"abortOperation\":false,\"abortAckTime\":null,\"abortSuccess\":false,\"loyaltyInfo\":null,\"verificationMethod\":\"CONTACTLESS - NO CVM\",\"tid\":\"16235398\",\"shortOrderCode\":\"4242147527\",\"installments\":0,\"message\":\"Transaction successful\",\"preauth\":false,\"referenceNumber\":920221,\"orderCode\":\"4242147527235398\",\"isvDetails\":{\"amount\":0,\"merchantId\":null,\"sourceCode\":\"4715\",\"merchantSourceCode\":null},\"aadeTransactionId\":null,\"dccDetails\":null}";
    }
}
