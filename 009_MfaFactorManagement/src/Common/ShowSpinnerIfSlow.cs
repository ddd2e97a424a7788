/*
 * Shows the WaitForOperations dialog only if an operation lasts more than one second. Start arms a
 * one-shot DispatcherTimer; its first tick stops the timer and shows the dialog. Stop cancels a
 * pending tick and hides the dialog if it was shown, and Dispose stops and detaches the tick
 * handler.
 */
using System;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.Common
{
    class ShowSpinnerIfSlow : IDisposable
    {
        MainWindow mainWindow;

        bool showingSpinner;

        DispatcherTimer timer;


        public ShowSpinnerIfSlow()
        {
            mainWindow = (Application.Current as App).MainWindow;
            timer = new DispatcherTimer();
            timer.Tick += timer_Tick;
        }


        public void Start()
        {
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            showingSpinner = true;
            mainWindow.StartShowingDialog(new Controls.WaitForOperations());
        }


        public void Stop()
        {
            timer.Stop();
            if (showingSpinner)
            {
                mainWindow.StopShowingDialog();
            }
        }

        public void Dispose()
        {
            Stop();
            timer.Tick -= timer_Tick;
        }
    }
}
