/*
 * Holds back the main window's close until the user confirms. The first Closing is cancelled and a
 * confirm dialog is shown; a Yes marks the close as confirmed and closes again, and that close
 * goes through. Subclasses change what Yes does by overriding OnConfirmYes, and Dispose detaches
 * from Closing.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace MfaFactorManagement.Common
{
    public class ExitConfirmer : IDisposable
    {
        protected MainWindow mainWindow;
        protected Controls.CancelDialog confirmDialog;

        private bool closeConfirmed;

        public ExitConfirmer(Controls.CancelDialog confirmDialog)
        {
            mainWindow = (Application.Current as App).MainWindow;
            this.confirmDialog = confirmDialog;
            mainWindow.Closing += mainWindow_Closing;
        }

        void mainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!closeConfirmed)
            {
                // Subscribed once per prompt and removed in confirmDialog_Done, so repeated close
                // attempts never stack handlers.
                confirmDialog.Done += confirmDialog_Done;
                mainWindow.StartShowingDialog(confirmDialog);
                e.Cancel = true;
            }
        }

        protected void confirmDialog_Done(Controls.CancelDialog.Choice choice)
        {
            confirmDialog.Done -= confirmDialog_Done;

            mainWindow.StopShowingDialog();

            if (choice == Controls.CancelDialog.Choice.Yes)
            {
                closeConfirmed = true;

                OnConfirmYes();
            }
        }


        protected virtual void OnConfirmYes()
        {
            mainWindow.Close();
        }


        public void Dispose()
        {
            mainWindow.Closing -= mainWindow_Closing;
        }
    }
}
