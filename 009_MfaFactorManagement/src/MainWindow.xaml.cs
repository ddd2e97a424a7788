/*
 * Hosts the app's pages in MainFrame, with a dialog overlay above them. Navigate clears the back
 * journal and the BrowseBack gestures are removed, so the user only moves forward. is_showing and
 * the DialogVisibilityChanged event track the overlay. In a remote session, navigation, mouse
 * presses, key presses and focus redirect to a FailurePage. At startup, SingleMutexHandler decides
 * between showing WhatIsMfa and bringing the running window forward.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using MfaFactorManagement.Common;
using MfaFactorManagement.Intro;
using MfaFactorManagement.Properties;


namespace MfaFactorManagement
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// is_showing is true from StartShowingDialog until StopShowingDialog, and is exposed
        /// read-only through ShowingDialog.
        /// </summary>
        bool is_showing;


        public event Action<bool> DialogVisibilityChanged;
        public event Action Navigated;
        
        
        /// <summary>
        /// Initializes this instance.
        /// Disables the keyboard navigation for back and forward.
        /// </summary>
        public MainWindow()
        {
            is_showing = false;
            InitializeComponent();

            // Frame navigations are re-raised as the parameterless Navigated event.
            MainFrame.NavigationService.Navigated += NavigationService_Navigated;

            // Removing the BrowseBack input gestures takes away the default keyboard shortcuts for
            // going back.
            NavigationCommands.BrowseBack.InputGestures.Clear();
        }

        /// <summary>
        /// Gets a value indicating whether the dialog window is showing.
        /// </summary>
        /// <value>
        /// <c>true</c> if [showing dialog]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowingDialog
        {
            get
            {
                return is_showing;
            }
        }

        /// <summary>
        /// Navigates the specified page.
        /// </summary>
        /// <param name="page">The page.</param>
        public void Navigate(Page page)
        {
            // In a remote session the requested page is not shown. The failure page is navigated
            // to instead, with the requested page as its return target.
            if (App.IsRemoteSession)
            {
                RemoteConnectionRedirect(page);
            }
            else
            {
                MainFrame.Navigate(page);
            }

            // Back entries present in the frame journal are removed, so earlier pages are not kept
            // for back navigation.
            while (MainFrame.NavigationService.CanGoBack)
            {
                MainFrame.NavigationService.RemoveBackEntry();
            }
        }

        /// <summary>
        /// Starts the showing dialog.
        /// Dims the main window and shows the dialog.
        /// </summary>
        /// <param name="control">The control.</param>
        public void StartShowingDialog(ContentControl control)
        {
            // Here the flag is set and listeners are notified before the overlay appears.
            // StopShowingDialog works in the reverse order: it hides the overlay and clears its
            // content first, then resets the flag and notifies.
            is_showing = true;

            if (DialogVisibilityChanged != null)
            {
                DialogVisibilityChanged(true);
            }

            Dialog.Visibility = Visibility.Visible;
            DialogContent.Content = control;
        }

        /// <summary>
        /// Stops the showing dialog.
        /// Brightens the main window and hides the dialog.
        /// </summary>
        public void StopShowingDialog()
        {
            DialogContent.Content = null;
            Dialog.Visibility = Visibility.Collapsed;

            is_showing = false;

            if (DialogVisibilityChanged != null)
            {
                DialogVisibilityChanged(false);
            }
        }

        void NavigationService_Navigated(object sender, NavigationEventArgs e)
        {
            if (Navigated != null)
            {
                Navigated();
            }
        }

        private void WindowCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void WindowMinimizeClick(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

		private void Window_StateChanged(object sender, EventArgs e)
		{
			// A maximized state is switched straight back to Normal, so the window keeps its
			// normal size.
			if ( WindowState == System.Windows.WindowState.Maximized )
			{
				WindowState = System.Windows.WindowState.Normal;
			}
		}

		private void Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
            // Any mouse press during a remote session redirects to the failure page, passing the
            // frame's current content as the page to return to.
            if (App.IsRemoteSession)
            {
                RemoteConnectionRedirect((Page)this.MainFrame.Content);
            }

			// A left press that reaches the window starts DragMove, letting the user drag the
			// window.
			if (e.ChangedButton == MouseButton.Left)
			{
				DragMove();
			}
		}

		/// <summary>
		/// This repeats the check in Window_Initialized: when CheckMutex returns true the intro
		/// starts at WhatIsMfa, otherwise the running window is maximized.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            if (SingleMutexHandler.CheckMutex())
            {
                Navigate(new WhatIsMfa());
            }
            else
            {
                WindowHandler.MaximizeRunningWindow();
            }
        }

		private void HelpClick(object sender, RoutedEventArgs e)
		{
			ShowHelp CheckMyMFASettingsClick = new ShowHelp();
			CheckMyMFASettingsClick.helpClicked();
		}

		private void KeyPressed(object sender, KeyEventArgs e)
		{
            if (App.IsRemoteSession)
            {
                RemoteConnectionRedirect((Page)this.MainFrame.Content);
            }

			if (e.Key == Key.Escape)
			{
				// Marking Escape as handled stops it from reaching other handlers.
				e.Handled = true; //suppresses escape key functioning
			}
		}

        private void Window_Initialized(object sender, EventArgs e)
        {
            if (SingleMutexHandler.CheckMutex())
            {
                Navigate(new WhatIsMfa());
            }
            else
            {
                WindowHandler.MaximizeRunningWindow();
            }
        }

        /// <summary>
        /// Each focus gain rechecks for a remote session. RemoteConnectionRedirect does nothing
        /// when IsRemoteSession is false.
        /// </summary>
        private void Window_GotFocus(object sender, RoutedEventArgs e)
        {
            RemoteConnectionRedirect((Page)this.MainFrame.Content);
        }

        /// <summary>
        /// Checks for RDP connection, will redirect to failure screen if one is detected.
        /// </summary>
        /// <param name="returnToPage"></param>
        public void RemoteConnectionRedirect(Page returnToPage = null)
        {
            // The FailurePage test stops repeated focus, mouse and key events from stacking new
            // failure pages. Try-again and return-home both point to returnToPage, which may be
            // null when called with no argument.
            if (App.IsRemoteSession)
            {
                Diagnostics.Log("MainWindow", Diagnostics.Severity.WARNING, "Remote connection detected, redirecting to failure screen.");

                // Don't redirect if we're already on the failure screen.
                if (!(returnToPage is FailurePage))
                {
                    this.MainFrame.Navigate(new FailurePage(FailurePage.EnrollmentStatus.Hidden)
                    {
                        Heading = Properties.Resources.FailurePage_ErrorCode_Remote_desktop_connection_detected_Heading,
                        ErrorMessage = Properties.Resources.FailurePage_ErrorCode_Remote_desktop_connection_detected_Text,
                        TryAgainPage = returnToPage,
                        ReturnHomePage = returnToPage
                    });
                }
            }
        }
    }
}
