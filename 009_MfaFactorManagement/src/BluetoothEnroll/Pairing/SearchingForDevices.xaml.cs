/*
 * Code-behind for the device search progress view; the constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    /// <summary>
    /// Interaction logic for SearchingForDevices.xaml
    /// </summary>
    public partial class SearchingForDevices : UserControl
    {
        public SearchingForDevices()
        {
            InitializeComponent();
        }
    }
}
