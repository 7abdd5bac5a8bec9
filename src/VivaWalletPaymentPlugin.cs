/*
 * Connects the payment processor to the host. The constructor checks the client-id setting,
 * registers a VivaWalletPaymentProcessor, has a Z-report printed when a cafe session closes, and
 * exposes a "GetSettings" external operation. If the host has no WPF Application, it also starts a
 * UI thread. Each registration handle goes onto one stack, and Dispose pops the handles so they
 * are released in reverse order, then queues shutdown of the UI dispatcher if the plugin created
 * it. PaymentAdditionalData is a plain carrier of card, tip and amount values.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Newtonsoft.Json;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Encrypt;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Helpers;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Resources;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.WpfWindow;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin
{
    public sealed class PaymentAdditionalData
    {
        public PaymentAdditionalData()
        {
            // Starting at -1 lets an untouched instance be told apart from one whose Choice was
            // set to 0 or higher.
            Choice = -1;
        }

        public bool SilentPay { get; set; }

        public string CardNumber { get; set; }

        public string CardType { get; set; }

        public decimal TipAmount { get; set; }

        public decimal ToPay { get; set; }

        public int Choice { get; set; }
    }

    [PluginLicenseModuleId(21016318)]
    public class VivaWalletPaymentPlugin : IFrontPlugin, IDisposable
    {
        /// <summary> Plugin name. </summary>
        public static string PluginName { get; set; } = "VivaWallet";

        /// <summary>
        /// Last in, first out: the handle registered last is disposed first.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions;

        /// <summary> Link to the payment processor object. </summary>
        private static VivaWalletPaymentProcessor paymentSystem;

        /// <summary> Whether the plugin started its own UI thread, which Dispose then shuts down. </summary>
        private static bool ownsUiDispatcher;

        public VivaWalletPaymentPlugin()
        {
            // Runs first, so an empty client id is reported before anything is registered.
            ValidateSettings();
            this.subscriptions = new Stack<IDisposable>();

            // The closing handler reads this static field when it fires, not when it was
            // subscribed, so it uses whichever processor was assigned last.
            paymentSystem = new VivaWalletPaymentProcessor();
            this.subscriptions.Push(PluginContext.Operations.RegisterPaymentSystem(paymentSystem));
            
            
                 // Passes the notification's two tuple items together with the processor's
                 // Storage.
                 this.subscriptions.Push(
                 PluginContext.Notifications.CafeSessionClosing.Subscribe(
                     x => ZReportHelper.PrintZReport(x.Item1, x.Item2,paymentSystem.Storage)
                 ));

                this.subscriptions.Push(PluginContext.Operations.RegisterExternalOperation<string, string>("VivaWalletPaymentPlugin",
              "GetSettings",
                args =>
                {
                    // Deconstructs the arguments into the request string and the caller plugin's
                    // name; the other two parts are ignored.
                    var (request, pluginName, _, _) = args;
                    PluginContext.Log.Info("Start Registered external operation GetSettings:: callerPluginName is :" + pluginName + ",request is: " + request);
                    // The anonymous wrapper makes the JSON an object with a single "settings"
                    // property rather than the bare value.
                    var settings = new
                    {
                        Settings.Default.settings,
                    };

                    return JsonConvert.SerializeObject(settings);
                }));
            

           // Comes last, so the UI thread starts only after every registration is in place.
           InitializeUiDispatcher();
        }

        private void ValidateSettings()
        {
            if ( String.IsNullOrEmpty(Settings.Default.ISV_clientId))
            {
                string errMsg = Resource.ISVClientIdIsEmptyErrorMessage;
                PluginContext.Log.Error("VivaWalletPaymentPlugin :: ValidateSettings :: " + errMsg);
                // The message is logged, added to the host's error messages and passed to Shutdown
                // as the reason.
                PluginContext.Operations.AddErrorMessage(errMsg, PluginName);
                PluginContext.Shutdown(errMsg);
            }
       
        }

        /// <summary> "Destructor". </summary>
        public void Dispose()
        {
            // Empties the stack, so a second call finds no handles left to dispose.
            while (this.subscriptions.Count > 0)
            {
                this.subscriptions.Pop().Dispose();
            }

            ShutdownUiDispatcher();
        }

        private static void InitializeUiDispatcher()
        {
            // When the host already runs a WPF Application, its dispatcher is used and
            // ownsUiDispatcher stays false.
            if (Application.Current != null)
                return;

            ownsUiDispatcher = true;
            using (ManualResetEvent uiThreadStartedSignal = new ManualResetEvent(false))
            {
                Thread uiThread = new Thread(delegate()
                {
                    // OnExplicitShutdown keeps this Application running with no windows open until
                    // a shutdown is requested.
                    Application app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                    StartupEventHandler onStartup = null;
                    // The handler removes itself after signalling the waiting constructor.
                    onStartup = delegate
                    {
                        uiThreadStartedSignal.Set();
                        app.Startup -= onStartup;
                    };
                    app.Startup += onStartup;
                    app.Run();
                });

                // WPF requires its UI thread to be a single-threaded apartment.
                uiThread.SetApartmentState(ApartmentState.STA);
                uiThread.Start();

                // Blocks until Startup fires, so Application.Current exists before any window is
                // created. The using block then disposes the event, which the handler has already
                // set.
                uiThreadStartedSignal.WaitOne();
            }
        }

        private static void ShutdownUiDispatcher()
        {
            // The shutdown is queued instead of run at once, so work already on the dispatcher can
            // finish first. The host's own dispatcher is left running.
            if (ownsUiDispatcher)
                Application.Current.Dispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Normal);
        }
    }
}
