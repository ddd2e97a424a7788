/*
 * Code-behind for the pairing-failure control; it only loads its XAML and holds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    /// <summary>
    /// Interaction logic for BluetoothPairFailed.xaml
    /// </summary>
    public partial class BluetoothPairFailed : UserControl
    {
        public BluetoothPairFailed()
        {
            InitializeComponent();
        }
    }
}
