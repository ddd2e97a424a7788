/*
 * View model showing which Bluetooth device was paired: it keeps the device passed to its
 * constructor, reads its name on each DeviceName get and ignores assignments.
 */
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    internal class DevicePairedViewModel : PairingBaseViewModel
    {
        BluetoothDevice device;
        public string DeviceName
        {
            get
            {
                return device.name;
            }
            set
            {
                // Not allowed to be changed, only viewed.
            }
        }
        public DevicePairedViewModel(BluetoothDevice dev)
        {
            device = dev;
        }
    }
}
