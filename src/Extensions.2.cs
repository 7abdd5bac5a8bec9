/*
 * Provides logging helpers and small utilities. The two Debug overloads write to the given log
 * only when the debugMode setting is on, and the object overload serializes its argument to JSON.
 * WatchTimer runs an action, times it and logs the elapsed time under a name cut down by
 * GetMethodName. GetEnumMemberValue maps an enum value to the text its EnumMember attribute gives.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin
{
    internal static class Extensions
    {

        /// <summary>
        /// The caller attributes fill in the calling member's name, line and file path; only the
        /// file name part of the path is logged.
        /// </summary>
        public static void Debug(this ILog log, object data, [CallerMemberName] string className = "", [CallerLineNumber]long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            if (!Settings.Default.debugMode)
            {
                return;
            }
            // Ignoring reference loops lets objects that refer back to themselves serialize
            // instead of throwing.
            var jsonSerializerSettings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
            string json = JsonConvert.SerializeObject(data, jsonSerializerSettings);
            log.Info($"(DEBUG) {className} (file:{Path.GetFileName(filename)} , line {lineNumber}) ::\n{json}");
        }
        public static void Debug(this ILog log, string text)
        {
            if (Settings.Default.debugMode)
            {
                log.Info("(DEBUG) "+text);
            }
        }

        /// <summary>
        /// The lazy match stops at the first '&gt;', so "&lt;Run&gt;b__0" yields "Run".
        /// </summary>
        private static string Pattern { get { return "<(.*?)>"; } }
        public static string GetMethodName(this string funcName)
        {
            string s = funcName;
            Match match = Regex.Match(s, Pattern);
            if (match.Success)
            {
                s = match.Groups[1].Value;
            }
            // Names without angle brackets come back unchanged.
            return s;
        }


        public static void WatchTimer(Action func)
        {
            var funcName = GetMethodName(func.GetMethodInfo().Name);
            var watch = new Stopwatch();
            watch.Start();
            func();
            watch.Stop();
            // The m\:ss.fff format gives 75 seconds as "1:15.000".
            PluginContext.Log.Info($"(TimerExecution) {funcName} :: Execution time (mins) : {watch.Elapsed:m\\:ss\\.fff}");
        }

        internal static string GetEnumMemberValue(this Enum value)
        {
            var memberInfo = value.GetType().GetMember(value.ToString());
            if (memberInfo.Length > 0)
            {
                var customAttributes = memberInfo[0].GetCustomAttributes(typeof(EnumMemberAttribute), false);
                if (customAttributes.Length > 0)
                {
                    return ((EnumMemberAttribute)customAttributes[0]).Value;
                }
            }
            // A value with no matching member or no EnumMember attribute falls back to its plain
            // name.
            return value.ToString();
        }

    }
}
