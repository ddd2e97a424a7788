/*
 * Holds the phone type, chosen Bluetooth device, factor and policy enrollment type for a Bluetooth
 * enrollment, and filters a device list down to those that fit the phone. FilterDevices reads
 * PhoneType and Factor, so Factor must be set before it is called.
 */
using GALDEZO.MFA.Adapter;
using System.Collections.Generic;
using System.Linq;

namespace MfaFactorManagement.Model
{
    public class BluetoothEnrollmentModel
    {
        public enum DeviceType
        {
            Unknown,
            Android,
            iPhone
        };

        public DeviceType PhoneType { get; set; }
        public BluetoothDevice Device { get; set; }
        public Factors.AFactor Factor { get; set; }
        public Factors.SecurityEnrollmentType PolicyEnrollmentType { get; set; }

        public BluetoothEnrollmentModel()
        {
            this.PhoneType = DeviceType.Unknown;
        }

        public List<BluetoothDevice> FilterDevices (IEnumerable<BluetoothDevice> devices)
        {
            // Only an iPhone with a Secure factor keeps secure devices. For example, Android with
            // Secure, or iPhone with any other type, keeps unsecure devices.
            BluetoothDeviceType btDeviceTypeFilter = this.PhoneType == DeviceType.iPhone && this.Factor.SecurityEnrollmentType == Factors.SecurityEnrollmentType.Secure ? BluetoothDeviceType.SecureDevice : BluetoothDeviceType.UnsecureDevice;
            // An iPhone drops Android-vendor devices; every other phone type, Unknown included,
            // drops Apple-vendor ones.
            BluetoothDeviceVendor btDeviceVendorFilterOut = this.PhoneType == DeviceType.iPhone ? BluetoothDeviceVendor.Android : BluetoothDeviceVendor.Apple;

            List<BluetoothDevice> btDevices;
            btDevices = devices.Where(device => device.device_type == btDeviceTypeFilter)
                .Where(device => device.device_vendor != btDeviceVendorFilterOut)
                .ToList();

            return btDevices;
        }
    }
}
