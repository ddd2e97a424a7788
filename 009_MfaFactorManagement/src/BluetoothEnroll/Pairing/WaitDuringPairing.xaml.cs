using System.Windows.Controls;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    /// <summary>
    /// Interaction logic for WaitDuringPairing.xaml
    /// </summary>
    public partial class WaitDuringPairing : UserControl
    {
        /// <summary>
        /// Code-behind only; the page's data comes from its view model.
        /// </summary>
        public WaitDuringPairing() { InitializeComponent(); }
    }
}
