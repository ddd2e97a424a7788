using System.Windows.Controls;

namespace MfaFactorManagement.Controls
{
    /// <summary>
    /// Interaction logic for WaitForOperations.xaml
    /// </summary>
    public partial class WaitForOperations : UserControl
    {
        /// <summary>
        /// There is no code-behind logic here; the content comes entirely from XAML.
        /// </summary>
        public WaitForOperations()
        {
            InitializeComponent();
        }

    }
}
