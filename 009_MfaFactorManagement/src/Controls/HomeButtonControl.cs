/*
 * Button whose click calls the GoHome handlers if any are attached, and otherwise navigates home
 * through its own Navigator.
 */
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls.Configuration;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;


namespace MfaFactorManagement.Controls
{
    public class HomeButtonControl : Button
    {

        private Navigator navigator;

        public HomeButtonControl()
        {
            // Looks up the default style keyed by the runtime type, so a subclass uses its own
            // style.
            this.DefaultStyleKey = this.GetType();
          
            navigator = new Navigator();

            this.Click += (object s, System.Windows.RoutedEventArgs e) =>
            {
                HomebuttonAction();
            };
        }

        
        public void HomebuttonAction()
        {
            if (GoHome != null) { GoHome(); return; }
            navigator.NavigateHome();
        }

        public delegate void GoHomeHandler();

        public event GoHomeHandler GoHome;

       
    }
}
