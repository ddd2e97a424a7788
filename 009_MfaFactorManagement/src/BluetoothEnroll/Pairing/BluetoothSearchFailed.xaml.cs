/*
 * Code-behind for a Bluetooth pairing view control; its constructor only loads the XAML-defined
 * layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    /// <summary>
    /// Interaction logic for BluetoothSearchFailed.xaml
    /// </summary>
    public partial class BluetoothSearchFailed : UserControl
    {
        public BluetoothSearchFailed()
        {
            InitializeComponent();
        }
    }
}
