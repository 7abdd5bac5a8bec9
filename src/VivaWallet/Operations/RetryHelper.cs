/*
 * Calls a delegate and, when it throws, calls it again after a pause that grows with each attempt.
 * This goes on until it returns, maxAttempts is reached or shouldRetry rejects the exception; a
 * null shouldRetry retries any exception, and the last one reaches the caller unchanged.
 */
using System;
using System.Threading;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Extension;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet.Operations
{
    /// <summary>
    /// Отвечает за выполнение запроса к серверу с логикой повторного запроса при ошибках, вызове таймаута
    /// </summary>
    internal class RetryHelper
    {
        private static readonly ILog _log = PluginContext.Log;

        public static T ExecuteWithRetry<T>(Func<T> action, int maxAttempts, TimeSpan delay, Func<Exception, bool> shouldRetry = null)
        {
            int attempt = 1;
            while (true)
            {
                _log.DebugInfo($"attempt {attempt}");
                try
                {
                    return action();
                }
                catch (Exception ex) when (attempt < maxAttempts && (shouldRetry?.Invoke(ex) ?? true))
                {
                    _log.DebugError("Exception ", ex);
                    // The pause grows linearly: with 1000 ms and three attempts, failures wait
                    // 1000 then 2000 ms.
                    Thread.Sleep(TimeSpan.FromMilliseconds(delay.TotalMilliseconds * attempt));
                }
                attempt++;
            }
        }
    }
}
