/*
 * Builds the view model for the screen shown after Bluetooth pairing fails. Each static factory
 * picks a localized message for one failure cause and passes it, with the device and two
 * callbacks, to the public constructor. The constructor wraps those callbacks as the SearchAgain
 * and PairAgain commands, so the screen can send the user back to searching for devices or back to
 * pairing.
 */
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.BluetoothEnroll.Pairing;
using MfaFactorManagement.Common;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    internal class BluetoothPairFailedViewModel : PairingBaseViewModel
    {
        private BluetoothDevice dev;
        private string errormessage;
        /// <summary>
        /// Read-only in effect: the empty setter discards any assigned value, so the message given
        /// at construction is the only one ever shown.
        /// </summary>
        public string ErrorMessage { get { return errormessage; }
            set {} }
        public string InfoText { get; private set; }
        /// <summary>
        /// Read from the stored device on each access, so a null device makes this getter throw.
        /// Assignments are ignored, as with ErrorMessage.
        /// </summary>
        public string DeviceName { get { return dev.name; } set { } }

        public static BluetoothPairFailedViewModel WindowsError(BluetoothDevice device, ulong errcode,
            BTPairingViewModel.ReturnToPairingDelegate returnToPairing,
            BTPairingViewModel.ReturnToSearchingDelegate returnToSearching)
        {
            // The numeric Windows error code is inserted into a localized format string. The other
            // factories use fixed texts that carry no code.
            var winerror = string.Format(Properties.Resources.BluetoothPairFailedViewModel_WindowsError_Pairing_failed_with_code_0x_0_X8_, errcode);
            return new BluetoothPairFailedViewModel(device, winerror, returnToPairing, returnToSearching);
        }

        public static BluetoothPairFailedViewModel WrongAuth(BluetoothDevice device,
            BTPairingViewModel.ReturnToPairingDelegate returnToPairing,
            BTPairingViewModel.ReturnToSearchingDelegate returnToSearching)
        {
            var wrongAuth = Properties.Resources.BluetoothPairFailedViewModel_WrongAuth_Unsupported_authentication_method_requested_by_device_Text;
            return new BluetoothPairFailedViewModel(device, wrongAuth, returnToPairing, returnToSearching);
        }

        public static BluetoothPairFailedViewModel CodeWrong(BluetoothDevice device,
            BTPairingViewModel.ReturnToPairingDelegate returnToPairing,
            BTPairingViewModel.ReturnToSearchingDelegate returnToSearching)
        {
            var wrongCode = Properties.Resources.BluetoothPairFailedViewModel_CodeWrong_The_codes_did_not_match;
            return new BluetoothPairFailedViewModel(device, wrongCode, returnToPairing, returnToSearching);
        }

        public static BluetoothPairFailedViewModel Unexpected(BluetoothDevice device,
            BTPairingViewModel.ReturnToPairingDelegate returnToPairing,
            BTPairingViewModel.ReturnToSearchingDelegate returnToSearching)
        {
            var unexpected = Properties.Resources.BluetoothPairFailedViewModel_Unexpected_Pairing_failed_unexpectedly_Text;
            return new BluetoothPairFailedViewModel(device, unexpected, returnToPairing, returnToSearching);
        }

        /// <summary>
        /// The factories call this, but it can also be called directly with any custom message.
        /// </summary>
        public BluetoothPairFailedViewModel(BluetoothDevice device, string errmessage,
            BTPairingViewModel.ReturnToPairingDelegate returnToPairing,
            BTPairingViewModel.ReturnToSearchingDelegate returnToSearching)
        {
            dev = device;
            errormessage = errmessage;
            InfoText = Properties.Resources.BT_BluetoothPairFailed_Info_Text;

            // The delegates are only invoked when a command executes, not here, so a null delegate
            // fails at execution rather than at construction.
            SearchAgain = new EmptyCommand(()=> { returnToSearching(); }, null);
            PairAgain = new EmptyCommand(() => { returnToPairing(); }, null);
        }

        public EmptyCommand SearchAgain { get; set; }
        public EmptyCommand PairAgain { get; set; }
    }
}
