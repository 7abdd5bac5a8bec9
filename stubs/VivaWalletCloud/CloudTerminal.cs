// Stand-in for the Viva Wallet cloud API (accounts token endpoint and ECR ISV API) and the card
// terminal behind it, on HttpListener at a loopback prefix its caller gives. One listener serves
// both the accounts endpoint (auth_server) and the API (server). Written from the plug-in's calls
// only; it is no payment service: the terminal "reads" one card whose balance its caller sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace VivaWalletCloud
{
    public sealed class CloudTerminal : IDisposable
    {
        private const string SessionsPath = "/ecr/isv/v1/sessions/";
        private const string TransactionsPath = "/ecr/isv/v1/transactions:";

        private readonly HttpListener listener = new HttpListener();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly Random random = new Random();
        private readonly object sync = new object();

        /// <param name="prefix"> Loopback prefix to listen on, e.g. "http://127.0.0.1:5000/". </param>
        /// <param name="cardBalance"> What the card can pay, in minor units. </param>
        public CloudTerminal(string prefix, string clientId, string terminalId, int cardBalance)
        {
            ClientId = clientId;
            TerminalId = terminalId;
            CardBalance = cardBalance;
            listener.Prefixes.Add(prefix);
        }

        public string ClientId { get; }
        public string TerminalId { get; }
        public int CardBalance { get; private set; }
        public string CardLabel { get; set; } = "Visa DEBIT";
        public string CardNumberMasked { get; set; } = "483192******3905";

        /// <summary> Every sale and refund request the API accepted, as received. </summary>
        public List<JObject> Requests { get; } = new List<JObject>();

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                try
                {
                    lock (sync)
                        Answer(context, Handle(context.Request));
                }
                catch (Exception exception)
                {
                    Answer(context, (500, new JObject { ["message"] = exception.Message }));
                }
            }
        }

        private (int status, JToken body) Handle(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath;
            var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            if (request.HttpMethod == "POST" && path == "/connect/token")
                return IssueToken(request.Headers["Authorization"], body);
            // Outside the API the web server answers with its own HTML page.
            if (!path.StartsWith("/ecr/"))
                return (404, new JValue("<html><body><h1>404 Not Found</h1></body></html>"));
            var authorization = request.Headers["Authorization"] ?? string.Empty;
            if (!authorization.StartsWith("Bearer ") || !tokens.Contains(authorization.Substring(7)))
                return (401, new JObject { ["message"] = "Unauthorized" });
            if (request.HttpMethod == "POST" && path.StartsWith(TransactionsPath))
                return StartTransaction(path.Substring(TransactionsPath.Length), JObject.Parse(body));
            if (path.StartsWith(SessionsPath) && sessions.TryGetValue(path.Substring(SessionsPath.Length), out var session))
            {
                if (request.HttpMethod == "GET")
                    return ReadSession(session);
                if (request.HttpMethod == "DELETE" && session.Result == null)
                    session.Aborted = true;
                return (200, null);
            }
            return (404, Detail("Session not found"));
        }

        private (int, JObject) IssueToken(string authorization, string body)
        {
            string credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring("Basic ".Length)));
            }
            catch (Exception)
            {
                credentials = string.Empty;
            }
            // The ISV secret is not in these sources, so only the client id is checked.
            if (credentials.Split(':')[0] != ClientId || body != "grant_type=client_credentials")
                return (401, new JObject { ["message"] = "Invalid client credentials" });
            var token = Digits(32);
            // Tokens are never removed, so each one stays valid while the listener runs, although
            // the answer says it expires in 3600 seconds.
            tokens.Add(token);
            return (200, new JObject
            {
                ["access_token"] = token,
                ["expires_in"] = 3600,
                ["token_type"] = "Bearer",
                ["scope"] = "urn:viva:payments:ecr:api"
            });
        }

        private (int, JObject) StartTransaction(string kind, JObject request)
        {
            if ((string)request["terminalId"] != TerminalId)
                return (404, Detail($"Terminal {request["terminalId"]} not found"));
            if (kind != "sale" && kind != "refund")
                return (404, Detail("Unknown transaction type " + kind));
            Requests.Add(request);
            sessions[(string)request["sessionId"]] = new Session { Kind = kind, Request = request };
            return (200, null);
        }

        /// <summary>
        /// The first read finds the terminal waiting for the card (202); the next gets its result.
        /// </summary>
        private (int, JObject) ReadSession(Session session)
        {
            if (session.Aborted)
            {
                var aborted = Echo(session.Request);
                aborted["abortOperation"] = true;
                aborted["success"] = false;
                return (200, aborted);
            }
            if (session.Reads++ == 0)
                return (202, Echo(session.Request));
            return (200, session.Result ?? (session.Result = Process(session)));
        }

        private JObject Process(Session session)
        {
            var request = session.Request;
            var amount = (int)request["amount"];
            var total = Total(request);
            string declined = null;
            if (session.Kind == "sale")
            {
                if (total > CardBalance)
                    declined = "Transaction declined: insufficient funds";
                else
                    CardBalance -= total;
            }
            else
            {
                var parentId = (string)request["parentSessionId"];
                if (parentId == null || !sessions.TryGetValue(parentId, out var sale) || sale.Kind != "sale" || sale.Result == null || !(bool)sale.Result["success"])
                    declined = "Refund declined: no approved sale " + parentId;
                else if (amount > Total(sale.Request) - sale.Refunded)
                    declined = "Refund declined: amount is more than is left to refund";
                else
                    sale.Refunded += amount;
            }
            var result = Echo(request);
            result["success"] = declined == null;
            result["message"] = declined ?? "Transaction successful";
            if (declined != null)
                return result;
            result["transactionId"] = Guid.NewGuid().ToString();
            result["authorizationId"] = Digits(6);
            result["retrievalReferenceNumber"] = long.Parse(Digits(12));
            result["orderCode"] = Digits(16);
            result["transactionDateTime"] = DateTime.UtcNow;
            result["applicationLabel"] = CardLabel;
            result["primaryAccountNumberMasked"] = CardNumberMasked;
            return result;
        }

        private JObject Echo(JObject request)
        {
            var names = new[] { "sessionId", "terminalId", "cashRegisterId", "amount", "currencyCode", "merchantReference", "tipAmount", "isvDetails" };
            return new JObject(names.Select(name => new JProperty(name, request[name])));
        }

        private static int Total(JObject request) => (int)request["amount"] + ((int?)request["tipAmount"] ?? 0);

        private static JObject Detail(string detail) => new JObject { ["detail"] = detail };

        private string Digits(int count) => new string(Enumerable.Range(0, count).Select(_ => (char)('0' + random.Next(10))).ToArray());

        private static void Answer(HttpListenerContext context, (int status, JToken body) answer)
        {
            var page = answer.body as JValue;
            var bytes = Encoding.UTF8.GetBytes(page != null ? (string)page : answer.body?.ToString() ?? string.Empty);
            context.Response.StatusCode = answer.status;
            context.Response.ContentType = page != null ? "text/html" : "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private sealed class Session
        {
            public string Kind;
            public JObject Request;
            public JObject Result;
            public int Reads;
            public bool Aborted;
            public int Refunded;
        }
    }
}
