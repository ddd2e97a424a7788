/*
 * View model for a failed Bluetooth pairing. It keeps the device and an error text and chooses an
 * info text by device type. It also offers commands that call back into the pairing flow. The
 * static factories each pick a resource message, one filling in a Windows error code, and all of
 * them pass it to the public constructor together with the two return delegates.
 */
using MfaFactorManagement.Common;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    class BluetoothPairFailedViewModel : PairingBaseViewModel
    {
        /// <summary>
        /// Set once by the constructor; it must be non-null, because the constructor reads its
        /// device_type and DeviceName reads its name.
        /// </summary>
        private GALDEZO.MFA.Adapter.BluetoothDevice dev;
        private string errormessage;

        /// <summary>
        /// Returns the text chosen by the factory or the constructor caller; assigned values are
        /// discarded.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return errormessage;
            }
            set
            {

            }
        }

        /// <summary>
        /// Computed once in the constructor from the device type and never changed afterwards.
        /// </summary>
        public string InfoText { get; private set; }

        public string DeviceName
        {
            get
            {
                // Read from the device each time, so it reflects the device object's current name.
                return dev.name;
            }
            set
            {

            }
        }

        /// <summary>
        /// errcode is inserted into the resource template with string.Format; the other factories
        /// use a fixed resource text.
        /// </summary>
        public static BluetoothPairFailedViewModel WindowsError(GALDEZO.MFA.Adapter.BluetoothDevice device, ulong errcode, BTPairingViewModel.ReturnToPairingDelegate returnToPairing, BTPairingViewModel.ReturnToSearchingDelegate returnToSearching)
        {
            string text = string.Format(MfaFactorManagement.Properties.Resources.BluetoothPairFailedViewModel_WindowsError_Pairing_failed_with_code_0x_0_X8_, errcode);

            return new BluetoothPairFailedViewModel(device, text, returnToPairing, returnToSearching);
        }

        public static BluetoothPairFailedViewModel WrongAuth(GALDEZO.MFA.Adapter.BluetoothDevice device, BTPairingViewModel.ReturnToPairingDelegate returnToPairing, BTPairingViewModel.ReturnToSearchingDelegate returnToSearching)
        {
            string text = MfaFactorManagement.Properties.Resources.BluetoothPairFailedViewModel_WrongAuth_Unsupported_authentication_method_requested_by_device_Text;

            return new BluetoothPairFailedViewModel(device, text, returnToPairing, returnToSearching);
        }

        public static BluetoothPairFailedViewModel CodeWrong(GALDEZO.MFA.Adapter.BluetoothDevice device, BTPairingViewModel.ReturnToPairingDelegate returnToPairing, BTPairingViewModel.ReturnToSearchingDelegate returnToSearching)
        {
            string text = MfaFactorManagement.Properties.Resources.BluetoothPairFailedViewModel_CodeWrong_The_codes_did_not_match;

            return new BluetoothPairFailedViewModel(device, text, returnToPairing, returnToSearching);
        }

        public static BluetoothPairFailedViewModel Unexpected(GALDEZO.MFA.Adapter.BluetoothDevice device, BTPairingViewModel.ReturnToPairingDelegate returnToPairing, BTPairingViewModel.ReturnToSearchingDelegate returnToSearching)
        {
            string text = MfaFactorManagement.Properties.Resources.BluetoothPairFailedViewModel_Unexpected_Pairing_failed_unexpectedly_Text;

            return new BluetoothPairFailedViewModel(device, text, returnToPairing, returnToSearching);
        }

        public BluetoothPairFailedViewModel(GALDEZO.MFA.Adapter.BluetoothDevice device, string errmessage, BTPairingViewModel.ReturnToPairingDelegate returnToPairing, BTPairingViewModel.ReturnToSearchingDelegate returnToSearching)
        {
            dev = device;
            errormessage = errmessage;

            // Low Energy devices get the BLE-specific info text; every other device type gets the
            // general one.
            InfoText = dev.device_type == GALDEZO.MFA.Adapter.BluetoothDeviceType.BluetoothDeviceTypeBlueToothLowEnergy ? MfaFactorManagement.Properties.Resources.BT_BluetoothPairFailed_Info_Text_BLE : MfaFactorManagement.Properties.Resources.BT_BluetoothPairFailed_Info_Text;

            // The lambdas delay the delegate calls until a command runs; SearchAgain returns to
            // searching and PairAgain returns to pairing.
            SearchAgain = new EmptyCommand(() => returnToSearching(), null);
            PairAgain = new EmptyCommand(() => returnToPairing(), null);
        }

        public EmptyCommand SearchAgain { get; set; }
        public EmptyCommand PairAgain { get; set; }
    }
}
