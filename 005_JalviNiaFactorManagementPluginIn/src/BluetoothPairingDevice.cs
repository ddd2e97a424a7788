/*
 * Empty class whose instances serve only as opaque device handles passed between calls.
 */
namespace JalviNia.FactorManagement.PluginInterface
{
    public class BluetoothPairingDevice
    {
    }
}
