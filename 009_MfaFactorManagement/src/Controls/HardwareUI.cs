/*
 * Hosts a native child STATIC window inside WPF so that a PtdUi engine can draw into it, and keeps
 * that window sized, shown or hidden in step with the main window. BuildWindowCore creates the
 * window and subscribes to main-window, power and session events. OnPtdReady later supplies the
 * engine, resizes the control on the dispatcher and starts CreatePtd, which calls ui.Create on a
 * worker thread and reveals the control only if no dialog is showing. Until the engine is created,
 * or while it is hidden or submitted, paint messages fill the area with a solid background
 * instead. Suspend, lock, logoff and disconnect all lead to the Sleep event, and engine failures
 * reach EngineError on the UI thread.
 */
using System;
using System.Runtime.InteropServices;

using System.Windows;
using Microsoft.Win32;
using System.Windows.Threading;
using MfaFactorManagement.Native;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Automation;



namespace MfaFactorManagement.Controls
{
    /*
     * A piece of XAML-accessible UI that acts as placeholder for PTD UI.
     */
    public class HardwareUI : System.Windows.Interop.HwndHost
    {
        /// <summary>
        /// RGB packs red into the low byte, so this is 0x713C00; it is used only by Repaint's
        /// fallback fill.
        /// </summary>
        protected readonly uint BackgroundColor = HardwareUI.RGB(0x00, 0x3c, 0x71);
        protected IntPtr hwnd = IntPtr.Zero;
        protected GALDEZO.MFA.Adapter.PtdUi ui;
        protected bool created; // Set to true if CV_CreateUI has returned.
        protected bool hidden; // Set to true if the PTD UI is hidden as not in focus. Do not render.
        /// <summary>
        /// True from BuildWindowCore until the first UnregisterEvents call, so handlers are removed
        /// only once even though both Navigated and DestroyWindowCore unregister.
        /// </summary>
        protected bool registered;
        /// <summary>
        /// Reset to false in OnPtdReady; while true, Repaint draws the background instead of
        /// calling the engine.
        /// </summary>
        protected bool submitted;
        /// <summary>
        /// Stays IntPtr.Zero if registration threw, and is cleared again after unregistering in
        /// DestroyWindowCore.
        /// </summary>
        private IntPtr powerNotificationHandle = IntPtr.Zero;

        /// <summary>
        /// Raised through ReportError on the dispatcher thread, carrying the engine's error code or
        /// the generic FAIL code.
        /// </summary>
        public delegate void EngineErrorHandler(int errorCode);

        public event EngineErrorHandler EngineError;
        /// <summary>
        /// Raised synchronously on whichever thread delivered the suspend or session notification;
        /// handler exceptions are logged by SignalSleepEvent.
        /// </summary>
        public event SleepHandler Sleep;

        public delegate void SleepHandler();


        /// <summary>
        /// Width and Height are WPF units cast to int here; the window gets its 32-pixel-rounded
        /// physical size later through ResizeHwnd.
        /// </summary>
        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            hwnd = MfaFactorManagement.Native.Win32.CreateWindowEx(
                0,
                "STATIC",
                "",
                MfaFactorManagement.Native.Win32.STYLE.CHILD | MfaFactorManagement.Native.Win32.STYLE.VISIBLE,
                0,
                0,
                (int)Width,
                (int)Height,
                hwndParent.Handle,
                IntPtr.Zero,
                IntPtr.Zero,
                0);

            registered = true;
            MainWindow main = (System.Windows.Application.Current as App).MainWindow;
            // The UI doesn't follow the window automatically
            // and we need to handle to track where it's located.
            //
            // We have to do it this way because we may have several windows and there 
            // is no parent/child relationship between WPF windows.
            //
            main.LocationChanged += Captcha_LocationChanged;
            main.DialogVisibilityChanged += DialogVisibilityChanged;
            main.Navigated += MainWindow_Navigated;

            // SystemEvents events are static, so these subscriptions keep the control reachable
            // until UnregisterEvents removes them.
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;

            try
            {
                // Sends WM_POWERBROADCAST to this hwnd, handled in WndProc, as a second route
                // besides PowerModeChanged; both routes can call SignalSleepEvent for one suspend.
                powerNotificationHandle = MfaFactorManagement.Native.Win32.RegisterSuspendResumeNotification(hwnd,MfaFactorManagement.Native.Win32.DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            catch
            {
                // If the system doesn't support this shrug.
            }
           

            return new HandleRef(this, hwnd);
        }

        /// <summary>
        /// Drops all subscriptions as soon as the main window navigates away; the later
        /// DestroyWindowCore call then does nothing because registered is already false.
        /// </summary>
        private void MainWindow_Navigated()
        {

            UnregisterEvents();
          
        }

        /// <summary>
        /// The native child window draws above WPF content, so it is disabled and hidden while a
        /// dialog shows; the hidden flag also makes Repaint skip the engine.
        /// </summary>
        private void DialogVisibilityChanged(bool visible)
        {
            if (visible)
            {
                MfaFactorManagement.Native.Win32.EnableWindow(hwnd, false); // Disable
                hidden = true;
                Visibility = Visibility.Hidden;
            }
            else
            {
                hidden = false;
                MfaFactorManagement.Native.Win32.EnableWindow(hwnd, true); // Re-enable
                Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The native child is repositioned with SetWindowPos whenever the top-level window moves.
        /// </summary>
        private void Captcha_LocationChanged(object sender, EventArgs e)
        {
            ResizeHwnd();
        }

        /// <summary>
        /// The control is hidden until the engine has been created, and the rounded pixel size is
        /// read here on the UI thread because it depends on WPF state.
        /// </summary>
        protected virtual void CreatePtd()
        {

            Visibility = System.Windows.Visibility.Hidden;
            HardwareUI.Int32Dimensions dim = RoundedDownDimensions;
            GALDEZO.MFA.Adapter.PtdAttributes attrs  = new GALDEZO.MFA.Adapter.PtdAttributes();
            attrs.FrameBorderWidth = 0;
            attrs.ButtonBorderWidth= 0;  
            attrs.ButtonXSize      = 0;
            attrs.ButtonYSize       = 0;
            attrs.BackgroundColor = 0xD59B5B;
            attrs.FrameBorderColor = 0xD59B5B;
            attrs.ButtonBorderColor = 0xD59B5B;
            attrs.ButtonColor = 0xD59B5B;
            attrs.FontColor = 0xFFFFFF;
            attrs.FrameColor = 0xD59B5B;
            // Create runs off the UI thread; created becomes true only after it returns, so
            // Repaint keeps drawing the background until then.
            Task.Run(()=> {
                      try { 
                        ui.Create(hwnd, 0, 0, dim.Width, dim.Height, attrs);
                        created = true;
                        this.Dispatcher.BeginInvoke((System.Action) (()=> { 
                            if(!(System.Windows.Application.Current as App).MainWindow.ShowingDialog) {
                                // Dialog box might have popped up since we kicked this function off.
                                // Don't draw on top of the dialog box.
                                Visibility = System.Windows.Visibility.Visible;
                            }
                         }));
                     }
                     catch (EngineError x)
                     {
                         // Engine errors keep their own code; any other exception is reported with
                         // the generic FAIL code.
                         ReportError("HardwareUI", x.Message, x.ErrorCode);
                     }
                     catch (Exception x)
                     {
                         ReportError("HardwareUI", x.Message, GALDEZO.MFA.Adapter.ErrorCode.FAIL);
                     }

            });
            

            
        }
        /// <summary>
        /// Events are removed first, and a failing suspend-notification unregistration is ignored
        /// so the window is still destroyed.
        /// </summary>
        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            UnregisterEvents();
            try
            {
                MfaFactorManagement.Native.Win32.UnregisterSuspendResumeNotification(powerNotificationHandle);
            } catch
            {

            }
            powerNotificationHandle = IntPtr.Zero;
            MfaFactorManagement.Native.Win32.DestroyWindow(hwnd.Handle);
        }

        protected void UnregisterEvents()
        {
            // Main-window handlers are removed only if the App and its MainWindow still exist at
            // this point.
            if (registered)
            {
                Diagnostics.Log("HardwareUI", Diagnostics.Severity.DEBUG, "Unregistering events.");
                registered = false;
                SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
                SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
                App app = System.Windows.Application.Current as App;
                if (app != null && app.MainWindow != null)
                { 
                    MainWindow window = app.MainWindow;
                    window.LocationChanged -= Captcha_LocationChanged;
                    window.DialogVisibilityChanged -= DialogVisibilityChanged;
                    window.Navigated -= MainWindow_Navigated;
                }
            }
        }

        /// <summary>
        /// Both flags are cleared at once on the calling thread so painting falls back to the
        /// background; the engine is stored and created only on the dispatcher, after Resize has
        /// snapped the size.
        /// </summary>
        public virtual void OnPtdReady(GALDEZO.MFA.Adapter.PtdUi ui)
        {
            created = false;
            submitted = false;
            this.Dispatcher.BeginInvoke((System.Action)(() =>
            {
                Resize();
                this.ui = ui;
                CreatePtd();
            }));

        }


        /// <summary>
        /// Converts between WPF units and physical pixels using the composition target's scale,
        /// rounding to nearest: ActualWidth 300 at scale 1.5 gives (int)(450 + 0.5) = 450. Without
        /// a presentation source a scale of 1 is used.
        /// </summary>
        protected Int32Dimensions PixelDimensions
        {
            get
            {
                PresentationSource s = PresentationSource.FromVisual(this);
                if (s == null)
                {
                    return new Int32Dimensions() { Width = (int)(ActualWidth + 0.5), Height = (int)(ActualHeight + 0.5) };
                }
                Matrix m = s.CompositionTarget.TransformToDevice;
                double xScale = m.M11;
                double yScale = m.M22;
                return new Int32Dimensions()
                {
                    Width = (int)(ActualWidth * xScale + 0.5),
                    Height = (int)(ActualHeight * yScale + 0.5)
                };
            }
            // Needs a presentation source; sets Width and Height so layout yields the given pixel
            // size, for example 448 pixels at scale 1.5 gives Width 298.67.
            set
            {
                PresentationSource s = PresentationSource.FromVisual(this);
                Matrix m = s.CompositionTarget.TransformToDevice;
                double xScale = m.M11;
                double yScale = m.M22;

                Width = value.Width / xScale;
                Height = value.Height / yScale;
            }
        }

        public void Repaint()
        {
             // BeginPaint and EndPaint bracket both branches, so the update region is validated
             // whichever way the area is drawn.
             Native.Win32.PAINTSTRUCT paintStruct= new Native.Win32.PAINTSTRUCT();
            IntPtr hdc = MfaFactorManagement.Native.Win32.BeginPaint(hwnd, ref paintStruct);
           
            // The engine draws only once Create has returned, while no dialog covers it and before
            // submission.
            if (created && !hidden && !submitted && ui != null)
            {
                  try
                  {
                     ui.Repaint();
                  }
                  catch (Exception x)
                  {
                      Diagnostics.Log("HardwareUI", Diagnostics.Severity.FAILURE, "Error repainting PTD UI: " + x.Message);
                  }
            }
            else
            {
                Diagnostics.Log("HardwareUI", Diagnostics.Severity.DEBUG, "PTD UI not yet created. Drawing background.");
                MfaFactorManagement.Native.Win32.RECT backgroundRect= new MfaFactorManagement.Native.Win32.RECT();
                backgroundRect.left = 0;
                backgroundRect.top = 0;
                Int32Dimensions pixDim = PixelDimensions;
                backgroundRect.bottom = pixDim.Height;
                backgroundRect.right = pixDim.Width;

                MfaFactorManagement.Native.Win32.SetBkColor(hdc, BackgroundColor);
                // With ETO_OPAQUE and no text, ExtTextOutW just fills the rectangle with the
                // colour set by SetBkColor.
                MfaFactorManagement.Native.Win32.ExtTextOutW(hdc, 0, 0, MfaFactorManagement.Native.Win32.ETO_OPAQUE, ref backgroundRect, IntPtr.Zero, 0, IntPtr.Zero);
                
            }

            MfaFactorManagement.Native.Win32.EndPaint(hwnd, ref paintStruct);

        }

        /// <summary>
        /// Logs right away on the calling thread, then raises EngineError later on the dispatcher;
        /// exceptions from subscribers are swallowed.
        /// </summary>
        protected void ReportError(string logArea, string logMessage, int errorCode)
        {
            Diagnostics.Log(logArea, Diagnostics.Severity.FAILURE, logMessage);

            // Report on the main thread
            this.Dispatcher.BeginInvoke((System.Action)(() =>
            {
                try
                {
                    if (EngineError != null)
                    {
                        EngineError(errorCode);
                    }
                }
                catch { }
            }));
        }

        /// <summary>
        /// Sets the control's own WPF size to the rounded pixel size so WPF layout and the native
        /// window agree, then applies that size to the window.
        /// </summary>
        private void Resize()
        {
            Int32Dimensions dim = RoundedDownDimensions;
            PixelDimensions = dim;
            ResizeHwnd();
        }

        // Results are in physical pixels
        private void ResizeHwnd()
        {
            Int32Dimensions dim = RoundedDownDimensions;
            // Shows or hides the window according to the current WPF Visibility. A 470 by 200
            // pixel area becomes 448 by 192.
            uint flags = (uint)((Visibility == Visibility.Visible) ? MfaFactorManagement.Native.Win32.SWP.SHOWWINDOW : MfaFactorManagement.Native.Win32.SWP.HIDEWINDOW);
            flags |= 0x0100; // SWP_NOCOPYBITS
            bool result = MfaFactorManagement.Native.Win32.SetWindowPos(
                hwnd,
                IntPtr.Zero, // HWND_TOP
                0, 0,  // x,y position. Always 0 for this one.
                (uint)dim.Width,
                (uint)dim.Height,
                flags);

        }


        /// <summary>
        /// Builds a Win32 COLORREF with red in bits 0 to 7, green in 8 to 15 and blue in 16 to 23.
        /// </summary>
        protected static uint RGB(uint r, uint g, uint b)
        {
            return r | (g << 8) | (b << 16);
        }

        protected struct Int32Dimensions
        {
            public int Width;
            public int Height;
        }


        private int RoundDownToSupportedSize(int dimension)
        {
            // Integer division truncates toward zero, so 100 gives 96 and anything below 32 gives
            // 0.
            return dimension / 32 * 32;
        }
        protected Int32Dimensions RoundedDownDimensions
        {
            get
            {
                 Int32Dimensions pixDim = PixelDimensions;
                return new Int32Dimensions()
               {
                   Width = RoundDownToSupportedSize(pixDim.Width),
                   Height = RoundDownToSupportedSize(pixDim.Height)
               };
            }
        }

        /// <summary>
        /// Suspend broadcasts raise Sleep, position changes and paint requests both repaint, and
        /// background erasing is marked handled, so the only drawing is Repaint's.
        /// </summary>
        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {

            switch (msg)
            {
                case MfaFactorManagement.Native.Win32.WM_POWERBROADCAST:
                    {
                        // wparam indicates the broadcast type.
                        Diagnostics.Log("HardwareUI", Diagnostics.Severity.DEBUG, "Received WM_POWERBROADCAST message of type " + wParam.ToString());
                        // Other broadcast types, such as resume, are only logged.
                        if (wParam.ToInt32() == MfaFactorManagement.Native.Win32.PBT_APMSUSPEND)
                        { // System is about to suspend. Abort the PTD UI.
                            Diagnostics.Log("HardwareUI", Diagnostics.Severity.WARNING, "The system is being suspended. Aborting the PTD UI.");

                            SignalSleepEvent();
                            handled = true;
                        }
                    }
                    break;
                case MfaFactorManagement.Native.Win32.WM_WINDOWPOSCHANGING:
                    {
                        Diagnostics.Log("HardwareUI", Diagnostics.Severity.DEBUG, "Received WM_WINDOWPOSCHANGING message");
                        Native.Win32.WINDOWPOS pos = (Native.Win32.WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(Native.Win32.WINDOWPOS));
                        pos.flags |= 0x0100; // SWP_NOCOPYBITS
                        Repaint();
                        handled = true;
                    }
                    break;
                case MfaFactorManagement.Native.Win32.WM_ERASEBKGND:
                    {
                        handled = true;
                    }
                    break;
                case MfaFactorManagement.Native.Win32.WM_PAINT:
                    {
                        Diagnostics.Log("HardwareUI", Diagnostics.Severity.DEBUG, "Received WM_PAINT message");
                        Repaint();
                        handled = true;
                    }
                    break;
                default:
                    break;



            }

            IntPtr result=base.WndProc(hwnd, msg, wParam, lParam, ref handled);
            return this.hwnd;
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            Diagnostics.Log("HardwareUI", Diagnostics.Severity.DEBUG, "Power mode changed");
            // Only Suspend signals sleep; other modes are only logged.
            if (e.Mode == PowerModes.Suspend)
            {
                Diagnostics.Log("PtdSleepHandler", Diagnostics.Severity.DEBUG, "Power Mode Suspended.");
                SignalSleepEvent();
            }
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            Diagnostics.Log("HardwareUI", Diagnostics.Severity.DEBUG, "Session mode changed");


            // Only disconnects, logoff and lock signal sleep; unlock, logon and connect reasons
            // are only logged.
            switch (e.Reason)
            {
                case SessionSwitchReason.ConsoleDisconnect:
                case SessionSwitchReason.RemoteDisconnect:
                case SessionSwitchReason.SessionLogoff:
                case SessionSwitchReason.SessionLock:
                    SignalSleepEvent();
                    break;
            }
            Diagnostics.Log("PtdSleepHandler", Diagnostics.Severity.DEBUG, "Session Mode " + e.Reason + ".");
        }

        /// <summary>
        /// Runs handlers on the caller's thread, which for SystemEvents may not be the UI thread;
        /// exceptions are logged and not rethrown.
        /// </summary>
        protected void SignalSleepEvent()
        {
            try
            {
                if (Sleep != null)
                {
                    Sleep();
                }
            }
            catch (Exception x)
            {
                Diagnostics.Log("HardwareUI", Diagnostics.Severity.FAILURE, "Error in sleep handler: " + x.Message);
            }
        }
    }
}
