/*
 * Code-behind for the view shown while awaiting pairing success; it only loads its XAML.
 */
using System.Windows.Controls;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    /// <summary>
    /// Interaction logic for WaitingForSuccess.xaml
    /// </summary>
    public partial class WaitingForSuccess : UserControl
    {
        public WaitingForSuccess()
        {
            InitializeComponent();
        }
    }
}
