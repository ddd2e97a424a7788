/*
 * Two constant strings in braced GUID form, named for the BLE and classic Bluetooth protocols.
 */
using System;

namespace JalviNia.FactorManagement.PluginInterface
{
    public static class ProtocolIds {
        public const String BleProtocolId       = "{bb7bb05e-5972-42b5-94fc-76eaa7084d49}";

        public const String ClassicProtocolId   = "{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}";
    };
}
