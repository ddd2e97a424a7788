using System.Windows.Controls;
using MfaFactorManagement.Model;

namespace MfaFactorManagement.Policy
{
    /// <summary>
    /// Interaction logic for NoPolicy.xaml
    /// </summary>
    public partial class NoPolicy : Page
    {
        public NoPolicy()
        {
            // Must run before VersionNumber is touched, because the named element is set up here.
            InitializeComponent();
            DiscoveryApi mfaApi = DiscoveryApi.GetInstance();
            VersionNumber.Text = mfaApi.GetVersionNumber();
        }
    }

    /**
     * A simple exception class used to check if our Client has access
     * to our keys.
     */
    public class PolicyAccessException : System.Exception
    {
        /// <summary>
        /// MfabPolicy catches this type to fall back to defaults for unreadable keys.
        /// </summary>
        public PolicyAccessException(string message) : base(message) { }
    }

}
