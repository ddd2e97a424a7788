using System;
using System.Windows;
using System.Windows.Controls;
using MfaFactorManagement.Common;
using GALDEZO.MFA.Adapter;

namespace MfaFactorManagement.Controls
{
    public partial class PinError : UserControl
    {
        // The Navigator used to return to the home page on 'Return Home'.
        public Navigator Navigator { get; set; }

        // The UI instance on which to call DissmissErrorMessage on buttons which revert back to PIN entry.
        public PtdUi Ui { get; set; }

        // The control to be hidden when this is made visible. 
        public UIElement ToHide { get; set; }

        /// <summary>
        /// Navigator, Ui and ToHide must be set before any handler runs, because each is
        /// dereferenced without a null check.
        /// </summary>
        public PinError()
        {
            InitializeComponent();
        }

        // Event handler for receiving PTD error codes.
        public void ErrorMessageHandler(Int32 errorCode, string englishMessage)
        {
            // Try again
            if (errorCode == 0)
            {
                // Zero means try again. The error is dismissed, and this control and ToHide keep
                // their current visibility.
                Ui.DismissErrorMessage();
                return;
            }

            // It is a defined PTD error code
            if (ErrorCodes.IsKnownPTDError(errorCode))
            {
                // Known PTD codes get a localized message, and this control takes the place of
                // ToHide.
                this.Description.Text = ErrorCodes.LocalizedMessage(errorCode);
                this.ToHide.Visibility = Visibility.Hidden;
                this.Visibility = Visibility.Visible;

            }
            else
            {
                // It is an error from the Engine. Only  show it if an engine-provided error message exists
                if (englishMessage != "")
                {
                    this.Description.Text = englishMessage;
                    this.ToHide.Visibility = Visibility.Hidden;
                    this.Visibility = Visibility.Visible;
                }
                else
                {
                    // Log it and ignore/get  out 
                    Diagnostics.Log("PinError", Diagnostics.Severity.FAILURE, "Unknown PTD/PIN error: 0x" + errorCode.ToString("x"));
                    Ui.DismissErrorMessage();
                }
            }
        }

        // Event handler for returning to Pin management. 
        private void TryAgain_Click(object sender, RoutedEventArgs e)
        {
            // This reverses the swap made when the error was shown, then returns to PIN entry.
            this.Visibility = Visibility.Hidden;
            this.ToHide.Visibility = Visibility.Visible;
            this.Ui.DismissErrorMessage();
        }

        // Event handler for returning to the main page.
        private void ReturnHome_Click(object sender, RoutedEventArgs e)
        {
            // The error is dismissed before navigating home. Unlike TryAgain, visibility is not
            // restored.
            this.Ui.DismissErrorMessage();
            this.Navigator.Navigate(new FactorStatus());
        }
    }
}
