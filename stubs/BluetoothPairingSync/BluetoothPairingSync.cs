// Stand-in for CppInterface.BluetoothPairingSync, the product's wrapper of Windows' Bluetooth pairing
// API (a device), with only the members the factor-management app (009) calls. It pairs the devices in
// range of the radio stand-in (stubs/BluetoothRadio): a classic device by numeric comparison, a BLE
// device by passkey, each with a new six-digit code that the handler shows and the app answers.
using System;
using System.Linq;
using System.Threading;
using BluetoothRadioStandIn;
using GALDEZO.MFA.Adapter;

namespace CppInterface
{
    public class BluetoothPairingSync : IDisposable
    {
        const uint ERROR_OPERATION_ABORTED = 995;

        const uint ERROR_DEVICE_NOT_CONNECTED = 1167;

        const uint ERROR_CANCELLED = 1223;

        public enum Method
        {
            NumericComparison,
            Passkey,
        }

        public class PairingData
        {
            internal PairingData(Method method, uint code)
            {
                Method = method;
                Code = code;
            }

            public Method Method { get; }

            public uint Code { get; }
        }

        public delegate void AuthenticationHandler(PairingData data);

        readonly AuthenticationHandler authenticationHandler;

        readonly object answer = new object();

        bool? accepted;

        bool aborted;

        public BluetoothPairingSync(AuthenticationHandler authenticationHandler)
        {
            this.authenticationHandler = authenticationHandler;
        }

        /// <summary>
        /// Blocks until the device is paired (0) or pairing ends with a Windows error code: the device
        /// is not in range, the code was refused, or Abort was called.
        /// </summary>
        public uint Pair(BluetoothDevice device)
        {
            string address = BitConverter.ToString(device.mac_address).Replace("-", "");
            RadioDevice radioDevice = BluetoothRadio.InRange().FirstOrDefault(d => d.Address == address);
            if (radioDevice == null)
            {
                return ERROR_DEVICE_NOT_CONNECTED;
            }
            if (radioDevice.Paired)
            {
                return 0;
            }
            lock (answer)
            {
                accepted = null;
            }
            authenticationHandler(new PairingData(radioDevice.Ble ? Method.Passkey : Method.NumericComparison, (uint)new Random().Next(1000000)));
            lock (answer)
            {
                while (accepted == null && !aborted)
                {
                    Monitor.Wait(answer);
                }
                if (aborted)
                {
                    return ERROR_OPERATION_ABORTED;
                }
                if (accepted == false)
                {
                    return ERROR_CANCELLED;
                }
            }
            return BluetoothRadio.SetPaired(address, true) ? 0 : ERROR_DEVICE_NOT_CONNECTED;
        }

        public void SendAuthenticationResponse(bool authenticate)
        {
            lock (answer)
            {
                accepted = authenticate;
                Monitor.PulseAll(answer);
            }
        }

        public void Abort()
        {
            lock (answer)
            {
                aborted = true;
                Monitor.PulseAll(answer);
            }
        }

        public void Dispose()
        {
            Abort();
        }
    }
}
