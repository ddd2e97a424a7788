using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.Common
{
    /// <summary>
    /// Interaction logic for Next.xaml
    /// </summary>
    public partial class Next : UserControl
    {
        /// <summary>
        /// Vector icon; the shape lives entirely in the XAML.
        /// </summary>
        public Next()
        {
            InitializeComponent();
        }
    }
}
