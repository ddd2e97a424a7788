/*
 * Frees two native allocations when this Action is disposed or finalized: the reference-counted
 * object behind m_impl and the context block behind m_context_data. DestroyImpl and FinalizeImpl
 * release both in the same order, and Dispose runs the base Dispose in a finally after either.
 */
namespace GALDEZO.MFA.Adapter
{
    using std;
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    public partial class EnrollFactor : Action
    {
        /// <summary>
        /// 8-byte native block; the int at offset 4 is a handle whose reference is dropped before
        /// the block is deleted.
        /// </summary>
        private unsafe std.EnrollFactorPtr* m_impl;
        /// <summary>
        /// 12-byte native block, cleaned up by bnr and then deleted.
        /// </summary>
        private unsafe std.oe* m_context_data;

        private unsafe void DestroyImpl()
        {
            std.EnrollFactorPtr* impl = this.m_impl;
            if (impl != null)
            {
                // A zero handle skips ReleaseRefCount; any nonzero value, even one negative as an
                // int, is released.
                uint handle = (uint) *((int*) (((byte*) impl) + 4));
                if (handle != 0)
                {
                    Module1.ReleaseRefCount(handle);
                }
                Module1.delete(impl, 8);
            }
            this.m_impl = null;
            std.oe* contextData = this.m_context_data;
            if (contextData != null)
            {
                // bnr receives the pointer, so it runs before the 12-byte block is deleted.
                Module1.bnr(contextData);
                Module1.delete(contextData, 12);
            }
            // Both fields end null, so repeating the call frees neither block a second time.
            this.m_context_data = null;
        }

        private unsafe void FinalizeImpl()
        {
            std.EnrollFactorPtr* impl = this.m_impl;
            if (impl != null)
            {
                uint handle = (uint) *((int*) (((byte*) impl) + 4));
                if (handle != 0)
                {
                    Module1.ReleaseRefCount(handle);
                }
                Module1.delete(impl, 8);
            }
            this.m_impl = null;
            std.oe* contextData = this.m_context_data;
            if (contextData != null)
            {
                Module1.bnr(contextData);
                Module1.delete(contextData, 12);
            }
            this.m_context_data = null;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DestroyImpl();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    this.FinalizeImpl();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
