/*
 * Keeps a stack of EventHandler callbacks and runs them when the current AppDomain unloads or the
 * process exits. The static constructor creates the lock and then the single instance. That
 * instance's constructor subscribes SingletonDomainUnload to both events. AddHandler and
 * SingletonDomainUnload take the same lock, so a registration cannot interleave with the teardown
 * run. Stack enumerates from the top, so the last handler added runs first.
 */
namespace CrtImplementationDetails
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.Serialization;
    using System.Security;
    using System.Threading;

    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// Shared by AddHandler and SingletonDomainUnload; it is assigned in the static constructor
        /// before the instance is created.
        /// </summary>
        private static object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;

        [PrePrepareMethod, SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // lockTaken turns true only once the monitor is actually held, and the finally
                // checks it before calling Exit.
                Monitor.Enter(@lock, ref lockTaken);
                IEnumerator enumerator = this.GetEnumerator();
                try
                {
                    // The cast holds for entries pushed by AddHandler; if a handler throws, the
                    // entries below it are skipped while both finally blocks still run.
                    while (enumerator.MoveNext())
                    {
                        ((EventHandler) enumerator.Current)(source, arguments);
                    }
                }
                finally
                {
                    IEnumerator enumerator2 = enumerator;
                    if (enumerator2 is IDisposable)
                    {
                        (enumerator2 as IDisposable).Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the handler's code ahead of time so it can run inside the constrained
                // region during unload.
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(this.SingletonDomainUnload);
            // One handler serves both events, so SingletonDomainUnload receives whichever event is
            // raised.
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
    }

    /// <summary>
    /// Serializable exception; the protected constructor rebuilds it from SerializationInfo.
    /// </summary>
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public OpenMPWithMultipleAppdomainsException()
        {
        }
    }
}
