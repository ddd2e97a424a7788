/*
 * Code-behind for a user control whose Initialize call hides the whole control and takes the
 * spinner element out of the Actions panel.
 */
using MfaFactorManagement.Model;
using MfaFactorManagement.Model.Actions;
using MfaFactorManagement.Model.Factors;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.Controls
{
    public partial class FactorActions : UserControl
    {
        public FactorActions()
        {
            InitializeComponent();
        }

        public void Initialize(AFactor factor)
        {
            this.Visibility = Visibility.Hidden;

            // Remove Spinner
            Actions.Children.Remove(SpinnerControl);
        }
    }
}
