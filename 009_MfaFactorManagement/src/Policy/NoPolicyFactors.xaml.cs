/*
 * WPF page whose constructor loads its XAML, then shows the version string from the shared
 * DiscoveryApi instance in its VersionNumber text block.
 */
using System.Windows.Controls;
using MfaFactorManagement.Model;

namespace MfaFactorManagement.Policy
{
    /// <summary>
    /// Interaction logic for NoPolicyFactors.xaml
    /// </summary>
    public partial class NoPolicyFactors : Page
    {
        public NoPolicyFactors()
        {
            InitializeComponent();
            DiscoveryApi mfaApi = DiscoveryApi.GetInstance();
            // InitializeComponent must run first, because it creates the VersionNumber element
            // this line writes to.
            VersionNumber.Text = mfaApi.GetVersionNumber();
        }
    }
}
