/*
 * Asynchronous contract for Bluetooth pairing: SearchForDevice returns a device object, which
 * PairDevice and UnpairDevice then take.
 */
using System.Threading.Tasks;

namespace JalviNia.FactorManagement.PluginInterface
{
    public interface IBluetoothPairing
    {
        Task<BluetoothPairingDevice> SearchForDevice(byte [] address, string protocolID, bool paired);

        Task<BluetoothRequestResult> PairDevice(BluetoothPairingDevice device, PinHandlers pinHandlers);

        Task<BluetoothRequestResult> UnpairDevice(BluetoothPairingDevice device);
    }

    /// <summary>
    /// Each handler receives the pin text and answers asynchronously with a bool.
    /// </summary>
    public delegate Task<bool> UiPinHandler(string pin);

    public struct PinHandlers
    {
        public UiPinHandler DisplayPin;

        public UiPinHandler ConfirmPinMatch;
    }
}
