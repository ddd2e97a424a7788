/*
 * Builds one fixed pass-through command as sequential structs and turns it into bytes with the
 * marshaler. It sends those bytes through the parent HeciWrapper and copies the reply bytes into a
 * matching response struct. Two bit fields of the returned status word decide the result. The
 * generic GetBytes and SetBytes do the struct-to-bytes conversion for the ToBytes and SetBytes
 * members of both message structs.
 */
using DiscoveryTool.DataAccess;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DiscoveryTool.DataAccess.MeData
{
    public class IclsHeci
    {
        #region Icls HECI structures

        /// <summary>
        /// Sequential layout makes the field order the byte order sent to firmware. The sizes are 4
        /// bytes here, 16 for the command header, 12 for the response header and 16 for the generic
        /// response, so a command is 32 bytes and a response is 40.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CLS_CLASS_INFO
        {
            ushort Class;
            ushort SubClass;
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct CLS_CMD_HEADER
        {
            public ushort Version;
            public ushort Reserved;
            public uint byCommand;
            public uint wCommandLength;
            public CLS_CLASS_INFO ClassInfo;
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct CLS_RSP_HEADER
        {
            ushort Version;
            ushort Reserved;
            uint byResponse;
            uint wResponseLength;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CLS_GENERIC_RSP
        {
            CLS_RSP_HEADER // _Field_size_bytes_(sizeof(CLS_RESPONSE_HEADER))
            stHeader;
            uint byStatus;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CLS_SESSMGR_PASSTHRU_CMD
        {
            public CLS_CMD_HEADER stHeader;
            public sigma_cmd_1_1_get_provision_status_in_t data;

            public byte[] ToBytes()
            {
                return GetBytes(this);
            }

            public void SetBytes(byte[] data1)
            {
                IclsHeci.SetBytes(data1, ref this);
            }

        }

        [StructLayout(LayoutKind.Sequential)]
        public struct sigma_cmd_header_t
        {
            public uint api_version;
            public uint command_id;
            public uint status;
            public uint buff_len;
        }

        /// <summary>
        /// Bit 6 (0x40) flags that a re-key is needed. GetProvisionStatus is true only when bits
        /// 0-5 are all clear, which is the same as (data &amp; 0x3F) == 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct sigma_epid_status_t
        {
            public uint data;

            public bool GetReKeyNeeded()
            {
                return (this.data & 0x0040) != 0;
            }

            public bool GetProvisionStatus()
            {
                return ((this.data & 0x0007) == 0) && ((this.data & 0x0038) == 0);
            }
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct sigma_cmd_1_1_get_provision_status_in_t
        {
            public sigma_cmd_header_t header;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct sigma_cmd_1_1_get_provision_status_out_t
        {
            public sigma_cmd_header_t header;
            public sigma_epid_status_t epid_status;
            public uint epid_group_id;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CLS_SESSMGR_PASSTHRU_RSP
        {
            public CLS_GENERIC_RSP ClsRspHdr;
            public sigma_cmd_1_1_get_provision_status_out_t data;

            public byte[] ToBytes()
            {
                return GetBytes(this);
            }

            public void SetBytes(byte[] data1)
            {
                IclsHeci.SetBytes(data1, ref this);
            }
        }

        #endregion

        #region constructor

        public IclsHeci(HeciWrapper parent)
        {
            this.Parent = parent;
        }

        public HeciWrapper Parent { get; private set; }

        #endregion

        #region public methods

        /// <summary>
        /// Sends the 32-byte command and reads the first 40 reply bytes. It is true only when the
        /// status bits show provisioned and bit 6 is clear. Examples: data 0x00 gives true, 0x40
        /// gives false, and 0x01 gives false. When no reply arrives, the copy in SetBytes throws
        /// instead of returning false.
        /// </summary>
        public bool ICLS_IsReyKeySuccessful()
        {
            CLS_SESSMGR_PASSTHRU_CMD SessionMgrPassThruCmd = new CLS_SESSMGR_PASSTHRU_CMD();
            CLS_SESSMGR_PASSTHRU_RSP SessionMgrPassThruRsp = new CLS_SESSMGR_PASSTHRU_RSP();

            SessionMgrPassThruCmd.stHeader.Version = 0x0300;
            SessionMgrPassThruCmd.stHeader.byCommand = 0x14000000;
            // 0x10 is 16, the size of the sigma header that follows the command header.
            SessionMgrPassThruCmd.stHeader.wCommandLength = 0x10;
            SessionMgrPassThruCmd.data.header.api_version = 0x00030000;       
            SessionMgrPassThruCmd.data.header.command_id = 0;
            SessionMgrPassThruCmd.data.header.status = 0;
            SessionMgrPassThruCmd.data.header.buff_len = 0;

            byte[] response = ExecuteCommand(SessionMgrPassThruCmd.ToBytes());           
            SessionMgrPassThruRsp.SetBytes(response);

            if (!SessionMgrPassThruRsp.data.epid_status.GetProvisionStatus())
                return false;

            return !SessionMgrPassThruRsp.data.epid_status.GetReKeyNeeded();
        }


        /// <summary>
        /// Holds the parent's lock; the parent's ExecuteCommand takes the same lock again on this
        /// thread without blocking.
        /// </summary>
        private byte[] ExecuteCommand(byte[] data)
        {
            lock (Parent.MasterLock)
            {
                byte[] response = SendHeciRequest(data);
                if (response == null)
                {
                    return null;
                }
                return response;
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// A null payload is sent as an empty one. The bytes are written through the writer from
        /// Utils, the stream contents are taken, and the writer is handed back. 2000 is the receive
        /// buffer length the parent uses only on its TCP path.
        /// </summary>
        private byte[] SendHeciRequest(byte[] data)
        {
            if (data == null) data = new byte[]{};

            BinaryWriter bw = Utils.GetBinaryWriter();
            bw.Write(data);
            byte[] packet = ((MemoryStream)bw.BaseStream).ToArray();
            Utils.RecycleBinaryWriter(bw);
            packet = Parent.ExecuteCommand(packet, 2000);
            return packet;
        }

        #endregion



        /// <summary>
        /// Sizes the buffer with Marshal.SizeOf, lays out the struct in unmanaged memory, and
        /// copies it back out, so the result follows the declared layout exactly.
        /// </summary>
        public static byte[] GetBytes<T>(T msg)
        {
            int size = Marshal.SizeOf(msg);
            byte[] rawData = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);

            Marshal.StructureToPtr(msg, buffer, true);
            Marshal.Copy(buffer, rawData, 0, size);
            Marshal.FreeHGlobal(buffer);

            return rawData;
        }

        /// <summary>
        /// Copies only the first SizeOf(obj) bytes of data, so extra reply bytes are ignored. Data
        /// shorter than that makes Marshal.Copy throw. The rebuilt struct replaces obj through the
        /// ref parameter.
        /// </summary>
        public static void SetBytes<T>(byte[] data, ref T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            int size = Marshal.SizeOf(obj);

            IntPtr buffer = Marshal.AllocHGlobal(size);
            Marshal.Copy(data, 0, buffer, size);
            // update the object
            obj = (T)Marshal.PtrToStructure(buffer, obj.GetType());
            Marshal.FreeHGlobal(buffer);
        }



    }


}
