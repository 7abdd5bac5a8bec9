/*
 * Runs card sales and refunds on a Viva Wallet terminal through its cloud ISV API. StartProcessing
 * first gets an OAuth client-credentials token from Auth and posts the sale request to open a
 * terminal session. It then polls that session with GET until a response carries a message, the
 * configured timeout runs out or the caller's token is cancelled; in the last two cases
 * StopProcessing sends a DELETE to cancel the session. Errors travel back through an out string
 * error rather than through exceptions, and status text reaches the UI through the
 * OperationStatusUpdate event. Response, SaleRequest and TokenResponse are the JSON shapes
 * exchanged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Enums;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Extension;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Resources;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet
{
    internal sealed class VivaWallet
    {
        private static readonly ILog _log = PluginContext.Log;
        
        /// <summary>
        /// Auth retries only while the server answers with HTML, and each retry waits _requestDelay
        /// times the attempt number.
        /// </summary>
        private const int _maxCount = 3; // Количество запросов на получения токена
        /// <summary>
        /// Used as the back-off unit in Auth and as the fixed pause at the start of every GET.
        /// </summary>
        private const int _requestDelay = 1000; // 1 sec
        private const int MaxWaitingTimeAttempt = 5; // максимальное количество попыток связаться с сервером если таймаут, что бы не обивать об него все операции и не заниматься провеской сессионный платежей
        private const int SessionIsBeginProcessed = 202; // Код состояния сообщения о том, что сессия взята в обработку
        
        /// <summary>
        /// Pause at the end of each poll round, added to the one-second wait inside GET, so a round
        /// that gets a 2xx answer with no message takes about two seconds plus the request time.
        /// </summary>
        private const int WaitingTimeBeforeRequest = 1000;
        /// <summary>
        /// Used as the GET request's Timeout in milliseconds; when it is exceeded, GET reports
        /// needRepeat.
        /// </summary>
        private const int WaitingTimeFromVivaWallet = 10000; // время ожидания ответа от веривы
        
        /// <summary>
        /// Posts grant_type=client_credentials with HTTP Basic credentials to the auth server and
        /// deserializes the JSON token. On success error is null; on any failure it returns null
        /// and puts a message in error, so callers must check error before they use the result.
        /// </summary>
        internal static TokenResponse Auth(out string error)
        {
            _log.StartMethod();
            try
            {
                var step = 0;
                // The loop exists only to retry HTML answers; a JSON answer returns on the first
                // pass. With three attempts the waits are 1, 2 and 3 seconds.
                while (step < _maxCount)
                {
                    // The URI is rebuilt from settings on each attempt; trimming the trailing
                    // slash avoids a double slash before connect/token.
                    var uri = Settings.Default.auth_server.TrimEnd('/') + "/connect/token";
                    using (var wc = new WebClient())
                    {
                        _log.DebugInfo("Auth with " + ISVSettings.ISV_clientId);
                        // Standard HTTP Basic: the base64 of the UTF-8 bytes of
                        // clientId:clientSecret, of which only a masked placeholder is logged.
                        wc.Headers.Add("Authorization",
                            "Basic " + Convert.ToBase64String(
                                Encoding.UTF8.GetBytes(
                                    ISVSettings.ISV_clientId + ":" + ISVSettings.ISV_clientSecret)));
                        
                        _log.DebugInfo("Header authorization: Basic ***");

                        wc.Encoding = Encoding.UTF8;
                        
                        _log.DebugInfo(uri);
                        
                        var parameters = "grant_type=client_credentials";

                        wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        
                        // UploadString throws WebException on an HTTP error status, which is
                        // handled below.
                        var response_string = wc.UploadString(uri, "POST",parameters);

                        _log.DebugInfo("Token response received, length: " + response_string.Length);
                        
                        if (response_string.Trim().StartsWith("<"))
                        {
                            // Иногда сервер авторизации Viva возвращает ошибку типа "Service Temporarily Unavailable" - HTML-ный текст. При этом код 200
                            // См. #42035.
                            // Ждем и пробуем опять
                            step++;
                            _log.DebugWarn(string.Format("Server returned HTML instead of JSON. Repeat receipt of the token count {0}",step));
                            wc.Dispose();
                            Thread.Sleep(_requestDelay * step);
                            continue;
                        }

                        error = null;
                        return JsonConvert.DeserializeObject<TokenResponse>(response_string);
                    }
                }
                
                // The exception thrown here is caught by the general catch at the end, so Auth
                // still returns null with the exception's message in error.
                _log.DebugError("An error occurred while receiving the token, please contact Viva Wallet and Talrodex support.");
                throw new PaymentActionFailedException(Resource.ErrorOccurredWhileReceivingToken);
            }
            catch (WebException we)
            {
                // An HTTP error status comes with a body, read here; this branch fills error but
                // posts nothing to the UI.
                var response = we.Response?.GetResponseStream();
                if (response != null)
                {
                    string responseString;
                    using (var reader = new StreamReader(response))
                        responseString = reader.ReadToEnd();
                    _log.DebugError(responseString);
                    // Tries to read a JSON Message from the error body and falls back to the raw
                    // body, also when the body is not JSON.
                    Response errorResponse = null;
                    try
                    {
                        errorResponse = JsonConvert.DeserializeObject<Response>(responseString);
                    }
                    catch (JsonException)
                    {
                    }
                    if (!string.IsNullOrEmpty(errorResponse?.Message))
                    {
                        error = errorResponse?.Message;
                    }
                    else
                    {
                        error = responseString;
                    }
                 
                    return null;
                }
                
                // Without any response, for example when the host cannot be reached, the exception
                // text becomes the error and is also posted to the operations UI.
                error = we.Message;
                PluginContext.Operations.AddErrorMessage("Ошибка сервера: " + we.Message, VivaWalletPaymentPlugin.PluginName);
                _log.DebugError(we.ToString());
                return null;

            }
            catch (Exception e)
            {
                _log.DebugError(e.ToString());
                error = e.Message;
                return null;
            }
        }

        public static event OperationStatusUpdateHandle OperationStatusUpdate;

        private static void UpdateOperationStatus(string newStatus)
        {
            // #51742 все связанное с UI должно быть выполнено в UI-потоке
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Dispatcher.Invoke is synchronous, so the polling thread waits until the handlers
                // have run on the UI thread; with no subscribers nothing is called.
                OperationStatusUpdate?.Invoke(newStatus);
            });
        }

        /// <summary>
        /// Sale and Refund differ only in PaymentType, whose enum member value becomes the suffix
        /// of the transactions endpoint.
        /// </summary>
        internal static Response Sale(SaleRequest request, CancellationToken token, out string error)
        {
            return StartProcessing(PaymentType.Sale, request, token, out error);
        }
        internal static Response Refund(SaleRequest request, CancellationToken token, out string error)
        {
            return StartProcessing(PaymentType.Refund, request, token, out error);
        }
        
        /// <summary>
        /// Returns the final session Response, or null with error set. The order matters: a token
        /// is needed before the session can be opened, and polling reuses that token and the
        /// SessionId that the POST sent.
        /// </summary>
        private static Response StartProcessing(PaymentType paymentType, SaleRequest request, CancellationToken token, out string error)
        {
            // Получить токен
            var token_response = Auth(out error);
            // Auth signals failure only through error, so an empty error is taken to mean a usable
            // token.
            if (!string.IsNullOrEmpty(error))
            {
                return null;
            }
            var transactionUrl = paymentType.GetEnumMemberValue();
            // Открыть сессию
            POST(request, "/ecr/isv/v1/transactions:" + transactionUrl, out error, token_response.access_token);

            // POST sets error for any failing HTTP status even when it returns a body, so a
            // rejected session request stops here.
            if (!string.IsNullOrEmpty(error))
            {
                return null;
            }

            // Measures time since the session was opened; StopProcessing replaces it so that it
            // then measures time since the DELETE.
            var sp = new Stopwatch();
            sp.Start();

            var cancel_requested = false;
            var aborted = false;
            var errorCount = 0;
            Response result;
            // Пуллим сервер до получения положительного ответа или таймаута
            while (true)
            {
                // Settings.Default.timeout is compared with Elapsed, so it is a TimeSpan. Both
                // cancel paths check !cancel_requested, and StopProcessing sets it, so at most one
                // DELETE is ever sent.
                if (!cancel_requested && sp.Elapsed >= Settings.Default.timeout)
                {
                    // Если истекло время ожидания закрываем сессию
                    UpdateOperationStatus(Resource.TransactionFailedPleaseTryAgain);
                    // The status text is shown first, then the session is cancelled; setting
                    // aborted makes this the last poll.
                    StopProcessing(request, out error, token_response, out sp, out cancel_requested);
                    aborted = true;
                }

                // The cancel_requested guard stops a second DELETE when the timeout has already
                // cancelled the session in this pass.
                if (!cancel_requested && token.IsCancellationRequested)
                {
                    //если была нажата кнопка прервать транзакцию
                    UpdateOperationStatus(Resource.OperationAbortedPleaseTryAgain);
                    StopProcessing(request, out error, token_response, out sp, out cancel_requested);
                    aborted = true;
                }

                // Because StopProcessing restarts sp, cancel_timeout counts from the DELETE and
                // not from the session start.
                if (cancel_requested && sp.Elapsed >= Settings.Default.cancel_timeout)
                {
                    // Если вышло время ожидания DELETE, в любом случае обрываем соединение
                    error = "No answer from terminal. Operation canceled";
                    return null;
                }


                // Проводим запрос на данные сессии
                var response_string = GET("/ecr/isv/v1/sessions/" + request.SessionId,
                    out error, token_response?.access_token, out var needRepeat );
                _log.DebugInfo("response_string is", response_string);

                // A timed-out poll is retried without sleeping here, as GET already waits one
                // second first. errorCount starts at 0 and the check is <, so up to five retries
                // happen. Retries stop once the session is aborted.
                if (!aborted && needRepeat && errorCount < MaxWaitingTimeAttempt)
                {
                    //если таймаут соединения то повторять запросы — не более 5 раз 
                    _log.DebugWarn("error is ", error);
                    errorCount++;
                    continue;
                }
                
                // Once the retries are used up, a timeout falls through to here with the exception
                // text in error and ends the operation.
                if (!string.IsNullOrEmpty(error))
                {
                    //если запрос выполнился с ошибкой — выходим и отдаем её в braratro
                    // For example - 400
                        return null;
                }

                // A 2xx body without a message means the terminal is still working, so the loop
                // goes on.
                result = JsonConvert.DeserializeObject<Response>(response_string);

                // A message is accepted even after an abort, so a result that arrives together
                // with the cancellation is still returned.
                if (result!=null && !string.IsNullOrEmpty(result.Message))
                {
                    //если ответ содержит сообщение, т.е. получен ответ на транзакцию
                    break;

                }

                // Reached only when the poll after the DELETE returned no message; the operation
                // ends at once instead of waiting for the terminal.
                if (aborted)
                {
                    error = "Transaction aborted";
                    return null;
                }
                Thread.Sleep(WaitingTimeBeforeRequest);
            }

            return result;
        }
       

        /// <summary>
        /// Sends the cancel DELETE for this session and restarts the stopwatch. The out parameters
        /// overwrite the caller's locals, which is how the loop learns that the session is being
        /// cancelled.
        /// </summary>
        private static void StopProcessing(SaleRequest request, out string error, TokenResponse token_response,
            out Stopwatch sp, out bool cancel_requested)
        {
            // Если в это время была закрытяя сессия на DELETE при следующей итерации обрываем соединения
            DELETE("/ecr/isv/v1/sessions/" + request.SessionId + "?cashRegisterId=braratro", out error,
                token_response.access_token);
            cancel_requested = true;
            sp = new Stopwatch();
            sp.Start();
        }

        /// <summary>
        /// Serializes the request as indented JSON, keeping null properties such as an absent
        /// ParentSessionId, and posts it with the bearer token. Returns the body with a null error
        /// on success.
        /// </summary>
        private static string POST(object request, string path, out string error, string token)
        {
            try
            {
                var json_SaleRequest = JsonConvert.SerializeObject(request, new JsonSerializerSettings
				{
                  NullValueHandling = NullValueHandling.Include,
                  Formatting = Formatting.Indented
				});
                // Trimming both sides of the join leaves exactly one slash; for example server
                // "h/" and path "/p" give "h/p".
                var uri = Settings.Default.server.TrimEnd('/') + "/" + path.TrimStart('/');
                using var wc = new WebClient();

                wc.Headers.Add("Content-Type", "application/json");
                wc.Encoding = Encoding.UTF8;
                wc.Headers.Add("Authorization", "Bearer " + token);
                PluginContext.Log.Info(uri);
                PluginContext.Log.Info(json_SaleRequest);


                var response_string = wc.UploadString(uri, "POST", json_SaleRequest);

                PluginContext.Log.Info(response_string);

                error = null;
                return response_string;
            }
            catch (WebException we)
            {
                // GetErrorPOST may return the error body, but it always sets error as well, so
                // callers treat the call as failed.
                return GetErrorPOST(out error, we);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.ToString());
                error =  e.Message;
                return null;
            }
        }

        /// <summary>
        /// Performs one poll: waits _requestDelay, then sends a bearer-authorized GET with a
        /// ten-second timeout. needRepeat is true only when that timeout expired; every other
        /// failure leaves it false and sets error.
        /// </summary>
        private static string GET(string path, out string error, string token, out bool needRepeat)
        {
            _log.StartMethod();
            needRepeat = false;
            try
            {
                Thread.Sleep(_requestDelay); // задержка между запросами
                // Unlike POST, path is appended as it is, so it must begin with a slash.
                var uri = Settings.Default.server.TrimEnd('/') + path;
                PluginContext.Log.Info(uri);
                var request = WebRequest.Create(uri);
                request.Headers.Add("Authorization", "Bearer " + token);
                request.Method = "GET";
                request.Timeout = WaitingTimeFromVivaWallet; //10 секунд ожидание ответа от веривы
                // GetResponse throws WebException for HTTP error statuses, so those go to the
                // catch below rather than to the status checks.
                var resp = (HttpWebResponse)request.GetResponse();
                string response_string;
                using (var reader = new StreamReader(resp.GetResponseStream()))
                    response_string = reader.ReadToEnd();
                PluginContext.Log.Info(string.Format("code: {0} message: {1} body: {2}", resp.StatusCode, resp.StatusDescription,
                    response_string));
                // 202 lies inside the 2xx range checked next, so both branches end the same way.
                if (resp.StatusCode == HttpStatusCode.Accepted)
                {
                    //если пришел ответ 202 - true
                    error = null;
                    _log.FinishMethod();
                    return response_string;
                }

                if ((int) resp.StatusCode >= 200 && (int) resp.StatusCode < 300){  
                    error = null;
                    _log.FinishMethod();
                    return response_string;
                }

                // Only a non-2xx status that GetResponse returned without throwing gets here; the
                // body's detail becomes the error.
                error = GetErrorData(response_string);
                _log.FinishMethod("return null, error is", error);
                return null;
            }
            catch (WebException webex)
            {
                // Only a client-side timeout asks for a retry; HTTP error statuses and connection
                // failures do not.
                if (webex.Status == WebExceptionStatus.Timeout)
                {
                    needRepeat = true; // нужен повтор
                }
                _log.DebugError("WebException error", webex);

                return GetError(out error, webex);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.ToString());
                error = e.Message;
                _log.DebugError("Exception", e);

                return null;
            }
        }
        
        /// <summary>
        /// Sends the cancel request without setting a timeout, so the WebRequest default of 100
        /// seconds applies. Success and failure are reported as in GET, but without needRepeat.
        /// </summary>
        private static string DELETE(string path, out string error, string token)
        {
            try
            {
                var uri = Settings.Default.server.TrimEnd('/') + path;
                PluginContext.Log.Info(uri);
                var request = WebRequest.Create(uri);
                request.Headers.Add("Authorization", "Bearer " + token);
                request.Method = "DELETE";
                var resp = (HttpWebResponse)request.GetResponse();
                string response_string;
                using (var reader = new StreamReader(resp.GetResponseStream()))
                    response_string = reader.ReadToEnd();
                PluginContext.Log.Info(string.Format("code: {0} message: {1} body: {2}", resp.StatusCode, resp.StatusDescription,
                    response_string));
                if ((int)resp.StatusCode >= 200 && (int)resp.StatusCode < 300)
                {
                    error = null;
                    return response_string;
                }

                error = GetErrorData(response_string);
                return null;
            }
            catch (WebException webex)
            {
                return GetError(out error, webex);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.ToString());
                error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Turns an error body into a message. A body that does not start with '{', leading
        /// whitespace included, is returned whole; a JSON object yields its detail value, so
        /// {"detail":"x"} gives x, or the whole body when detail is absent.
        /// </summary>
        private static string GetErrorData(string response_string)
        {
            string error = response_string;
            
            if (!response_string.StartsWith("{"))
            {
                // not a JSON
                return error; 
            }
            
            // A body that starts with '{' but is not valid JSON makes this throw, and the
            // exception ends in the general catch of GET or DELETE.
            var jo = JsonConvert.DeserializeObject<JObject>(response_string);
                
            if (jo != null)
                error = jo.GetValue("detail")?.ToString() ?? response_string;

            return error;
        }

        /// <summary>
        /// Always returns null. error starts as the exception text and is replaced by the response
        /// body when the server sent one, so an HTTP error yields the server's own text.
        /// </summary>
        private static string GetError(out string error, WebException webex)
        {
            PluginContext.Log.Error(webex.ToString());
            var response = webex.Response?.GetResponseStream();
            error = webex.Message;
            if (response != null)
            {
                string responseString;
                using (var reader = new StreamReader(response))
                    responseString = reader.ReadToEnd();
                error = responseString;
                PluginContext.Log.Info(responseString);
            }

            return null;
        }
        
        /// <summary>
        /// Unlike GetError, this keeps the exception text as error and returns the body; with no
        /// response at all it also posts the text to the operations UI.
        /// </summary>
        private static string GetErrorPOST(out string error, WebException webex)
        {
            var response = webex.Response?.GetResponseStream();
            if (response != null)
            {
                string st;
                using (var reader = new StreamReader(response))
                    st = reader.ReadToEnd();
                PluginContext.Log.DebugError("st", st);

                error = webex.Message;
                return st;
            }
            error = webex.Message;
            PluginContext.Operations.AddErrorMessage("Ошибка сервера: " + webex.Message, VivaWalletPaymentPlugin.PluginName);
            PluginContext.Log.Error(webex.ToString());
            return null;
        }

        /// <summary>
        /// Handlers receive the resource string shown for the current stage, such as the timeout or
        /// abort text.
        /// </summary>
        public delegate void OperationStatusUpdateHandle(string status);
    }

    public class Response:Base
    {
        public Response()
        {
        }

        /// <summary>
        /// Newtonsoft.Json matches these parameters to JSON properties by name; the shared fields
        /// go to Base and the rest are assigned here.
        /// </summary>
        [JsonConstructor]
        public Response(string sessionId, string terminalId, string cashRegisterId, int amount, string currencyCode, string merchantReference,
            object customerTrns, object showReceipt, object showTransactionResult, int tipAmount, bool success, int? eventId,
            string authorizationId, string transactionId, string transactionTypeId, long? retrievalReferenceNumber, string panEntryMode,
            string applicationLabel, string aid, string primaryAccountNumberMasked, DateTime? transactionDateTime, bool abortOperation,
            object abortAckTime, bool? abortSuccess, object loyaltyInfo, string verificationMethod, string tid, string shortOrderCode,
            int? installments, string message, bool preauth, int? referenceNumber, string orderCode, int? transactionEventId,
            string cardType, string bankId, IsvDetails isvDetails, object aadeTransactionId, object aadeResultCommand, Models.DccDetails dccDetails,
            int? surchargeAmount)
            :base(sessionId, terminalId, cashRegisterId, amount, currencyCode, merchantReference, tipAmount, isvDetails)
        {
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
            TransactionId= transactionId;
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

        [JsonProperty("customerTrns")]
        public object CustomerTrns { get; set; }

        [JsonProperty("showReceipt")]
        public object ShowReceipt { get; set; }

        [JsonProperty("showTransactionResult")]
        public object ShowTransactionResult { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }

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
        public DateTime? TransactionDateTime { get; set; }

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

        [JsonProperty("dccDetails")]
        public Models.DccDetails DccDetails { get; set; }

        [JsonProperty("surchargeAmount")]
        public int? SurchargeAmount { get; set; }
    }

    /// <summary>
    /// The body POSTed to open a session. The JsonConstructor attribute lets Newtonsoft.Json use
    /// the private constructor, while code creates instances through CreateNew.
    /// </summary>
    internal class SaleRequest : Base
    {
        [JsonConstructor]
        private SaleRequest(string sessionId, string terminalId, string cashRegisterId, int amount, string currencyCode, string merchantReference, int tipAmount, IsvDetails isvDetails, string parentSessionId)
            :base(sessionId, terminalId, cashRegisterId, amount, currencyCode, merchantReference, tipAmount, isvDetails)
        {
            ParentSessionId = parentSessionId;
        }

        /// <summary>
        /// The private setter fixes it after creation; the NullValueHandling.Include setting in
        /// POST sends it as null when it is absent.
        /// </summary>
        [JsonProperty(PropertyName = "parentSessionId")]
        public string ParentSessionId { get; private set; }

        internal static SaleRequest CreateNew(string sessionId,  string terminalId,  string cashRegisterId,  int amount,  string currencyCode, string merchantReference, int tipAmount, IsvDetails isvDetails, string parentSessionId)
        {
            return new SaleRequest(sessionId, terminalId, cashRegisterId,amount,currencyCode,merchantReference,tipAmount,isvDetails,parentSessionId);
        }
    }

    /// <summary>
    /// Property names match the token endpoint's JSON fields directly, so no JsonProperty
    /// attributes are needed; only access_token is read, as the Bearer value for the ISV calls.
    /// </summary>
    internal class TokenResponse
	{
		public string access_token { get; set; }
		public int expires_in { get; set; }
		public string token_type { get; set; }
		public string scope { get; set; }
	}
}
