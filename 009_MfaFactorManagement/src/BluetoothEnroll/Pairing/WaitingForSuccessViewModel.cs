/*
 * View model for the wait-for-success step: it keeps the device from its constructor, reads its
 * name on each DeviceName get and discards assignments.
 */
using GALDEZO.MFA.Adapter;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    internal class WaitingForSuccessViewModel : PairingBaseViewModel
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

        public WaitingForSuccessViewModel(BluetoothDevice device)
        {
            this.device = device;
        }
    }
}
