using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.Common
{
    /// <summary>
    /// Interaction logic for Alert.xaml
    /// </summary>
    public partial class Alert : UserControl
    {
        /// <summary>
        /// Vector icon; the shape lives entirely in the XAML.
        /// </summary>
        public Alert()
        {
            InitializeComponent();
        }
    }
}
