using System;
using System.Runtime.InteropServices;

namespace MfaFactorManagement.Native
{
    /// <summary>
    /// P/Invoke mirrors of the user32 and gdi32 calls and constants that the hosted PTD window
    /// (HardwareUI, PinPad) uses.
    /// </summary>
    public class Win32
    {
        /// <summary>
        /// Flags, so CHILD | VISIBLE combine into 0x50000000 for CreateWindowEx.
        /// </summary>
        [Flags]
        public enum STYLE : uint
        {
            VISIBLE = 0x10000000,
            CHILD = 0x40000000
        }

        public enum SWP : uint
        {
            SHOWWINDOW = 0x0040,
            HIDEWINDOW = 0x0080
        }

        public const int WM_PAINT = 0x000F;
        public const int WM_ERASEBKGND = 0x0014;
        public const int WM_WINDOWPOSCHANGING = 0x0046;
        public const int WM_POWERBROADCAST = 0x0218;
        public const int PBT_APMSUSPEND = 0x0004;
        /// <summary>
        /// With 0, the handle given to RegisterSuspendResumeNotification is a window, and suspend
        /// arrives there as WM_POWERBROADCAST with PBT_APMSUSPEND in wParam.
        /// </summary>
        public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        public const uint ETO_OPAQUE = 0x0002;
        /// <summary>
        /// Zero as hWndTo makes MapWindowPoints convert to screen coordinates.
        /// </summary>
        public static readonly IntPtr HWND_DESKTOP = IntPtr.Zero;

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Field order and the 32 reserved bytes have to match the native struct: 64 bytes in a
        /// 32-bit process, and 72 in a 64-bit one after padding. Each bool marshals as a 4-byte
        /// BOOL.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PAINTSTRUCT
        {
            public IntPtr hdc;
            public bool fErase;
            public RECT rcPaint;
            public bool fRestore;
            public bool fIncUpdate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] rgbReserved;
        }

        /// <summary>
        /// The system reads this struct back after WM_WINDOWPOSCHANGING, so edits take effect only
        /// when written into the memory that lParam points to, in this field order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public uint flags;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr CreateWindowEx(int dwExStyle, string lpClassName, string lpWindowName, STYLE dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, int lpParam);

        [DllImport("user32.dll")]
        public static extern bool DestroyWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, uint cx, uint cy, uint uFlags);

        /// <summary>
        /// Marshal.GetLastWin32Error is meaningful only after imports marked SetLastError; after
        /// DestroyWindow or SetWindowPos it may still hold an older error.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterSuspendResumeNotification(IntPtr hRecipient, int Flags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterSuspendResumeNotification(IntPtr Handle);

        [DllImport("user32.dll")]
        public static extern IntPtr BeginPaint(IntPtr hwnd, ref PAINTSTRUCT lpPaint);

        [DllImport("user32.dll")]
        public static extern bool EndPaint(IntPtr hWnd, ref PAINTSTRUCT lpPaint);

        [DllImport("user32.dll")]
        public static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);

        /// <summary>
        /// lpPoints is a single Point passed by ref, so cPoints has to be 1; a larger count makes
        /// the call read and write past it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int MapWindowPoints(IntPtr hWndFrom, IntPtr hWndTo, ref System.Drawing.Point lpPoints, uint cPoints);

        [DllImport("gdi32.dll")]
        public static extern uint SetBkColor(IntPtr hdc, uint crColor);

        /// <summary>
        /// cbCount counts UTF-16 characters, not bytes. lpString has to point to UTF-16 text that
        /// stays valid for the call. With ETO_OPAQUE the rectangle is first filled with the color
        /// set by SetBkColor.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        public static extern bool ExtTextOutW(IntPtr hdc, int X, int Y, uint fuOptions, ref RECT lprc, IntPtr lpString, uint cbCount, IntPtr lpDx);
    }
}
