/*
 * Hands control to an already running copy of this program. It looks for another process with the
 * same name, restores that process's main window if minimized, and brings it to the front. It then
 * shuts this application down with exit code 0. If no other copy is running, nothing happens, and
 * any exception is caught and ignored.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;

namespace MfaFactorManagement.Common
{
    static class WindowHandler
    {
        const int WindowRestore = 9;

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "IsIconic")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmd);

        public static void MaximizeRunningWindow()
        {
            Process current_process = Process.GetCurrentProcess();
            try
            {
                var all_browsers = Process.GetProcessesByName(current_process.ProcessName);
                foreach (Process process in all_browsers)
                {
                    if (process.Id != current_process.Id)
                    {
                        IntPtr windowHandle = process.MainWindowHandle;
                        // WindowRestore is the ShowWindowAsync command that restores a minimized
                        // window.
                        if (IsIconic(windowHandle))
                            ShowWindowAsync(windowHandle, WindowRestore);

                        SetForegroundWindow(windowHandle);
                        // exit program.
                        Application.Current.Shutdown(0);
                        // Only the first other process found is used.
                        break;
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
