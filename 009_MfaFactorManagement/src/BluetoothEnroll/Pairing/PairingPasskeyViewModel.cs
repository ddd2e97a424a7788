/*
 * View model for confirming a pairing passkey that arrives as text: it copies the device name and
 * code into settable properties, and its accept and reject commands call the delegate with true or
 * false.
 */
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    internal class PairingPasskeyViewModel : PairingBaseViewModel
    {
        public string DeviceName { set; get; }
        public string Code { set; get; }
        public EmptyCommand AcceptPin { set; get; }
        public EmptyCommand RejectPin { set; get; }

        public PairingPasskeyViewModel(BluetoothDevice device, string code, BTPairingViewModel.ConfirmCodeDelegate del)
        {
            DeviceName = device.name;
            Code = code;
            AcceptPin = new EmptyCommand(() => del(true));
            RejectPin = new EmptyCommand(() => del(false));
            OnPropertyChanged("IsCodeReady");
            OnPropertyChanged("Code");
        }
    }
}
