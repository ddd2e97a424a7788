/*
 * Routes a page change to the main window, allowing at most one target per Navigator and deferring
 * it while Suspended is set. Navigate raises NavigationDesired before navigating so a listener can
 * abort work first. Setting Suspended back to false then performs the held navigation.
 */
using System.Windows.Controls;
using System.Windows;

using MfaFactorManagement.Controls;

namespace MfaFactorManagement.Common
{
    public class Navigator
    {
        public delegate void NavigationDesiredHandler();
        public event NavigationDesiredHandler NavigationDesired;


        Page targetPage;


        bool suspended;


        public void Navigate(Page page)
        {
            // Once a target is stored, later calls are ignored, and nothing here clears
            // targetPage.
            if (targetPage == null)
            {
                targetPage = page;

                if (NavigationDesired != null)
                {
                    NavigationDesired();
                }

                if (!suspended)
                {
                    (Application.Current as App).MainWindowNavigate(targetPage);
                }
            }
        }


        public bool Suspended
        {
            get
            {
                return suspended;
            }
            set
            {
                suspended = value;

                if (!suspended && (targetPage != null))
                {
                    (Application.Current as App).MainWindowNavigate(targetPage);
                }
            }
        }

        public void NavigateHome()
        {
            Navigate(new FactorStatus());
        }
    }
}
