using System;
using System.Runtime.InteropServices;

namespace DiscoveryTool.DataAccess.MeData
{
    /// <summary>
    /// The calls into HeciWrapper.dll, the user-mode interface to the HECI driver. A missing
    /// library throws DllNotFoundException on the first call, which MeDriverData reports.
    /// </summary>
    public static class HeciWrapperGen
    {
        private const string Library = "HeciWrapper.dll";

        /// <summary>Opens the driver's device interface. 0 on success, 0x10 when no driver is installed.</summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HECI_Init(byte[] deviceGuid);

        /// <summary>Sends a device I/O control code; returns the bytes written to outBuffer.</summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HECI_doIoctl(int code, IntPtr inBuffer, int inLength, IntPtr outBuffer, int outLength);

        /// <summary>Sends a message to the connected client; returns the bytes sent.</summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HECI_SendMessage(IntPtr buffer, int length, int timeout);

        /// <summary>Receives the client's reply; returns its length, 0 or less when none came.</summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HECI_ReceiveMessage(IntPtr buffer, int length, int timeout);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void HECI_Deinit();
    }
}
