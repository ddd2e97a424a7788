using System.Windows.Controls;

namespace MfaFactorManagement.Policy
{
    /// <summary>
    /// Interaction logic for NoPolicyFactors.xaml
    /// </summary>
    public partial class NoPolicyFactors : Page
    {
        public NoPolicyFactors()
        {
            // Holds no logic beyond its XAML.
            InitializeComponent();
        }
    }
}
