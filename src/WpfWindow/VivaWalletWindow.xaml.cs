/*
 * A status window in which the close and abort buttons take turns; btnCloseStatus shows exactly
 * one of them. On first render, initialize runs on a thread-pool thread and enables the abort
 * button through the dispatcher, because WPF controls can only be changed from the thread that
 * owns them. Closing the window disposes the composite container of subscriptions.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.UI;
using System.ComponentModel;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.WpfWindow
{
    /// <summary> Interaction logic for VivaWalletWindow.xaml. </summary>
    public partial class VivaWalletWindow
    {
        public bool WindowResult = false;
        private bool IsService;
        private IOrder Order;
        private Guid? PaymentItemId;
        private string RequestId;
        private decimal Sum;
        private bool IsDonation;
        private readonly System.Reactive.Disposables.CompositeDisposable subscriptions = new System.Reactive.Disposables.CompositeDisposable();
        private CancellationTokenSource _ct;

        public VivaWalletWindow()
        {
            this.InitializeComponent();
            tblStatusMessage.Text = string.Empty;
            // Starts with abort visible and close hidden.
            btnCloseStatus(false);
        }

        private void btnCloseStatus(bool status)
        {
            PluginContext.Log.Debug("btnCloseStatus started");
            if (status)
            {
                btnClose.Visibility = Visibility.Visible;
                btnAbortTransaction.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnClose.Visibility = Visibility.Collapsed;
                btnAbortTransaction.Visibility = Visibility.Visible;
            }
        }
        private void buttonStatus(bool status)
        {
            // BeginInvoke queues the change and returns at once, so this can be called from the
            // pool thread in initialize. The null-conditional skips the call when there is no
            // Dispatcher.
            this.Dispatcher?.BeginInvoke(new Action(() =>
            {
                PluginContext.Log.Debug($"buttonStatus :: {status}");
                btnAbortTransaction.IsEnabled = status;
            }));
        }

        private async void btnAbortTransaction_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Task.Run moves initialize off the UI thread, so rendering is not held up by it.
            Task.Run(() => initialize());
        }


        private async Task initialize()
        {
            PluginContext.Log.Debug("initialize");
            buttonStatus(true);
        }

        private async void btnClose_Click(object sender, RoutedEventArgs e)
        {
                // Called on the UI thread, BeginInvoke queues Close to run after this handler
                // yields, and the await resumes once that queued Close has run.
                await this.Dispatcher?.BeginInvoke(new Action(() =>
                {
                    PluginContext.Log.Debug("Closing window by button.");
                    this.Close();
                    PluginContext.Log.Debug("initialize :: btnClose_Click()");
                }));
        }

        private void VWWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // Disposing the CompositeDisposable disposes every item it holds, and anything added
            // later is disposed immediately.
            this.subscriptions?.Dispose();
        }
    }
}
