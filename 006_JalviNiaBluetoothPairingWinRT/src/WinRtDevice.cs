using JalviNia.FactorManagement.PluginInterface;
using Windows.Devices.Enumeration;

namespace JalviNia.BluetoothPairingWinRT
{
    /// <summary>
    /// A class carrying a WinRT device information
    /// </summary>
    class WinRtDevice : BluetoothPairingDevice
    {
        /// <summary>
        /// The WinRT device information
        /// </summary>
        public DeviceInformation Info { get; set; }

        /// <summary>
        /// Construct the device wth specified information
        /// </summary>
        /// <param name="info">WinRT device information</param>
        public WinRtDevice(DeviceInformation info)
        {
            // Holds the DeviceInformation so that PairDevice and UnpairDevice can cast the
            // plugin-neutral device back and reach its Pairing object.
            Info = info;
        }
    }
}
