/*
 * Hosts a native child window for a PtdUi, and keeps that window's size, visibility and painting
 * in step with the WPF layout and the main window. BuildWindowCore creates the child window and
 * subscribes to main-window and power events; DestroyWindowCore and MainWindow_Navigated
 * unsubscribe them again. OnPtdReady is the entry point for drawing: on the dispatcher it resizes
 * the control, stores the PtdUi, then calls CreatePtd, which creates the PTD on a worker thread.
 * The created, hidden and submitted flags decide whether Repaint hands off to the PTD or fills the
 * window with the background colour. Errors are raised through EngineError on the UI thread, and
 * system suspend is raised through Sleep.
 */
using GALDEZO.MFA.Adapter;
using Microsoft.Win32;
using MfaFactorManagement.Common;
using MfaFactorManagement.Native;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace MfaFactorManagement.Controls
{
    public class HardwareUI : HwndHost
    {
        public delegate void SleepHandler();
        /// <summary>
        /// Raised on suspend by two routes, the SystemEvents power event and WM_POWERBROADCAST, so
        /// one suspend can reach handlers twice.
        /// </summary>
        public event SleepHandler Sleep;

        /// <summary>
        /// RGB packs the colour as a GDI COLORREF in 0x00BBGGRR order, so RGB(0, 60, 113) is
        /// 0x713C00; Repaint uses it to fill the window until the PTD draws.
        /// </summary>
        protected readonly uint BackgroundColor = RGB(0, 60, 113);
        private const uint PtdBackgroundColor = 0xD59B5B;

        protected IntPtr hwnd = IntPtr.Zero;
        /// <summary>
        /// Zero until registration succeeds; it stays zero if RegisterSuspendResumeNotification
        /// throws.
        /// </summary>
        private IntPtr powerNotificationHandle = IntPtr.Zero;

        protected PtdUi ui;
        /// <summary>
        /// True only after ui.Create has returned on the worker thread; Repaint does not call into
        /// the PTD before then.
        /// </summary>
        protected bool created;
        /// <summary>
        /// Set while a main-window dialog is showing, so that Repaint draws only the background
        /// during that time.
        /// </summary>
        protected bool hidden;
        /// <summary>
        /// Guards UnregisterEvents so that the handlers are detached only once, although navigation
        /// and window destruction can both call it.
        /// </summary>
        protected bool registered;
        protected bool submitted;

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            // The STATIC child window is sized from the element's Width and Height at build time;
            // ResizeHwnd later sets its pixel size again.
            hwnd = Win32.CreateWindowEx(
                0,
                "STATIC",
                "",
                (int)(Win32.WS_CHILD | Win32.WS_VISIBLE),
                0,
                0,
                (int)Width,
                (int)Height,
                hwndParent.Handle,
                IntPtr.Zero,
                IntPtr.Zero,
                0);

            // Set before the subscriptions below, so an unregister call from here on removes them.
            registered = true;

            MainWindow mainWindow = (Application.Current as App).MainWindow;

            mainWindow.LocationChanged += Captcha_LocationChanged;
            mainWindow.DialogVisibilityChanged += DialogVisibilityChanged;
            mainWindow.Navigated += MainWindow_Navigated;

            // Also listen to power modes to abort background communication 
            // for the PTD UI on sleep
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            try
            {
                this.powerNotificationHandle = Win32.RegisterSuspendResumeNotification(
                    this.hwnd, Win32.DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            catch { }

            return new HandleRef(this, hwnd);
        }

        private void MainWindow_Navigated()
        {
            // Once the main window navigates, this control stops following location, dialog and
            // power changes.
            UnregisterEvents();
        }

        private void DialogVisibilityChanged(bool visible)
        {
            if (visible)
            {
                // The native window is disabled and hidden while a dialog is up, so it neither
                // takes input nor draws over the dialog; closing the dialog reverses both steps.
                Win32.EnableWindow(hwnd, false);
                hidden = true;
                Visibility = Visibility.Hidden;
            }
            else
            {
                hidden = false;
                Win32.EnableWindow(hwnd, true);
                Visibility = Visibility.Visible;
            }
        }

        private void Captcha_LocationChanged(object sender, EventArgs e)
        {
            // Moving the main window reapplies the rounded pixel size and the show or hide state
            // to the native window.
            ResizeHwnd();
        }

        protected virtual void CreatePtd()
        {
            // Hidden until the PTD exists; the worker's dispatcher callback makes it visible
            // again.
            Visibility = Visibility.Hidden;
            // Rounded down on the UI thread before Task.Run, because PixelDimensions reads WPF
            // layout state.
            Int32Dimensions dim = RoundedDownDimensions;

            PtdAttributes attrs = new PtdAttributes();
            // Zero borders and button sizes, and the same colour on every surface, leave the font
            // colour white as the only contrast.
            attrs.FrameBorderWidth = 0;
            attrs.ButtonBorderWidth = 0;
            attrs.ButtonXSize = 0;
            attrs.ButtonYSize = 0;
            attrs.BackgroundColor = PtdBackgroundColor;
            attrs.FrameBorderColor = PtdBackgroundColor;
            attrs.ButtonBorderColor = PtdBackgroundColor;
            attrs.ButtonColor = PtdBackgroundColor;
            attrs.FontColor = 0xFFFFFF;
            attrs.FrameColor = PtdBackgroundColor;

            Task.Run(() =>
            {
                try
                {
                    // Runs off the UI thread; the same hwnd, at the PTD-supported size, is handed
                    // to the PTD.
                    ui.Create(hwnd, 0, 0, dim.Width, dim.Height, attrs);
                    created = true;

                    // Setting visible to true m.o. to avoid conflict with BeginPaint / EndPaint of PTD UI thread
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        // If a dialog is showing at that moment, the control stays hidden until
                        // DialogVisibilityChanged(false) makes it visible.
                        if (!(Application.Current as App).MainWindow.ShowingDialog)
                        {
                            Visibility = Visibility.Visible;
                        }
                    }));
                }
                catch (EngineError ex)
                {
                    // EngineError keeps the engine's own code; any other exception is reported
                    // with Win32.E_Fail.
                    ReportError("HardwareUI", ex.Message, ex.ErrorCode);
                }
                catch (Exception ex)
                {
                    ReportError("HardwareUI", ex.Message, Win32.E_Fail);
                }
            });
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            // Unregisters before the window is destroyed, so that no main-window or power handler
            // runs against a destroyed hwnd.
            UnregisterEvents();

            try
            {
                Win32.UnregisterSuspendResumeNotification(powerNotificationHandle);
            }
            catch { }

            powerNotificationHandle = IntPtr.Zero;

            Win32.DestroyWindow(hwnd.Handle);
        }

        #region Unregister events
        /// <summary>
        /// Checks for null on the App and its MainWindow, because this can run while the
        /// application is shutting down.
        /// </summary>
        protected void UnregisterEvents()
        {
            if (registered)
            {
                Diagnostics.Log("HardwareUI", Diagnostics.Severity.DEBUG, "Unregistering events.");

                registered = false;

                SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;

                App app = Application.Current as App;
                if (app != null && app.MainWindow != null)
                {
                    MainWindow mainWindow = app.MainWindow;
                    mainWindow.LocationChanged -= Captcha_LocationChanged;
                    mainWindow.DialogVisibilityChanged -= DialogVisibilityChanged;
                    mainWindow.Navigated -= MainWindow_Navigated;
                }
            }
        }
        #endregion

        public delegate void EngineErrorHandler(int errorCode);
        public event EngineErrorHandler EngineError;

        #region Implementation
        public virtual void OnPtdReady(PtdUi ui)
        {
            // Cleared before the dispatcher work, so Repaint draws only the background until the
            // new PTD has been created.
            created = false;
            submitted = false;

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Resize comes before CreatePtd, so CreatePtd reads dimensions that have already
                // been snapped to the supported sizes.
                Resize();

                this.ui = ui;

                CreatePtd();
            }));
        }

        protected Int32Dimensions PixelDimensions
        {
            get
            {
                // Without a presentation source there is no device transform, so the DIP size is
                // rounded as-is and treated as pixels.
                PresentationSource source = PresentationSource.FromVisual(this);
                if (source == null)
                {
                    return new Int32Dimensions()
                    {
                        Width = (int)(this.ActualWidth + 0.5),
                        Height = (int)(this.ActualHeight + 0.5)
                    };
                }

                // M11 and M22 give the DPI scale; for example, 300 DIPs at 1.25 scale gives 375 +
                // 0.5 = 375.5, which truncates to 375 pixels.
                Matrix m = source.CompositionTarget.TransformToDevice;
                double dx = m.M11;
                double dy = m.M22;

                return new Int32Dimensions()
                {
                    Width = (int)(this.ActualWidth * dx + 0.5),
                    Height = (int)(this.ActualHeight * dy + 0.5)
                };
            }
            set
            {
                Int32Dimensions pixelDimensions = value;
                // The reverse of the getter: the pixel size is divided by the scale to give a WPF
                // size; this needs a presentation source.
                Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;

                double dx = m.M11;
                double dy = m.M22;

                this.Width = pixelDimensions.Width / dx;
                this.Height = pixelDimensions.Height / dy;
            }
        }

        public void Repaint()
        {
            // BeginPaint and EndPaint always come in pairs, so the update region is validated on
            // both branches.
            Win32.PAINTSTRUCT ps = new Win32.PAINTSTRUCT();
            IntPtr hdc = Win32.BeginPaint(hwnd, ref ps);

            // The PTD draws only while it has been created, is not hidden behind a dialog and is
            // not marked submitted; in every other state the background is drawn.
            if (created && !hidden && !submitted && ui != null)
            {
                // Only delegate to PTD if it has been created
                // and we are not yet hidden
                try
                {
                    ui.Repaint();
                }
                catch (Exception ex)
                {
                    Diagnostics.Log("HardwareUI", Diagnostics.Severity.FAILURE,
                        "Error repainting PTD UI: " + ex.Message);
                }
            }
            else
            {
                // Otherwise draw the background
                Diagnostics.Log("HardwareUI", Diagnostics.Severity.DEBUG,
                    "PTD UI not yet created. Drawing background.");

                Win32.RECT rect = new Win32.RECT();
                rect.left = 0;
                rect.top = 0;
                Int32Dimensions pixels = PixelDimensions;
                rect.bottom = pixels.Height;
                rect.right = pixels.Width;

                Win32.SetBkColor(hdc, BackgroundColor);
                // ExtTextOutW with ETO_OPAQUE and no text fills the rectangle with the colour set
                // by SetBkColor.
                Win32.ExtTextOutW(hdc, 0, 0, (uint)Win32.ETO_OPAQUE, ref rect, IntPtr.Zero, 0, IntPtr.Zero);
            }

            Win32.EndPaint(hwnd, ref ps);
        }

        protected void ReportError(string logArea, string logMessage, int errorCode)
        {
            // Logs on the calling thread, which may be the PTD worker, and then raises EngineError
            // on the UI thread.
            Diagnostics.Log(logArea, Diagnostics.Severity.FAILURE, logMessage);

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    if (this.EngineError != null)
                    {
                        this.EngineError(errorCode);
                    }
                }
                catch { }
            }));
        }

        private void Resize()
        {
            // The WPF size is set to the rounded pixel size first, so the element and the native
            // window agree on one supported size.
            Int32Dimensions rounded = RoundedDownDimensions;
            PixelDimensions = rounded;
            ResizeHwnd();
        }

        private void ResizeHwnd()
        {
            Int32Dimensions rounded = RoundedDownDimensions;
            // The native window's shown or hidden state follows the WPF Visibility. SWP_NOCOPYBITS
            // stops the old pixels being copied, and the next paint redraws the window.
            uint flags = (uint)((this.Visibility == Visibility.Visible) ? (Win32.SWP_SHOWWINDOW) : (Win32.SWP_HIDEWINDOW))
                | Win32.SWP_NOCOPYBITS;

            Win32.SetWindowPos(hwnd, new IntPtr(0), 0, 0, (uint)(rounded.Width), (uint)(rounded.Height), flags);
        }

        protected static uint RGB(uint r, uint g, uint b)
        {
            return r | g << 8 | b << 16;
        }

        /// <summary>
        /// For example, 300 pixels gives 9 * 32 = 288, while 700 gives 672, which is capped to 512.
        /// </summary>
        private int RoundDownToSupportedSize(int dimension)
        {
            // PTD UI only supports multiples of 32 up to 512
            return Math.Min((dimension / 32) * 32, 512);
        }

        protected Int32Dimensions RoundedDownDimensions
        {
            get
            {
                Int32Dimensions pixelDimensions = PixelDimensions;
                return new Int32Dimensions()
                {
                    Width = RoundDownToSupportedSize(pixelDimensions.Width),
                    Height = RoundDownToSupportedSize(pixelDimensions.Height)
                };
            }
        }

        protected struct Int32Dimensions
        {
            public int Width;
            public int Height;
        }

        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case (int)Win32.WM_POWERBROADCAST:
                    Diagnostics.Log("HardwareUI", Diagnostics.Severity.DEBUG, "Received WM_POWERBROADCAST message of type " + wParam.ToString());
                    if (wParam.ToInt32() == Win32.PBT_APMSUSPEND)
                    {
                        Diagnostics.Log("HardwareUI", Diagnostics.Severity.WARNING, "The system is being suspended. Aborting the PTD UI.");
                        SignalSleepEvent();
                        handled = true;
                    }
                    break;
                case (int)Win32.WM_WINDOWPOSCHANGING:
                    Diagnostics.Log("HardwareUI", Diagnostics.Severity.DEBUG, "Received WM_WINDOWPOSCHANGING message");
                    Win32.WINDOWPOS position = (Win32.WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(Win32.WINDOWPOS));
                    // Marks the move as not copying old contents, and the window is repainted at
                    // once.
                    position.flags |= Win32.SWP_NOCOPYBITS;
                    Repaint();
                    handled = true;
                    break;
                case (int)Win32.WM_ERASEBKGND:
                    // Handled without erasing, because Repaint fills the whole window itself.
                    handled = true;
                    break;
                case (int)Win32.WM_PAINT:
                    Diagnostics.Log("HardwareUI", Diagnostics.Severity.DEBUG, "Received WM_PAINT message");
                    Repaint();
                    handled = true;
                    break;
            }

            // The base handler still runs for every message, including those marked handled here.
            base.WndProc(hwnd, msg, wParam, lParam, ref handled);

            return this.hwnd;
        }
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            Diagnostics.Log("HardwareUI", Diagnostics.Severity.DEBUG, "Power mode changed");
            if (e.Mode == PowerModes.Suspend)
            {
                Diagnostics.Log("PtdSleepHandler", Diagnostics.Severity.DEBUG, "Power Mode Suspended.");
                SignalSleepEvent();
            }
        }

        /// <summary>
        /// Exceptions from Sleep handlers are logged and not passed on, so a failing handler cannot
        /// break the message loop or the SystemEvents callback.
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
            catch (Exception ex)
            {
                Diagnostics.Log("HardwareUI", Diagnostics.Severity.FAILURE,
                    "Error in sleep handler: " + ex.Message);
            }
        }

        #endregion
    }
}
