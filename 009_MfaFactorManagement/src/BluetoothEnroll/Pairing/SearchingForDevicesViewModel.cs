/*
 * Stateless view model for the device search step; it holds no data.
 */
using MfaFactorManagement.Common;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    internal class SearchingForDevicesViewModel : PairingBaseViewModel
    {
        public SearchingForDevicesViewModel()
        {
        }
    }
}
