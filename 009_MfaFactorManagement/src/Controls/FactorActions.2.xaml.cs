/*
 * Hides the factor action panel and drops its spinner once a factor is supplied.
 */
using MfaFactorManagement.Model.Factors;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.Controls
{
    /// <summary>
    /// Interaction logic for FactorActions.xaml
    /// </summary>
    public partial class FactorActions : UserControl
    {
        public FactorActions()
        {
            InitializeComponent();
        }

        public void Initialize(AFactor factor)
        {
            // Hidden, not Collapsed, so the control still keeps its place in the layout; the
            // spinner is then taken out of the Actions panel's children.
            Visibility = Visibility.Hidden;
            Actions.Children.Remove(SpinnerControl);
        }
    }
}
