using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using JalviNia.FactorManagement.PluginInterface;
using Xunit;

/// <summary>
/// Current directory and environment variables are process-wide. Each test sets them in the
/// constructor, and Dispose puts back what was there before.
/// </summary>
public class BluetoothPairingTests : IDisposable
{
    static readonly byte[] Phone = { 0x00, 0x1A, 0x7D, 0xDA, 0x71, 0x13 };
    readonly string previousDirectory = Environment.CurrentDirectory;
    readonly string previousDevicesFile = Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES_FILE");

    public BluetoothPairingTests()
    {
        Environment.CurrentDirectory = TestSupport.NewFolder();
        // With the variable cleared, the device list is the bluetooth-devices.txt written next
        // into the new working folder.
        Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES_FILE", null);
        File.WriteAllText("bluetooth-devices.txt", "# devices in range\n001a7dda7113 classic unpaired nonapple Test Phone\n");
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = previousDirectory;
        Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES_FILE", previousDevicesFile);
    }

    /// <summary>The plug-in, loaded the way the factor-management app (009) loads it.</summary>
    static IBluetoothPairing LoadPlugin()
    {
        // The plug-in is loaded by path from beside the test assembly and used only through
        // IBluetoothPairing, so no compile-time reference to its types is needed.
        Assembly plugin = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "IAFMBluetoothPairingWinRT.dll"));
        return (IBluetoothPairing)Activator.CreateInstance(plugin.GetType("JalviNia.BluetoothPairingWinRT.BluetoothPairing"));
    }

    [Fact]
    public async Task SearchPairAndUnpairADeviceInRange()
    {
        IBluetoothPairing pairing = LoadPlugin();
        // An address that differs from Phone only in its last byte is not found, so the search
        // matches the whole address.
        Assert.Null(await pairing.SearchForDevice(new byte[] { 0x00, 0x1A, 0x7D, 0xDA, 0x71, 0x14 }, ProtocolIds.ClassicProtocolId, false));
        BluetoothPairingDevice device = await pairing.SearchForDevice(Phone, ProtocolIds.ClassicProtocolId, false);
        Assert.NotNull(device);

        string confirmed = null;
        var handlers = new PinHandlers { ConfirmPinMatch = pin => { confirmed = pin; return Task.FromResult(true); } };
        Assert.Equal(BluetoothRequestResult.OK, await pairing.PairDevice(device, handlers));
        Assert.Matches("^[0-9]{6}$", confirmed);
        // The last argument selects paired or unpaired devices, so a device just paired no longer
        // turns up in an unpaired search.
        Assert.Null(await pairing.SearchForDevice(Phone, ProtocolIds.ClassicProtocolId, false));
        BluetoothPairingDevice paired = await pairing.SearchForDevice(Phone, ProtocolIds.ClassicProtocolId, true);
        Assert.NotNull(paired);

        Assert.Equal(BluetoothRequestResult.OK, await pairing.UnpairDevice(paired));
        Assert.Null(await pairing.SearchForDevice(Phone, ProtocolIds.ClassicProtocolId, true));
        Assert.NotNull(await pairing.SearchForDevice(Phone, ProtocolIds.ClassicProtocolId, false));
    }

    [Fact]
    public async Task RefusedPinAndForeignDeviceFail()
    {
        IBluetoothPairing pairing = LoadPlugin();
        BluetoothPairingDevice device = await pairing.SearchForDevice(Phone, ProtocolIds.ClassicProtocolId, false);
        var handlers = new PinHandlers { ConfirmPinMatch = pin => Task.FromResult(false) };
        // A refused PIN fails the pairing and leaves the device unpaired, as the next search
        // shows.
        Assert.Equal(BluetoothRequestResult.Failed, await pairing.PairDevice(device, handlers));
        Assert.NotNull(await pairing.SearchForDevice(Phone, ProtocolIds.ClassicProtocolId, false));

        // A device object that no search returned cannot be unpaired.
        Assert.Equal(BluetoothRequestResult.Failed, await pairing.UnpairDevice(new BluetoothPairingDevice()));
    }
}
