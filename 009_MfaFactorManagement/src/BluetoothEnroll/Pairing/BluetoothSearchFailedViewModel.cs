using MfaFactorManagement.Common;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    /// <summary>
    /// Shown when a search found no devices, and offers a search again.
    /// </summary>
    internal class BluetoothSearchFailedViewModel : PairingBaseViewModel
    {
        BTPairingViewModel.ReturnToSearchingDelegate returnToSearchingDelegate;
        
        public BluetoothSearchFailedViewModel(BTPairingViewModel.ReturnToSearchingDelegate returnToSearching)
        {
            returnToSearchingDelegate = returnToSearching;
            // Create Command objects that are bound in the XAML file, trigger events in the View Model
            SearchAgain = new EmptyCommand(() => returnToSearchingDelegate());
        }
        public EmptyCommand SearchAgain { get; set; }
    }
}
