/*
 * Releases the native object behind this Action on Dispose(true) only; Dispose(false) just calls
 * the base.
 */
namespace GALDEZO.MFA.Adapter
{
    using std;
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    public partial class GetFactorEnrollmentDataAction : Action
    {
        /// <summary>
        /// Native block of 8 bytes; the int at offset 4 is a handle dropped through
        /// ReleaseRefCount.
        /// </summary>
        private unsafe std.GetFactorEnrollmentDataActionPtr* m_impl;

        private unsafe void DestroyImpl()
        {
            std.GetFactorEnrollmentDataActionPtr* impl = this.m_impl;
            if (impl != null)
            {
                // Read before the delete, since the handle lives inside the block; 0 means nothing
                // to release.
                uint handle = (uint) *((int*) (((byte*) impl) + 4));
                if (handle != 0)
                {
                    Module1.ReleaseRefCount(handle);
                }
                Module1.delete(impl, 8);
            }
            // A second Dispose(true) then sees null and does nothing.
            this.m_impl = null;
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
                base.Dispose(false);
            }
        }
    }
}
