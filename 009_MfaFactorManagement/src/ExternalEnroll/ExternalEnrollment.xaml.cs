/*
 * Hosts the page for enrolling an external factor by binding its markup to a view model built
 * around the factor passed in.
 */
using System.Windows;
using System.Windows.Controls;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Common;

namespace MfaFactorManagement.ExternalEnroll
{
    /// <summary>
    /// Interaction logic for ExternalEnrollment.xaml
    /// </summary>
    public partial class ExternalEnrollment : Page
    {
        public ExternalEnrollment(ExternalFactor externalFactor)
        {
            InitializeComponent();
            DataContext = new ExternalEnrollmentViewModel(externalFactor);
        }
    }
}
