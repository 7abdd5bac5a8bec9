/*
 * A wait dialog that shows a message and replaces it with each VivaWallet.OperationStatusUpdate
 * status while the window is open. Its Cancel button only closes the window, and the
 * ShowCancleButton setting can hide it.
 */
using System.Windows;
using System.Windows.Input;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.Properties;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.WpfWindow
{
    /// <summary> Interaction logic for WaitWindow.xaml. </summary>
    public partial class WaitWindow
    {
        public static readonly RoutedCommand ExitCommand = new RoutedCommand("Exit", typeof(Window));

        public WaitWindow(string message)
        {
            this.InitializeComponent();
            txtHeader.Text = message;
            closeBtn.Content = "Cancel";
            if (!Settings.Default.ShowCancleButton)
            {
                // Hidden rather than Collapsed, so the button keeps its space in the layout.
                this.closeBtn.Visibility = Visibility.Hidden;
            }

            // The static event holds a reference to this window until the window is closed.
            VivaWallet.VivaWallet.OperationStatusUpdate += HandleOperationStatusUpdate;
            Closed += (sender, e) => VivaWallet.VivaWallet.OperationStatusUpdate -= HandleOperationStatusUpdate;
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Invoke runs Close synchronously on the application's dispatcher thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Close();
            });
        }

        private void HandleOperationStatusUpdate(string newStatus)
        {
            // Sets the text directly, so the event must be raised on this window's UI thread; from
            // another thread WPF throws InvalidOperationException.
            txtHeader.Text = newStatus;
        }
    }
}
