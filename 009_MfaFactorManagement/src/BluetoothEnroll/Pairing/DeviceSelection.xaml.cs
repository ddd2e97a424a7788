using System.Windows.Controls;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    /// <summary>
    /// Interaction logic for DeviceSelection.xaml
    /// </summary>
    public partial class DeviceSelection : UserControl
    {
        /// <summary>
        /// Code-behind only; the list and commands come from DeviceSelectionViewModel.
        /// </summary>
        public DeviceSelection()
        {
            InitializeComponent();
        }
    }
}
