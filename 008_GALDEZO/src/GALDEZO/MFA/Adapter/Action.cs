namespace GALDEZO.MFA.Adapter
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Base of the adapter's actions. ExecuteAsync runs the action's engine call on a worker thread
    /// and gives back the engine's result code (see SuccessCode and ErrorCode); the result members
    /// of each action hold what the call brought back.
    /// </summary>
    public abstract class Action : IDisposable
    {
        private SynchronizationContext context;

        public Task<int> ExecuteAsync()
        {
            this.context = SynchronizationContext.Current;
            return Task.Run(new Func<int>(this.Execute));
        }

        /// <summary>
        /// Runs an event handler on the synchronization context ExecuteAsync was called on (the
        /// caller's UI thread), directly where there is none.
        /// </summary>
        internal void Raise(System.Action handler)
        {
            if (this.context == null)
            {
                handler();
            }
            else
            {
                this.context.Post(state => handler(), null);
            }
        }

        /// <summary>
        /// The engine call of the action. An action that has none answers NOT_IMPLEMENTED_ERROR.
        /// </summary>
        internal virtual int Execute()
        {
            return ErrorCode.NOT_IMPLEMENTED_ERROR;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        ~Action()
        {
            this.Dispose(false);
        }
    }

    /// <summary>
    /// An action that may take the user's input on the protected display (PTD). Its Ui is handed
    /// to the caller's window when PtdReady is raised; Abort ends a wait for that input.
    /// </summary>
    public abstract class PtdUiAction : Action
    {
        private readonly ManualResetEvent aborted = new ManualResetEvent(false);

        public event PtdReadyHandler PtdReady;
        public event ExecutionStartedHandler ExecutionStarted;
        public event ExecutionFinishedHandler ExecutionFinished;

        public PtdUi Ui { get; } = new PtdUi();

        public bool Executing { get; private set; }

        public void Abort()
        {
            this.aborted.Set();
        }

        internal override int Execute()
        {
            this.Executing = true;
            this.Raise(() => this.ExecutionStarted?.Invoke());
            try
            {
                return this.ExecutePtd();
            }
            finally
            {
                this.Executing = false;
                this.Raise(() => this.ExecutionFinished?.Invoke());
            }
        }

        internal void RaisePtdReady()
        {
            this.Raise(() => this.PtdReady?.Invoke());
        }

        internal virtual int ExecutePtd()
        {
            return ErrorCode.NOT_IMPLEMENTED_ERROR;
        }

        /// <summary>
        /// Raises PtdReady, then sends the engine the request that takes the user's entry each time
        /// the user submits one, until the engine takes it. An applet code (small and positive)
        /// refuses the entry: it goes with the engine's message to the error message handler and
        /// the user enters again. Abort gives FAIL.
        /// </summary>
        internal int WaitForEntry(params object[] request)
        {
            this.RaisePtdReady();
            while (WaitHandle.WaitAny(new WaitHandle[] { this.Ui.submitted, this.aborted }) == 0)
            {
                string[][] reply;
                int hr = Engine.Call(out reply, request);
                if (hr == SuccessCode.OK || ErrorCode.IsErrorCode(hr))
                {
                    return hr;
                }
                string message = Engine.Field(reply, "message", 1) ?? "";
                this.Raise(() => this.Ui.ReportError(hr, message));
            }
            return ErrorCode.FAIL;
        }
    }

    /// <summary>
    /// The protected display's pad, drawn and read by the engine inside the caller's window. The
    /// caller passes on its window, paints, clicks and the submit.
    /// </summary>
    public class PtdUi
    {
        internal readonly AutoResetEvent submitted = new AutoResetEvent(false);
        private ErrorMessageHandler errorMessageHandler;

        public void Create(IntPtr hwnd, int x, int y, int width, int height, PtdAttributes attributes)
        {
            string[][] reply;
            Engine.Call(out reply, "ptd-create", x, y, width, height, attributes.ButtonXSize, attributes.ButtonYSize);
        }

        public void Repaint()
        {
            string[][] reply;
            Engine.Call(out reply, "ptd-paint");
        }

        public void Reset()
        {
            string[][] reply;
            Engine.Call(out reply, "ptd-reset");
        }

        public void Submit()
        {
            this.submitted.Set();
        }

        public void MouseDown(ushort x, ushort y)
        {
            string[][] reply;
            Engine.Call(out reply, "ptd-down", x, y);
        }

        public ClickTarget MouseUp(ushort x, ushort y)
        {
            string[][] reply;
            Engine.Call(out reply, "ptd-up", x, y);
            return (ClickTarget) int.Parse(Engine.Field(reply, "target", 1) ?? "2");
        }

        /// <summary>
        /// The code of the error the display shows, zero when it shows none.
        /// </summary>
        public uint GetErrorStatusValue()
        {
            string[][] reply;
            Engine.Call(out reply, "ptd-status");
            return (uint) int.Parse(Engine.Field(reply, "status", 1) ?? "0");
        }

        public void DismissErrorMessage()
        {
            string[][] reply;
            Engine.Call(out reply, "ptd-dismiss");
        }

        public void SetErrorMessageHandler(ErrorMessageHandler handler)
        {
            this.errorMessageHandler = handler;
        }

        internal void ReportError(int errorCode, string message)
        {
            this.errorMessageHandler?.Invoke(errorCode, message);
        }
    }

    /// <summary>
    /// Look of the pad: border widths, button size (zero lets the engine choose) and colours, as
    /// COLORREF values.
    /// </summary>
    public struct PtdAttributes
    {
        public byte FrameBorderWidth;
        public byte ButtonBorderWidth;
        public ushort ButtonXSize;
        public ushort ButtonYSize;
        public uint BackgroundColor;
        public uint FrameBorderColor;
        public uint ButtonBorderColor;
        public uint ButtonColor;
        public uint FontColor;
        public uint FrameColor;
    }

    /// <summary>
    /// The caller's window, under which the engine shows its own prompts.
    /// </summary>
    public class UiContext
    {
        public IntPtr hwnd;
    }

    /// <summary>
    /// The policy's factors for one user.
    /// </summary>
    public class PolicyFactorsData
    {
        public string user;
        public uint version;
        public GALDEZO.MFA.Adapter.FactorData[] factors;
    }
}
