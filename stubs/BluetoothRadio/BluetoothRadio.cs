// Stand-in for the Bluetooth radio, shared by the Bluetooth stand-ins (compiled into each): the devices
// in range are the lines of a description file, read afresh on each look. The file is the one named by
// the environment variable BLUETOOTH_DEVICES_FILE, or bluetooth-devices.txt in the current directory;
// one device a line, fields separated by whitespace:
//   <address: 12 hex digits> <classic|ble> <paired|unpaired> <apple|nonapple|unknown> <name: rest of the line>
// Lines starting with # and blank lines are skipped. Pairing and unpairing rewrite the paired field.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace BluetoothRadioStandIn
{
    internal class RadioDevice
    {
        public string Address;

        public bool Ble;

        public bool Paired;
    }

    internal static class BluetoothRadio
    {
        static readonly Regex DeviceLine = new Regex(
            @"^\s*([0-9A-Fa-f]{12})\s+(classic|ble)\s+(paired|unpaired)\s+(apple|nonapple|unknown)(?:\s+(.*?))?\s*$");

        static readonly object fileLock = new object();

        static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES_FILE");
                return string.IsNullOrEmpty(path) ? "bluetooth-devices.txt" : path;
            }
        }

        /// <summary>
        /// The devices in range now. With no description file, none is.
        /// </summary>
        public static List<RadioDevice> InRange()
        {
            var devices = new List<RadioDevice>();
            lock (fileLock)
            {
                if (!File.Exists(FilePath))
                {
                    return devices;
                }
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    Match match = DeviceLine.Match(line);
                    if (match.Success)
                    {
                        devices.Add(new RadioDevice
                        {
                            Address = match.Groups[1].Value.ToUpperInvariant(),
                            Ble = match.Groups[2].Value == "ble",
                            Paired = match.Groups[3].Value == "paired",
                        });
                    }
                }
            }
            return devices;
        }

        /// <summary>
        /// Rewrites the paired field of the device with this address. False when the device is not in
        /// range or already in that state.
        /// </summary>
        public static bool SetPaired(string address, bool paired)
        {
            lock (fileLock)
            {
                if (!File.Exists(FilePath))
                {
                    return false;
                }
                string[] lines = File.ReadAllLines(FilePath);
                for (int i = 0; i < lines.Length; i++)
                {
                    Match match = DeviceLine.Match(lines[i]);
                    if (match.Success && string.Equals(match.Groups[1].Value, address, StringComparison.OrdinalIgnoreCase)
                        && (match.Groups[3].Value == "paired") != paired)
                    {
                        Group field = match.Groups[3];
                        lines[i] = lines[i].Substring(0, field.Index) + (paired ? "paired" : "unpaired") + lines[i].Substring(field.Index + field.Length);
                        File.WriteAllLines(FilePath, lines);
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
