/*
 * Asks for confirmation before the Home button leaves the current page. Each GoHome shows the
 * cancel dialog, and a Yes navigates to a new FactorStatus page through the Navigator, which may
 * hold the move back while suspended.
 */
using System.Windows;

using MfaFactorManagement.Controls;

namespace MfaFactorManagement.Common
{
    public class HomeConfirmer
    {
        protected MainWindow mainWindow;
        protected Navigator navigator;
        private CancelDialog confirmDialog;


        public HomeConfirmer(Navigator navigator, HomeButtonControl home, CancelDialog confirmDialog)
        {
            this.navigator = navigator;

            this.confirmDialog = confirmDialog;
            mainWindow = (Application.Current as App).MainWindow;

            home.GoHome += GoHome;
        }


        public void GoHome()
        {
            // The handler is added per prompt and removed when the dialog finishes, so only one is
            // attached at a time.
            confirmDialog.Done += confirmDialog_Done;
            mainWindow.StartShowingDialog(confirmDialog);
        }

        protected void confirmDialog_Done(Controls.CancelDialog.Choice choice)
        {
            confirmDialog.Done -= confirmDialog_Done;

            mainWindow.StopShowingDialog();

            if (choice == Controls.CancelDialog.Choice.Yes)
            {
                navigator.Navigate(new FactorStatus());
            }
        }
    }
}
