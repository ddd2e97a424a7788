/*
 * Shows PIN error messages in place of another element and lets the user retry or return home.
 * Navigator, Ui and ToHide must be set before ErrorMessageHandler or a button handler runs, since
 * each of them uses these properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.Controls
{
    /// <summary>
    /// Interaction logic for PinError.xaml
    /// </summary>
    public partial class PinError : UserControl
    {
        public MfaFactorManagement.Common.Navigator Navigator { get; set; }
        public GALDEZO.MFA.Adapter.PtdUi Ui { get; set; }
        public UIElement ToHide { get; set; }

        public PinError()
        {
            InitializeComponent();
        }
        public void ErrorMessageHandler(int errorCode, string englishMessage)
        {
            // Code 0 only dismisses. A known code gets its localized text; otherwise a non-empty
            // English message is shown as is. Anything else is logged in hex, so 255 logs as 0xff,
            // and is dismissed without display.
            if (errorCode == 0)
            {
                Ui.DismissErrorMessage();
            }
            else if (MfaFactorManagement.Common.ErrorCodes.IsKnownPTDError(errorCode))
            {
                Description.Text = MfaFactorManagement.Common.ErrorCodes.LocalizedMessage(errorCode);
                // Hidden, not Collapsed, keeps the replaced element's layout space while this
                // panel covers it.
                ToHide.Visibility = Visibility.Hidden;
                Visibility = Visibility.Visible;
            }
            else if (englishMessage != "")
            {
                Description.Text = englishMessage;
                ToHide.Visibility = Visibility.Hidden;
                Visibility = Visibility.Visible;
            }
            else
            {
                Diagnostics.Log("PinError", Diagnostics.Severity.FAILURE, "Unknown PTD/PIN error: 0x" + errorCode.ToString("x"));
                Ui.DismissErrorMessage();
            }
        }

        private void TryAgain_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
            ToHide.Visibility = Visibility.Visible;
            Ui.DismissErrorMessage();
        }

        private void ReturnHome_Click(object sender, RoutedEventArgs e)
        {
            Ui.DismissErrorMessage();
            Navigator.Navigate(new FactorStatus());
        }
    }
}
