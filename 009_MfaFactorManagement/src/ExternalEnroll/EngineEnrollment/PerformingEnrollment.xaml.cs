/*
 * Code-behind for the PerformingEnrollment view; its constructor only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.ExternalEnroll.EngineEnrollment
{
    /// <summary>
    /// Interaction logic for PerformingEnrollment.xaml
    /// </summary>
    public partial class PerformingEnrollment : UserControl
    {
        public PerformingEnrollment()
        {
            InitializeComponent();
        }
    }
}
