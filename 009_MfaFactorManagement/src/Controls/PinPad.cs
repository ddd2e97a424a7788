/*
 * Hosts a hardware PIN pad on a native window handle and relays input to it. CreatePtd sizes the
 * pad from the display's DPI and creates it on a background task. It then shows this control
 * unless a dialog is up and polls the pad's error status every 100 ms while the control stays
 * visible. WndProc turns non-client and pointer messages into client-coordinate presses and
 * releases, and a release on a button raises UniqueButton or RepeatedButton. Engine errors go to
 * ReportError.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Drawing;
using System.Windows.Media;
using GALDEZO.MFA;
using MfaFactorManagement.Native;
using GALDEZO.MFA.Adapter;
using System.Threading;
using Action = System.Action;

namespace MfaFactorManagement.Controls
{
    public class PinPad : HardwareUI
    {
        public delegate void UniqueButtonHandler();
        public event UniqueButtonHandler UniqueButton;

        public delegate void RepeatedButtonHandler();
        public event RepeatedButtonHandler RepeatedButton;

        readonly uint ButtonColor = RGB(0x88, 0xBB, 0xFF);     // pale blue
        readonly uint FontColor = RGB(0xFF, 0xFF, 0xFF);       // white

        /// <summary>
        /// Error status value meaning no error; GetErrorStatus also returns it when there is no pad
        /// or when reading the status fails.
        /// </summary>
        readonly uint SUCCESS = 0;

        private const int WM_SETCURSOR = 0x0020;
        private const int WM_NCHITTEST = 0x0084;
        private const int WM_NCMOUSEMOVE = 0x00A0;
        private const int WM_NCLBUTTONDOWN = 0x00A1;
        private const int WM_NCLBUTTONUP = 0x00A2;
        private const int WM_POINTERLEAVE = 0x024A;
        private const int WM_POINTERACTIVATE = 0x024B;
        
        protected override void CreatePtd()
        {
            Visibility = Visibility.Hidden;
            var dim = RoundedDownDimensions;
            Matrix dpiMat = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;            
            // The device transform's diagonal holds the DPI scale; at 150% scaling xScale is 1.5,
            // so buttons are (ushort)Math.Min(52.5, 100) = 52 pixels and the border (byte)1.5 = 1,
            // while at 300% the 105-pixel size is capped at 100.
            double xScale = dpiMat.M11;
            double yScale = dpiMat.M22;
            PtdAttributes attrs = new PtdAttributes
            {
                FrameBorderWidth = (byte)(0 * xScale),
                ButtonBorderWidth = (byte)(1 * xScale),
                ButtonXSize = (ushort)Math.Min(35 * xScale, 100),
                ButtonYSize = (ushort)Math.Min(35 * yScale, 100),
                BackgroundColor = BackgroundColor,
                FrameBorderColor = BackgroundColor,
                ButtonBorderColor = ButtonColor,
                ButtonColor = ButtonColor,
                FontColor = FontColor,
                FrameColor = BackgroundColor,
            };
            Task.Run(delegate
            {
                try
                {
                    Diagnostics.Log("PinPad", Diagnostics.Severity.INFO, "About to show PIN pad of size " + dim.Width + "x" + dim.Height + " with buttons of size " + attrs.ButtonXSize);
                    ui.Create(hwnd, 0, 0, dim.Width, dim.Height, attrs);
                    created = true;
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // While the main window shows a dialog the control stays hidden, which
                        // also ends the polling loop below on its next check.
                        if (!((App)App.Current).MainWindow.ShowingDialog)
                        {
                            Visibility = Visibility.Visible;
                        }
                    }));
                    Diagnostics.Log("PinPad", Diagnostics.Severity.INFO, "Entering timer, ErrorStatus: " + GetErrorStatus());
                    // Visibility is read through Dispatcher.Invoke because only the UI thread may
                    // access it; the loop ends on a nonzero error status or once the control is no
                    // longer visible.
                    while (GetErrorStatus() == SUCCESS && Dispatcher.Invoke(() => Visibility == Visibility.Visible, System.Windows.Threading.DispatcherPriority.Normal))
                    {
                        Thread.Sleep(100);
                    }
                    Diagnostics.Log("PinPad", Diagnostics.Severity.INFO, "Exiting timer, ErrorStatus: " + GetErrorStatus());
                    // The sleep event is signalled only if the control is still visible, so hiding
                    // the pad ends the loop without signalling.
                    if (Dispatcher.Invoke(() => Visibility == Visibility.Visible, System.Windows.Threading.DispatcherPriority.Normal))
                    {
                        Diagnostics.Log("PinPad", Diagnostics.Severity.INFO, "Signaling sleep event, ErrorStatus: " + GetErrorStatus());
                        Dispatcher.BeginInvoke((Action)(() => SignalSleepEvent()));
                    }
                }
                catch (EngineError error)
                {
                    // Engine errors keep their own code; any other exception is reported as
                    // ErrorCode.FAIL.
                    ReportError("PinPad", error.Message, error.ErrorCode);
                }
                catch (Exception error)
                {
                    ReportError("PinPad", error.Message, ErrorCode.FAIL);
                }
            });
        }

        private System.Drawing.Point MappedPoint(IntPtr hwnd, IntPtr point)
        {
            // Point(int) takes X from the low 16 bits and Y from the high 16 bits of lParam;
            // mapping from the desktop turns these screen coordinates into client ones, so screen
            // (130, 250) over a client origin at (100, 200) becomes (30, 50).
            System.Drawing.Point realPoint = new System.Drawing.Point(point.ToInt32());
            Win32.MapWindowPoints(Win32.HWND_DESKTOP, hwnd, ref realPoint, 1);
            return realPoint;
        }

        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
            // Cursor, hit-test and non-client move messages are swallowed; presses and releases
            // are forwarded to the pad.
            case WM_SETCURSOR:
                handled = true;
                break;

            case WM_NCHITTEST:
                handled = true;
                break;

            case WM_NCMOUSEMOVE:
                handled = true;
                break;
    
            case WM_NCLBUTTONDOWN:
                SendMouseDown(MappedPoint(hwnd, lParam));
                handled = true;
                break;

            case WM_NCLBUTTONUP:
                SendMouseUp(MappedPoint(hwnd, lParam));
                handled = true;
                break;

            // Pointer-leave is forwarded as a press and pointer-activate as a release, with lParam
            // mapped the same way.
            case WM_POINTERLEAVE:
                SendMouseDown(MappedPoint(hwnd, lParam));
                handled = true;
                break;

            case WM_POINTERACTIVATE:
                SendMouseUp(MappedPoint(hwnd, lParam));
                handled = true;
                break;

            default:
                hwnd = base.WndProc(hwnd, msg, wParam, lParam, ref handled);
                break;
            }

            return hwnd;
        }

        public uint GetErrorStatus()
        {
            uint errorStatus = SUCCESS;
            try
            {
                if (ui != null)
                {
                    // An engine error is reported and then read as SUCCESS, so polling goes on.
                    errorStatus = ui.GetErrorStatusValue();
                }
            }
            catch (EngineError ex)
            {
                ReportError("PinPad", ex.Message, ex.ErrorCode);
            }
            return errorStatus;
        }

        public void SendMouseDown(System.Drawing.Point position)
        {
            try
            {
                if (ui != null)
                {
                    // Coordinates are cast to ushort, unchecked by default, so a negative client
                    // coordinate such as -1 arrives as 65535.
                    ui.MouseDown((ushort)position.X, (ushort)position.Y);
                }
            }
            catch (EngineError ex)
            {
                ReportError("PinPad", ex.Message, ex.ErrorCode);
            }
        }

        public void SendMouseUp(System.Drawing.Point position)
        {
            try
            {
                if (ui != null)
                {
                    ClickTarget target = ui.MouseUp((ushort)position.X, (ushort)position.Y);
                    // The pad reports which button the release landed on; the matching event is
                    // raised on the thread running WndProc, and other targets are ignored.
                    switch (target)
                    {
                    case ClickTarget.UniqueButton:
                        if (UniqueButton != null)
                        {
                            UniqueButton();
                        }
                        break;

                    case ClickTarget.RepeatedButton:
                        if (RepeatedButton != null)
                        {
                            RepeatedButton();
                        }
                        break;

                    default:
                        break;
                    }
                }
            }
            catch (EngineError ex)
            {
                ReportError("PinPad", ex.Message, ex.ErrorCode);
            }
        }
        
        public void Submit()
        {
            try
            {
                if (ui != null)
                {
                    Diagnostics.Log("PinPad", Diagnostics.Severity.INFO, "Submitting PIN");
                    submitted = true;
                    // A null rect invalidates the whole client area without erasing; the control
                    // is hidden only after ui.Submit returns, and any exception is only logged.
                    Win32.InvalidateRect(hwnd, IntPtr.Zero, false);
                    ui.Submit();
                    Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Diagnostics.Log("PinPad", Diagnostics.Severity.FAILURE, "Error submitting PIN: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the digits typed on the pad, so the confirmation is counted afresh.
        /// </summary>
        public void ResetDigitCounter()
        {
            // Unlike Reset, this leaves the submitted flag and the control's visibility unchanged.
            if (ui != null)
            {
                ui.Reset();
            }
        }

        public void Reset()
        {
            // Clears the submitted flag and shows the control again before resetting the pad,
            // ready for another entry.
            submitted = false;
            Visibility = Visibility.Visible;

            if (ui != null)
            {
                ui.Reset();
            }
        }
    }
}
