/*
 * A numeric keypad dialog that builds a string in Result from button presses and raises
 * PropertyChanged on each change, so bindings against the window, which is its own DataContext,
 * update. Each button's CommandParameter picks the action. OK and RETURN close and keep the text,
 * CANCEL clears and closes, X clears, and BACK drops the last character. Any other button appends
 * its Content after the separator, decimal-place and length checks. The decimal separator follows
 * the current thread's culture, and the caller can hide it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Brarovo.Front.Api.VivaWalletPaymentPlugin.VivaWallet;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.WpfWindow
{
    /// <summary> Interaction logic for KeypadWindow.xaml. </summary>
    public partial class KeypadWindow  : INotifyPropertyChanged
    {
        private readonly int maxLength;
        /// <summary>
        /// When true, the next key press replaces the whole text instead of appending to it, and
        /// the flag is then cleared.
        /// </summary>
        private bool ownerTextExist;
        private string _result;
        public string Result
        {
            get { return _result; }
            private set
            {
                _result = value;
                this.OnPropertyChanged("Result");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// With the default, input is capped at nine characters; disableComma hides the separator
        /// key.
        /// </summary>
        internal KeypadWindow(string text = "", bool disableComma = false, int _maxLength = 9)
        {
            this.InitializeComponent();
            maxLength = _maxLength;
            if (disableComma)
            {
                DotComma.Visibility = Visibility.Collapsed;
            }
            Result = string.Empty;
            // button_Click compares against this Content, so the separator checks follow the same
            // culture.
            DotComma.Content = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            lblDescription.Content = text;
            this.DataContext = this;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            Button _button = sender as Button;
            switch (_button.CommandParameter.ToString())
            {
                case "OK":
                    Close();
                    break;
                case "CANCEL":
                    Result = string.Empty;
                    Close();
                    break;
                case "X":
                    Result = string.Empty;
                    break;
                case "RETURN":
                    Close();
                    break;
                case "BACK":
                    if (Result.Length > 0)
                    {
                        Result = Result.Remove(Result.Length - 1);
                    }
                    break;
                default:
                    if (ownerTextExist)
                    {
                        this.Result = String.Empty;
                        this.ownerTextExist = false;
                    }
                    // Ignores the separator key when Result already contains a separator.
                    if (!(_button.Content.ToString().Equals(DotComma.Content.ToString()) && Result.ToCharArray().Count(c => c == DotComma.Content.ToString()[0]) > 0))
                    {
                        // The substring runs from the separator to the end and includes it, so a
                        // length above 2 means two decimals are already typed. For example, "3.14"
                        // gives ".14", length 3, and further keys are ignored.
                        if (!(Result.Contains(DotComma.Content.ToString()) && Result.Substring(Result.IndexOf(DotComma.Content.ToString()), Result.Length - Result.IndexOf(DotComma.Content.ToString())).Length > 2))
                        {
                            // maxLength counts every character, the separator included.
                            if (Result.Length < maxLength)
                            {
                                Result += _button.Content.ToString();
                            }
                        }
                    }
                    break;
            }
        }
    }
}
