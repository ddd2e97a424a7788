/*
 * View model for confirming a numeric pairing code: the constructor formats the PIN once and
 * builds accept and reject commands that report the user's answer to the given delegate.
 */
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;
using System;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    internal class PairingNumberViewModel : PairingBaseViewModel
    {
        BluetoothDevice device;
        string code;

        public string Code { get { return code; } set { } }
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
        
        public PairingNumberViewModel(BluetoothDevice device, UInt64 pin, BTPairingViewModel.ConfirmCodeDelegate del)
        {
            this.device = device;
            // Pads to at least six digits, so a pin of 4821 shows as 004821, while a longer value
            // keeps every digit.
            code = string.Format("{0,0:000000}", pin);
            AcceptPin = new EmptyCommand(() => del(true));
            RejectPin = new EmptyCommand(() => del(false));
            OnPropertyChanged("IsCodeReady");
            OnPropertyChanged("Code");
        }

        public EmptyCommand AcceptPin { get; set; }
        public EmptyCommand RejectPin { get; set; }
    }
}
