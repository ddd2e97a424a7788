/*
 * Frees the native object behind this Action on both disposal paths. Dispose routes explicit
 * disposal to DestroyImpl and finalization to FinalizeImpl, whose bodies match, and calls the base
 * Dispose from a finally afterwards.
 */
namespace GALDEZO.MFA.Adapter
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    public partial class GetBluetoothDevices : Action
    {
        /// <summary>
        /// 8-byte native block; the handle stored in it at offset 4 is read before the block goes
        /// away.
        /// </summary>
        private unsafe std.GetBluetoothDevicesPtr* m_impl;

        private unsafe void DestroyImpl()
        {
            std.GetBluetoothDevicesPtr* impl = this.m_impl;
            if (impl != null)
            {
                // Any nonzero bit pattern is treated as a live handle; only 0 skips the release.
                uint handle = (uint) *((int*) (((byte*) impl) + 4));
                if (handle != 0)
                {
                    Module1.ReleaseRefCount(handle);
                }
                Module1.delete(impl, 8);
            }
            // Nulling stops a later call from deleting the same block twice.
            this.m_impl = null;
        }

        private unsafe void FinalizeImpl()
        {
            std.GetBluetoothDevicesPtr* impl = this.m_impl;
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
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Should DestroyImpl throw, base.Dispose(true) still runs from the finally.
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
