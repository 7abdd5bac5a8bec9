/*
 * Runs a sale or refund on a payment terminal through a remote service's ECR endpoints.
 * StartProcessing gets a client-credentials token from Auth, posts the request to the transactions
 * endpoint, then polls the session with GET. Polling stops when a reply carries a message or a
 * call fails, or after the configured timeout or the cancellation token leads it to abort the
 * session with DELETE. Auth and the HTTP helpers catch their exceptions and report failure as a
 * null result plus an out error string, which each caller checks before going on.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Extension;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Resources;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet.Operations;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet
{
    internal sealed class VivaWallet
    {
        private static readonly ILog _log = PluginContext.Log;

        public delegate void OperationStatusUpdateHandle(string status);

        /// <summary>
        /// Static, so subscribers stay attached across operations until they unsubscribe.
        /// </summary>
        public static event OperationStatusUpdateHandle OperationStatusUpdate;

        /// <summary>
        /// Dispatcher.Invoke is synchronous: the polling thread waits until every handler has run
        /// on the UI thread, and it needs Application.Current to exist.
        /// </summary>
        private static void UpdateOperationStatus(string newStatus)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                OperationStatusUpdate?.Invoke(newStatus);
            });
        }

        /// <summary>
        /// Used both as Auth's outer loop limit and as RetryHelper's attempt count, so one token
        /// request can make up to nine HTTP posts.
        /// </summary>
        private const int _maxCount = 3;

        /// <summary>
        /// Base delay in milliseconds for RetryHelper and for Auth's HTML retries.
        /// </summary>
        private const int _requestDelay = 1000;

        private const int MaxWaitingTimeAttempt = 5;

        private const int SessionIsBeginProcessed = 202;

        /// <summary>
        /// GET timeout in milliseconds; when it expires, GET sets needRepeat.
        /// </summary>
        private const int WaitingTimeFromVivaWallet = 10000;

        /// <summary>
        /// Pause in milliseconds before each GET, and again after each poll that brings no result.
        /// </summary>
        private const int WaitingTimeBeforeRequest = 1000;

        /// <summary>
        /// Requests a token with client credentials sent as HTTP Basic auth. On success error is
        /// null. Otherwise the result is null and error holds the reply's Message, else the raw
        /// error body, else the exception message.
        /// </summary>
        internal static TokenResponse Auth(out string error)
        {
            _log.StartMethod();
            try
            {
                int attempt = 0;
                while (attempt < _maxCount)
                {
                    string url = Settings.Default.auth_server.TrimEnd('/') + "/connect/token";
                    using (var wc = new WebClient())
                    {
                        // The header value is base64 of clientId, a colon and clientSecret, as
                        // Basic auth requires; the log line after it masks the value.
                        wc.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(ISVSettings.ISV_clientId + ":" + ISVSettings.ISV_clientSecret)));
                        _log.DebugInfo("Header authorization: Basic ***");
                        wc.Encoding = Encoding.UTF8;
                        _log.DebugInfo(url);
                        string data = "grant_type=client_credentials";
                        wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                        // Transient failures are retried inside RetryHelper; a 4xx or the third
                        // failed attempt escapes as a WebException to the handler below.
                        var response = RetryHelper.ExecuteWithRetry(() => wc.UploadString(url, "POST", data), _maxCount, TimeSpan.FromMilliseconds(_requestDelay), IsTransientError());

                        _log.DebugInfo("Token response received");
                        // A body starting with <, such as an HTML page, counts as a failed
                        // attempt: the outer loop waits 1000, then 2000, then 3000 ms and gives up
                        // after the third.
                        if (response.Trim().StartsWith("<"))
                        {
                            attempt++;
                            _log.DebugWarn($"Server returned HTML instead of JSON. Repeat receipt of the token count {attempt}");
                            Thread.Sleep(_requestDelay * attempt);
                            continue;
                        }

                        error = null;
                        return JsonConvert.DeserializeObject<TokenResponse>(response);
                    }
                }

                _log.DebugError("An error occurred while receiving the token, please contact Viva Wallet and Talrodex support.");
                // This throw is caught within Auth itself, so the caller still gets null and an
                // error string rather than an exception.
                throw new PaymentActionFailedException(Resource.ErrorOccurredWhileReceivingToken, false);
            }
            catch (WebException webEx)
            {
                // The body of an HTTP error reply is tried as a Response so that the service's
                // message can be shown.
                var resp = webEx.Response?.GetResponseStream();
                if (resp != null)
                {
                    string answer;
                    using (var reader = new StreamReader(resp))
                        answer = reader.ReadToEnd();
                    _log.DebugError(answer);
                    Response response = null;
                    try
                    {
                        response = JsonConvert.DeserializeObject<Response>(answer);
                    }
                    catch (JsonException)
                    {
                        // Not JSON, such as an HTML error page: the raw body is the error.
                    }
                    if (!string.IsNullOrEmpty(response?.Message))
                    {
                        error = response.Message;
                    }
                    else
                    {
                        error = answer;
                    }
                    return null;
                }

                // With no reply at all, such as after a connection failure, the exception message
                // becomes the error and is also passed to Operations.AddErrorMessage.
                error = webEx.Message;
                PluginContext.Operations.AddErrorMessage("Ошибка сервера: " + webEx.Message, VivaWalletPaymentPlugin.PluginName);
                _log.DebugError(webEx.ToString());
                return null;
            }
            catch (Exception ex)
            {
                _log.DebugError(ex.ToString());
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Retries only WebExceptions with no HTTP reply or a status of 500 or above; a 401 fails
        /// at once, while a 503 is retried.
        /// </summary>
        private static Func<Exception, bool> IsTransientError()
        {
            return ex =>
            {
                if (ex is WebException webEx)
                {
                    var response = webEx.Response as HttpWebResponse;
                    return response == null || (int)response.StatusCode >= 500;
                }
                return false;
            };
        }

        /// <summary>
        /// Sale and Refund differ only in the PaymentType, whose member value becomes the suffix
        /// after "transactions:" in the POST path.
        /// </summary>
        internal static Response Sale(SaleRequest request, CancellationToken token, out string error)
        {
            return StartProcessing(Enums.PaymentType.Sale, request, token, out error);
        }

        internal static Response Refund(SaleRequest request, CancellationToken token, out string error)
        {
            return StartProcessing(Enums.PaymentType.Refund, request, token, out error);
        }

        /// <summary>
        /// Returns the first polled Response with a non-empty Message. Otherwise it returns null
        /// with error set, when authentication, the POST or a poll fails or the operation is
        /// aborted.
        /// </summary>
        private static Response StartProcessing(Enums.PaymentType paymentType, SaleRequest request, CancellationToken token, out string error)
        {
            var token_response = Auth(out error);
            if (!string.IsNullOrEmpty(error))
            {
                return null;
            }

            var transactionUrl = paymentType.GetEnumMemberValue();
            // The POST result is ignored; only error decides whether polling starts, and
            // GetErrorPOST sets error for error replies too.
            POST(request, "/ecr/isv/v1/transactions:" + transactionUrl, out error, token_response.access_token);
            if (!string.IsNullOrEmpty(error))
            {
                return null;
            }

            // Measures time since the POST. StopProcessing replaces it through its out parameter,
            // so after an abort it measures time since the DELETE.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            bool cancel_requested = false;
            bool is_stopped_by_client = false;
            int countAttempts = 0;
            while (true)
            {
                // The cancel_requested guards send one abort, for the timeout or the cancel,
                // whichever comes first.
                if (!cancel_requested && sw.Elapsed >= Settings.Default.timeout)
                {
                    UpdateOperationStatus(Resource.TransactionFailedPleaseTryAgain);
                    // The DELETE's error is overwritten by the GET below, so the caller sees the
                    // poll's outcome rather than the abort's.
                    StopProcessing(request, out error, token_response, out sw, out cancel_requested);
                    is_stopped_by_client = true;
                }

                if (!cancel_requested && token.IsCancellationRequested)
                {
                    UpdateOperationStatus(Resource.OperationAbortedPleaseTryAgain);
                    StopProcessing(request, out error, token_response, out sw, out cancel_requested);
                    is_stopped_by_client = true;
                }

                // cancel_timeout counts from the abort, since StopProcessing restarted sw.
                if (cancel_requested && sw.Elapsed >= Settings.Default.cancel_timeout)
                {
                    error = "No answer from terminal. Operation canceled";
                    return null;
                }

                var response_string = GET("/ecr/isv/v1/sessions/" + request.SessionId, out error, token_response?.access_token, out var needRepeat);

                _log.DebugInfo("response_string is", response_string);
                // A GET timeout is retried while countAttempts is 0 through 4, which allows five
                // retries. There are no retries after an abort, and the sleep below is skipped.
                if (!is_stopped_by_client && needRepeat && countAttempts < MaxWaitingTimeAttempt)
                {
                    _log.DebugWarn("error is ", error);
                    countAttempts++;
                    continue;
                }
                if (!string.IsNullOrEmpty(error))
                {
                    return null;
                }
                Response response = JsonConvert.DeserializeObject<Response>(response_string);
                // A 202 or other 2xx body with an empty message keeps the loop polling.
                if (response != null && !string.IsNullOrEmpty(response?.Message))
                {
                    return response;
                }
                // After an abort this iteration always ends: a Message returns the response above,
                // and otherwise the method returns the poll's error or "Transaction aborted".
                if (is_stopped_by_client)
                {
                    error = "Transaction aborted";
                    return null;
                }
                // With a fast server a poll cycle takes about two seconds: one second here plus
                // one second before the GET.
                Thread.Sleep(WaitingTimeBeforeRequest);
            }
        }

        private static void StopProcessing(SaleRequest request, out string error, TokenResponse token_response, out Stopwatch sp, out bool cancel_requested)
        {
            // Cancels the session on the service with a fixed cashRegisterId query value; its
            // error goes to the out parameter, but polling continues either way.
            DELETE("/ecr/isv/v1/sessions/" + request.SessionId + "?cashRegisterId=braratro", out error, token_response.access_token);
            // Setting the flag and starting a fresh stopwatch make StartProcessing skip further
            // aborts and time cancel_timeout from here.
            cancel_requested = true;
            sp = new Stopwatch();
            sp.Start();
        }

        private static string POST(object request, string path, out string error, string token)
        {
            try
            {
                // Every request property is sent, null ones as explicit nulls, and the indented
                // text is what the log below records.
                string request_string = JsonConvert.SerializeObject(request, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Include,
                    Formatting = Formatting.Indented
                });

                // Exactly one slash joins the server setting and the path, even when the setting
                // ends with a slash and the path starts with one.
                var url = Settings.Default.server.TrimEnd('/') + "/" + path.TrimStart('/');
                using var wc = new WebClient();
                wc.Headers.Add("Content-Type", "application/json");
                wc.Encoding = Encoding.UTF8;
                wc.Headers.Add("Authorization", "Bearer " + token);
                PluginContext.Log.Info(url);
                PluginContext.Log.Info(request_string);

                // Same retry policy as Auth: up to three attempts with 1000 and 2000 ms pauses,
                // and only for transient errors.
                var response = RetryHelper.ExecuteWithRetry(() => wc.UploadString(url, "POST", request_string), _maxCount, TimeSpan.FromMilliseconds(_requestDelay), IsTransientError());

                PluginContext.Log.Info(response);
                error = null;

                return response;
            }
            catch (WebException webEx)
            {
                // Error replies land here; with a body, POST returns that body and error holds the
                // exception message.
                return GetErrorPOST(out error, webEx);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns the body with error null for any 2xx reply. HttpWebRequest throws WebException
        /// for error statuses, which GetError turns into null plus the raw body or the message;
        /// needRepeat is true only for a timeout.
        /// </summary>
        private static string GET(string path, out string error, string token, out bool needRepeat)
        {
            _log.StartMethod();

            needRepeat = false;
            try
            {
                Thread.Sleep(WaitingTimeBeforeRequest);
                // No slash is added here, so the path must start with one.
                string url = Settings.Default.server.TrimEnd('/') + path;
                PluginContext.Log.Info(url);
                var request = WebRequest.Create(url);
                request.Headers.Add("Authorization", "Bearer " + token);

                request.Method = "GET";
                request.Timeout = WaitingTimeFromVivaWallet;

                var response = (HttpWebResponse)request.GetResponse();
                // The body is closed once read, so its connection goes back to the pool; an
                // open one holds a connection and the following polls wait for it.
                string answ;
                using (var reader = new StreamReader(response.GetResponseStream()))
                    answ = reader.ReadToEnd();

                PluginContext.Log.Info($"code: {response.StatusCode} message: {response.StatusDescription} body: {answ}");
                // 202 lies inside the 2xx range too; both branches return the body with error
                // null.
                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    error = null;
                    _log.StartMethod();
                    return answ;
                }
                if ((int)response.StatusCode >= 200 && (int)response.StatusCode < 300)
                {
                    error = null;
                    _log.FinishMethod();
                    return answ;
                }

                // For a status outside 2xx that did not throw, the error text comes from the
                // body's detail field when the body is JSON.
                error = GetErrorData(answ);

                _log.FinishMethod("return null, error is", error);
                return null;
            }
            catch (WebException webEx)
            {
                // Only a timeout asks StartProcessing to poll again; connection errors and HTTP
                // errors end the operation.
                if (webEx.Status == WebExceptionStatus.Timeout)
                {
                    needRepeat = true;
                }
                _log.DebugError("WebException error", webEx);
                return GetError(out error, webEx);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
                error = ex.Message;
                _log.DebugError("Exception", ex);
                return null;
            }
        }

        /// <summary>
        /// Same shape as GET but without the initial pause or an explicit timeout: a 2xx reply
        /// gives the body and a null error, anything else gives null with the error text.
        /// </summary>
        private static string DELETE(string path, out string error, string token)
        {
            try
            {
                string url = Settings.Default.server.TrimEnd('/') + path;
                PluginContext.Log.Info(url);
                var wrequest = WebRequest.Create(url);
                wrequest.Headers.Add("Authorization", "Bearer " + token);
                wrequest.Method = "DELETE";

                var response = (HttpWebResponse)wrequest.GetResponse();
                string answer;
                using (var reader = new StreamReader(response.GetResponseStream()))
                    answer = reader.ReadToEnd();

                PluginContext.Log.Info($"code: {response.StatusCode} message: {response.StatusDescription} body: {answer}");
                if ((int)response.StatusCode >= 200 && (int)response.StatusCode < 300)
                {
                    error = null;
                    return answer;
                }
                error = GetErrorData(answer);
                return null;
            }
            catch (WebException webEx)
            {
                return GetError(out error, webEx);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// For a body starting with {, returns its detail field, so {"detail":"x"} gives x; a JSON
        /// object without detail, or a body not starting with {, is returned whole. Malformed JSON
        /// throws, and GET and DELETE catch it as a general exception.
        /// </summary>
        private static string GetErrorData(string response_string)
        {
            string error = response_string;
            if (response_string.StartsWith("{"))
            {
                JObject root = JsonConvert.DeserializeObject<JObject>(response_string);
                if (root != null)
                {
                    error = root.GetValue("detail")?.ToString() ?? response_string;
                }
            }

            return error;
        }

        /// <summary>
        /// Always returns null. error starts as the exception message and is replaced by the raw
        /// reply body whenever a reply is attached.
        /// </summary>
        private static string GetError(out string error, WebException webex)
        {
            PluginContext.Log.Error(webex.ToString());
            var resp = webex.Response?.GetResponseStream();
            error = webex.Message;

            if (resp != null)
            {
                string answer;
                using (var reader = new StreamReader(resp))
                    answer = reader.ReadToEnd();
                error = answer;
                PluginContext.Log.Info(answer);

            }
            return null;
        }

        /// <summary>
        /// With a reply, returns its body and keeps the exception message as error; without one, it
        /// also reports the message through Operations.AddErrorMessage.
        /// </summary>
        private static string GetErrorPOST(out string error, WebException webex)
        {
            var resp = webex.Response?.GetResponseStream();
            if (resp != null)
            {
                string answer;
                using (var reader = new StreamReader(resp))
                    answer = reader.ReadToEnd();
                PluginContext.Log.DebugError("st", answer);
                error = webex.Message;
                return answer;
            }
            else
            {
                error = webex.Message;
                PluginContext.Operations.AddErrorMessage("Ошибка сервера: " + webex.Message, VivaWalletPaymentPlugin.PluginName);
                PluginContext.Log.Error(webex.ToString());
                return null;
            }
        }       
    }
}
