/*
 * Provides a button that raises GoHome when clicked if anything has subscribed, and otherwise
 * navigates home through its own Navigator. HomebuttonAction is public, so code can trigger the
 * same behaviour without a click.
 */
using MfaFactorManagement.Common;
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.Controls
{
    public class HomeButtonControl : Button
    {
        public delegate void GoHomeHandler();
        public event GoHomeHandler GoHome;

        Navigator navigator;

        public HomeButtonControl()
            : base()
        {
            // With the key set to the runtime type, each subclass looks up a default style for its
            // own type.
            this.DefaultStyleKey = this.GetType();
            navigator = new Navigator();

            this.Click += (s, e) => {
                HomebuttonAction();
            };
        }

        public void HomebuttonAction()
        {
            if (GoHome != null)
            {
                GoHome();
            }
            else
            {
                navigator.NavigateHome();
            }
        }
    }
}
