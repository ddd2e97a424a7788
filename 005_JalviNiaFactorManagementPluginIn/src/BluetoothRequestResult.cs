/*
 * Successful and OK share Succeded's value, and BluetoothUnavailable shares Failed's, so those
 * names cannot be told apart.
 */
namespace JalviNia.FactorManagement.PluginInterface
{
    public enum BluetoothRequestResult
    {
        Succeded,
        Successful = Succeded,
        OK = Succeded,

        Failed,
        BluetoothUnavailable = Failed,
    }
}
