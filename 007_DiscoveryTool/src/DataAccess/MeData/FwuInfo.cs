using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DiscoveryTool.DataAccess.MeData
{
    /// <summary>
    /// Queries of the firmware update (FWU) client.
    /// </summary>
    public class FwuInfo
    {
        private const uint FWU_GET_SVN = 1;

        public HeciWrapper Parent { get; private set; }

        public FwuInfo(HeciWrapper parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// The firmware's security version number. A missing or short reply throws.
        /// </summary>
        public uint FWU_GetSVN()
        {
            FWU_GET_SVN_MSG request = new FWU_GET_SVN_MSG { MessageType = FWU_GET_SVN };
            FWU_GET_SVN_REPLY response = new FWU_GET_SVN_REPLY();
            byte[] reply;
            // The lock keeps other holders of Parent.MasterLock from sending a command between
            // this request and its reply.
            lock (Parent.MasterLock)
            {
                reply = Parent.ExecuteCommand(MkhiHeci.GetBytes(request), 2000);
            }
            MkhiHeci.SetBytes(reply, ref response);
            return response.Svn;
        }

        /// <summary>
        /// A single 4-byte field: the request carries only the command code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FWU_GET_SVN_MSG
        {
            public UInt32 MessageType;
        }

        /// <summary>
        /// Sequential layout puts MessageType at offset 0 and Svn at 4, so a full reply is 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FWU_GET_SVN_REPLY
        {
            public UInt32 MessageType;
            public UInt32 Svn;
        }
    }
}
