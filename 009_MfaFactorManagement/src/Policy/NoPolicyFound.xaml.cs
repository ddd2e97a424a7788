using System.Windows.Controls;

namespace MfaFactorManagement.Policy
{
    /// <summary>
    /// Interaction logic for NoPolicy.xaml
    /// </summary>
    public partial class NoPolicy : Page
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public NoPolicy()
        {
            // Holds no logic beyond its XAML.
            InitializeComponent();
        }
    }
}
