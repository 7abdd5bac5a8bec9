/*
 * Debug-only tracing helpers on ILog. StartMethod and FinishMethod put the caller's name into a
 * message and pass it to DebugInfo. DebugInfo, DebugWarn and DebugError each read the setting on
 * every call before formatting, so with tracing off no JSON is ever produced.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Extension
{
    /// <summary>
    /// Debug tracing for the terminal client; like Extensions.Debug, nothing is written unless the
    /// debugMode setting is on, and data is appended as JSON.
    /// </summary>
    internal static class LogExtensions
    {
        /// <summary>
        /// The compiler fills methodName with the calling member, so a call inside ReturnPayment
        /// logs "(DEBUG) ReturnPayment :: start".
        /// </summary>
        public static void StartMethod(this ILog log, [CallerMemberName] string methodName = "")
        {
            log.DebugInfo($"{methodName} :: start");
        }

        public static void FinishMethod(this ILog log, string message = null, object data = null, [CallerMemberName] string methodName = "")
        {
            log.DebugInfo($"{methodName} :: finish {message}", data);
        }

        public static void DebugInfo(this ILog log, string message, object data = null)
        {
            if (Settings.Default.debugMode)
                log.Info(Format(message, data));
        }

        public static void DebugWarn(this ILog log, string message, object data = null)
        {
            if (Settings.Default.debugMode)
                log.Warn(Format(message, data));
        }

        public static void DebugError(this ILog log, string message, object data = null)
        {
            if (Settings.Default.debugMode)
                log.Error(Format(message, data));
        }

        private static string Format(string message, object data)
        {
            // Null data yields only the prefixed message, with no trailing space and no JSON.
            if (data == null)
                return "(DEBUG) " + message;
            // Ignoring reference loops lets object graphs that point back to themselves serialize
            // instead of making Json.NET throw.
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            return $"(DEBUG) {message} {JsonConvert.SerializeObject(data, jsonSerializerSettings)}";
        }
    }
}
