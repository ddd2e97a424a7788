using System;
using System.Runtime.InteropServices;

namespace IA_Recovery
{
    /// <summary>
    /// Removes one applet through the platform's applet host (JHI.dll) and installs it again from the package the
    /// host keeps. What it does is written to log, which Restarter appends to its own.
    /// </summary>
    class AppletUninstaller
    {
        private const int JHI_SUCCESS = 0;
        private const int JHI_SERVICE_UNAVAILABLE = 1;
        private const int JHI_APPLET_NOT_INSTALLED = 2;
        private const int JHI_SESSIONS_OPEN = 3;
        private const int JHI_PACKAGE_NOT_FOUND = 4;

        [DllImport("JHI.dll")]
        private static extern int JHI_Initialize(out IntPtr handle);

        [DllImport("JHI.dll")]
        private static extern int JHI_Deinit(IntPtr handle);

        [DllImport("JHI.dll", CharSet = CharSet.Ansi)]
        private static extern int JHI_Uninstall(IntPtr handle, string appletId);

        [DllImport("JHI.dll", CharSet = CharSet.Ansi)]
        private static extern int JHI_Install(IntPtr handle, string appletId);

        private readonly string appletId;
        public string log = string.Empty;

        public AppletUninstaller(string appletId, string friendlyName)
        {
            this.appletId = appletId;
            FriendlyName = friendlyName;
        }

        public string FriendlyName { get; private set; }

        /// <summary>
        /// Uninstalls the applet. When an open session blocks that, HandleOpenSessionCase gets the chance to end it
        /// and the uninstall is tried once more. Returns true when the applet was removed.
        /// </summary>
        public bool ClearApplet()
        {
            int result = CallHost(JHI_Uninstall);
            if (result == JHI_SESSIONS_OPEN)
            {
                HandleOpenSessionCase();
                result = CallHost(JHI_Uninstall);
            }
            log += Describe("Uninstall", result);
            return result == JHI_SUCCESS;
        }

        public bool InstallApplet()
        {
            int result = CallHost(JHI_Install);
            log += Describe("Install", result);
            return result == JHI_SUCCESS;
        }

        /// <summary>
        /// Only an elevated run can restart the applet host to end a session, so here the session is only logged.
        /// </summary>
        protected virtual void HandleOpenSessionCase()
        {
            log += String.Format("{0} has an open session, which only an elevated run can close.\n", FriendlyName);
        }

        // Each call opens its own connection, so a host restarted by HandleOpenSessionCase is reached anew.
        private int CallHost(Func<IntPtr, string, int> call)
        {
            IntPtr handle;
            int result = JHI_Initialize(out handle);
            if (result != JHI_SUCCESS)
            {
                return result;
            }
            try
            {
                return call(handle, appletId);
            }
            finally
            {
                JHI_Deinit(handle);
            }
        }

        private static string Describe(string action, int result)
        {
            switch (result)
            {
                case JHI_SUCCESS:
                    return action + " succeeded.\n";
                case JHI_SERVICE_UNAVAILABLE:
                    return action + " failed: the applet host is not running.\n";
                case JHI_APPLET_NOT_INSTALLED:
                    return action + " failed: the applet is not installed.\n";
                case JHI_SESSIONS_OPEN:
                    return action + " failed: the applet has an open session.\n";
                case JHI_PACKAGE_NOT_FOUND:
                    return action + " failed: the applet host has no package for it.\n";
                default:
                    return String.Format("{0} failed: applet host error {1}.\n", action, result);
            }
        }
    }
}
