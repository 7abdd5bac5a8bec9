/*
 * Logging and timing helpers for the plugin. Both Debug overloads write only when the debugMode
 * setting is on, and the object overload logs the data as JSON with the caller's member name, file
 * name and line. WatchTimer runs an action synchronously and logs its elapsed time under a name
 * trimmed by GetMethodName. GetEnumMemberValue maps an enum value to its EnumMember text.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin
{
    internal static class Extensions
    {
        public static void Debug(this ILog log, object data, [CallerMemberName] string className = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            if (!Settings.Default.debugMode)
                return;
            // Ignoring reference loops keeps objects with cycles from making serialization throw;
            // the looping references are left out.
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            var serialized = JsonConvert.SerializeObject(data, jsonSerializerSettings);
            log.Info($"(DEBUG) {className} (file:{Path.GetFileName(filename)} , line {lineNumber}) ::\n{serialized}");
        }
        public static void Debug(this ILog log, string text)
        {
            if (Settings.Default.debugMode)
                log.Info("(DEBUG) " + text);
        }
        private static string Pattern
        {
            get { return @"<(.*?)>"; }
        }

        public static string GetMethodName(this string funcName)
        {
            var result = funcName;
            // The lazy match takes the text inside the first angle brackets, so "<Run>b__0"
            // becomes "Run"; a name without brackets is returned unchanged.
            var match  = Regex.Match(result, Pattern);
            if (match.Success)
                result = match.Groups[1].Value;
            return result;
        }

        public static void WatchTimer(Action func)
        {
            string methodName = func.GetMethodInfo().Name.GetMethodName();
            var    sw         = new Stopwatch();
            sw.Start();
            // The time is logged only if the action returns; an exception skips the log line.
            func.Invoke();
            sw.Stop();
            PluginContext.Log.Info($"(TimerExecution) {methodName} :: Execution time (mins) : {sw.Elapsed:m\\:ss\\.fff}");
        }

        internal static string GetEnumMemberValue(this Enum value)
        {
            var memInfo = value.GetType().GetMember(value.ToString());
            if (memInfo.Length <= 0)
                return value.ToString();
            var att = memInfo[0].GetCustomAttributes(typeof(System.Runtime.Serialization.EnumMemberAttribute), false);
            // Without an EnumMember attribute, the member name is returned.
            return att.Length > 0 ? ((System.Runtime.Serialization.EnumMemberAttribute)att[0]).Value : value.ToString();
        }
    }
}
