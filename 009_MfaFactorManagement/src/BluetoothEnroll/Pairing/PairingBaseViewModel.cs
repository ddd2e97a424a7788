using MfaFactorManagement.Common;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    /// <summary>
    /// View model for the BT pairing family.
    /// </summary>
    internal class PairingBaseViewModel : ViewModelBase
    {
    }
}
