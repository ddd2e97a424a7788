/*
 * View model for the wait while pairing runs: it holds the device and a WaitingText message that
 * is either built from a resource text plus the device name or supplied by the caller.
 */
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;
using MfaFactorManagement.Properties;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    internal class WaitDuringPairingViewModel : PairingBaseViewModel
    {
        BluetoothDevice device;
        public string WaitingText { get; set; }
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

        public WaitDuringPairingViewModel(BluetoothDevice device)
        {
            this.device = device;
            // DeviceName reads the device stored just above, so this assignment must come after
            // it.
            this.WaitingText = Resources.BT_WaitForPairingNumber_BodyText1_Text + this.DeviceName + " .";
        }

        public WaitDuringPairingViewModel(BluetoothDevice device, string waitingMessage)
        {
            this.device = device;
            this.WaitingText = waitingMessage;
        }
    }
}
