/*
 * Displays a failure screen with a heading, description, optional status line, optional error
 * detail and buttons for retrying or going home. Callers construct it with an enrollment status
 * that sets the status line and button visibility, then set write-only properties that push values
 * straight into the controls and may reveal hidden ones. The buttons and the home control lead to
 * pages held by this page, and all navigation is skipped while App.IsRemoteSession is true.
 */
using MfaFactorManagement.Model.Factors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace MfaFactorManagement.Common
{
    /// <summary>
    /// Interaction logic for FailurePage.xaml
    /// </summary>
    public partial class FailurePage : Page
    {
        private Page tryAgainPage = null;
        private Page returnHomePage = null;

        public enum EnrollmentStatus
        {
            Hidden,
            NotEnrolled,
            NoSignedEngine
        }

        public FailurePage(EnrollmentStatus status)
        {
            InitializeComponent();
            // Retry and error detail start collapsed; setting TryAgainPage or
            // ErrorCode/ErrorMessage afterwards makes them visible.
            TryAgainButton.Visibility = Visibility.Collapsed;
            ErrorDetail.Visibility = Visibility.Collapsed;
            switch (status)
            {
                case EnrollmentStatus.Hidden:
                    Status.Visibility = Visibility.Collapsed;
                    break;
                case EnrollmentStatus.NotEnrolled:
                    Status.Visibility = Visibility.Visible;
                    StatusLabel.Text = MfaFactorManagement.Properties.Resources.FailurePage_NotEnrolled;
                    break;
                case EnrollmentStatus.NoSignedEngine:
                    Status.Visibility = Visibility.Visible;
                    StatusLabel.Text = MfaFactorManagement.Properties.Resources.FailurePage_Signed_engine_dll_missing;
                    // Hidden keeps the buttons' layout space while Collapsed removes the home
                    // control entirely, so none of these navigation controls stay visible for this
                    // status.
                    ReturnHome.Visibility = Visibility.Hidden;
                    TryAgainButton.Visibility = Visibility.Hidden;
                    HomeBtnControl.Visibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The parameterless form hides every optional element, leaving only the heading and
        /// description for the caller to fill.
        /// </summary>
        public FailurePage()
        {
            InitializeComponent();
            TryAgainButton.Visibility = Visibility.Collapsed;
            HomeBtnControl.Visibility = Visibility.Collapsed;
            ReturnHome.Visibility = Visibility.Collapsed;
            ErrorDetail.Visibility = Visibility.Collapsed;
            Status.Visibility = Visibility.Collapsed;
            StatusLabel.Visibility = Visibility.Collapsed;
        }

        public String Heading
        {
            set
            {
                HeadingLabel.Content = value;
            }
        }

        public String Description
        {
            set
            {
                DescriptionLabel.Text = value;
            }
        }

        public int ErrorCode
        {
            set
            {
                // Maps the code to localized text and routes it through ErrorMessage, which also
                // makes the detail visible.
                ErrorMessage = ErrorCodes.LocalizedMessage(value);
            }
        }

        public String ErrorMessage
        {
            set
            {
                ErrorDetail.Text = value;
                ErrorDetail.Visibility = Visibility.Visible;
            }
        }

        public Page TryAgainPage
        {
            get
            {
                return tryAgainPage;
            }
            set
            {
                // Null hides the retry button and non-null shows it, so the button is only shown
                // when it has a target.
                if (value == null)
                {
                    TryAgainButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    TryAgainButton.Visibility = Visibility.Visible;
                }
                tryAgainPage = value;
            }
        }

        public Page ReturnHomePage
        {
            get
            {
                // Created on first use and cached, so repeated home clicks reach the same
                // FactorStatus instance unless a caller supplied another page.
                if (returnHomePage == null)
                {
                    returnHomePage = new FactorStatus();
                }
                return returnHomePage;
            }
            set
            {
                returnHomePage = value;
            }
        }


        private void ReturnHome_Click(object sender, RoutedEventArgs e)
        {
            // In a remote session the click is ignored and no navigation happens.
            if (!App.IsRemoteSession)
            {
                NavigationService.Navigate(ReturnHomePage);
            } 
            
        }

        private void TryAgain_Click(object sender, RoutedEventArgs e)
        {
            if (tryAgainPage != null && !App.IsRemoteSession)
            {
                NavigationService.Navigate(tryAgainPage);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The home control's GoHome event is routed to the same home navigation as the
            // ReturnHome button.
            HomeBtnControl.GoHome += HomeBtnControl_GoHome;
        }

        private void HomeBtnControl_GoHome()
        {
            if (!App.IsRemoteSession)
            {
                NavigationService.Navigate(ReturnHomePage);
            }
        }
    }
}
