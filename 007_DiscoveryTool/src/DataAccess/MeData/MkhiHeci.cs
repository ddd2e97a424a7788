/*
 * Builds MKHI request messages as fixed-layout structs, turns them into raw bytes by marshalling,
 * and sends them through the parent HeciWrapper. It then marshals the reply bytes back into
 * matching acknowledgement structs. Each public query (firmware version, SVN, a capability rule)
 * fills a request header word and calls ExecuteCommand, which takes Parent.MasterLock so requests
 * sharing that lock never overlap, then decodes fields of the reply. Every message struct's
 * ToBytes and SetBytes delegate to the static GetBytes and SetBytes helpers, so each struct's
 * marshalled layout is exactly the byte layout of its message. MKHI_MSG_HEADER packs group,
 * command, response flag and result into one 32-bit word.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace DiscoveryTool.DataAccess.MeData
{
    public class MkhiHeci
    {
        /// <summary>
        /// Supplies both the lock and the transport for every request; it is set only in the
        /// constructor.
        /// </summary>
        public HeciWrapper Parent { get; private set; }

        // Helper functions to convert structures to byte array and backward
        public static byte[] GetBytes<T>(T msg)
        {
            // The length comes from the marshalled layout, not the managed one, so attributes such
            // as Pack decide how many bytes are produced. The struct is copied into unmanaged
            // memory and from there into the array.
            int strucSize = Marshal.SizeOf(msg);
            byte[] structAsBytes = new byte[strucSize];
            IntPtr structPt = Marshal.AllocHGlobal(strucSize);
            Marshal.StructureToPtr(msg, structPt, true);
            Marshal.Copy(structPt, structAsBytes, 0, strucSize);
            Marshal.FreeHGlobal(structPt);   

            return structAsBytes;
        }

        /// <summary>
        /// Copies exactly the marshalled size of obj from the start of data, so data must hold at
        /// least that many bytes; extra trailing bytes are ignored.
        /// </summary>
        public static void SetBytes<T>(byte[] data, ref T obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            int strucSize = Marshal.SizeOf(obj);
            IntPtr structPt = Marshal.AllocHGlobal(strucSize);
            try
            {
                // Marshal.Copy throws here when data is shorter than strucSize, for example a
                // 20-byte reply decoded into a 28-byte struct.
                Marshal.Copy(data, 0, structPt, strucSize);
                // obj.GetType() gives the runtime type; the boxed result is cast back to T and
                // replaces the caller's value through the ref.
                obj = (T)Marshal.PtrToStructure(structPt, obj.GetType());
            }
            finally
            {
                // Freed in finally so a short or failing input does not leave the unmanaged buffer
                // allocated.
                Marshal.FreeHGlobal(structPt);
            }
        }

        public MkhiHeci(HeciWrapper parent)
        {
            Parent = parent;
        }

        public Versions MKHI_GetVersion()
        {
            GEN_GET_FW_VERSION request = new GEN_GET_FW_VERSION();
            GEN_GET_FW_VERSION_ACK response = new GEN_GET_FW_VERSION_ACK();
            GEN_GET_FW_VERSION_ACK_SPS responseSps = new GEN_GET_FW_VERSION_ACK_SPS();
            // By the header layout below, 0x2FF gives GroupId 0xFF, Command 2, IsResponse false
            // and Result 0.
            request.header.data = 0x2FF;

            byte[] reply = ExecuteCommand(request.ToBytes());
            Versions versions = new Versions();

            // SPS firmware answers with the shorter structure
            if (reply.Length == 20)
            {
                // 20 bytes is the 4-byte header plus two 8-byte version blocks. Any other length
                // is decoded as the 28-byte form with a third block, so a reply shorter than 28
                // bytes makes SetBytes throw.
                responseSps.SetBytes(reply);
                versions.setOperational(responseSps.version.Code);
                // The recovery version is recorded only when Versions reports SPS, which is
                // checked after the operational version has been set.
                if (versions.IsSPS)
                    versions.setRecovery(responseSps.version.NFTP);
                return versions;
            }

            response.SetBytes(reply);
            versions.setOperational(response.version.Code);
            if (versions.IsSPS)
                versions.setRecovery(response.version.NFTP);
            return versions;
        }

        public unsafe uint MKHI_GetSVN()
        {
            GEN_GET_SVN request = new GEN_GET_SVN();
            GEN_GET_SVN_ACK response = new GEN_GET_SVN_ACK();
            // 0x20C puts GroupId 0x0C and Command 2 into the header, the same values as
            // MKHI_GROUP_ID_SECBOOT and SB_GET_ARB_STATUS.
            request.header.data = 0x20C;

            byte[] reply = ExecuteCommand(request.ToBytes());
            // The ACK struct is 1076 bytes (a 4-byte header plus 268 uints), so a shorter reply
            // throws here.
            response.SetBytes(reply);
            // Only the fourth CurrentSVNs entry is returned; indexing a fixed buffer is why the
            // method is unsafe.
            return response.data.CurrentSVNs[3];
        }

        public bool MKHI_IsSPTLP()
        {
            FWCAPS_GET_RULE request = new FWCAPS_GET_RULE();
            FWCAPS_GET_RULE_ACK response = new FWCAPS_GET_RULE_ACK();
            // 0x203 sets GroupId 3 and Command 2; RuleTypeId and FeatureId select which rule the
            // reply describes.
            request.header.data = 0x203;
            request.RuleTypeId = 29;
            request.FeatureId = 0;

            byte[] reply = ExecuteCommand(request.ToBytes());
            response.SetBytes(reply);
            // Bits 20 to 23 of RuleData are compared with 1. For example, 0x00100000 gives 1 and
            // true, while 0x00200000 gives 2 and false.
            return ((response.RuleData & 0xF00000) >> 20) == 1;
        }

        private byte[] ExecuteCommand(byte[] data)
        {
            // The lock covers only the send-and-receive, so concurrent callers sharing MasterLock
            // get their replies one at a time.
            lock (Parent.MasterLock)
            {
                return SendHeciRequest(data);
            }
        }

        private byte[] SendHeciRequest(byte[] data)
        {
            // A null payload becomes an empty message instead of making writer.Write throw.
            if (data == null)
                data = new byte[0];

            BinaryWriter writer = Utils.GetBinaryWriter();
            writer.Write(data);
            // ToArray copies the stream contents before RecycleBinaryWriter is called, so the
            // request array stays valid afterwards.
            byte[] request = ((MemoryStream)writer.BaseStream).ToArray();
            Utils.RecycleBinaryWriter(writer);

            return Parent.ExecuteCommand(request, 2000);
        }

        // MKHI datatypes
        public struct MKHI_MSG_HEADER
        {
            public const uint MKHI_GROUP_ID_SECBOOT = 0x0C;
            public const uint SB_GET_ARB_STATUS = 0x02;

            /// <summary>
            /// Bit layout of data: GroupId in bits 0-7, Command in bits 8-14, IsResponse in bit 15
            /// and Result in bits 24-31; bits 16-23 have no accessor.
            /// </summary>
            const uint GROUP_ID_MASK    = 0xFF;
            const int  GROUP_ID_LOCATION = 0;
            const uint COMMAND_MASK     = 0x7F;
            const int  COMMAND_LOCATION = 8;
            const uint IS_RESPONSE_MASK = 0x01;
            const int  IS_RESPONSE_LOCATION = 15;
            const uint RESULT_MASK      = 0xFF;
            const int  RESULT_LOCATION  = 24;

            public UInt32 data;

            /// <summary>
            /// For example, for Result, data 0x03000000 shifted right by 24 gives 3, and masking
            /// with 0xFF keeps 3.
            /// </summary>
            private uint GetDataField(uint value, int loc, uint mask)
            {
                return ((value >> loc) & mask);
            }

            private void setDataField(ref uint data, uint value, int loc, uint mask)
            {
                // Clears the field's bits, then ORs in the value cut to the mask, so bits outside
                // the field never change. For Command, data 0 and value 0x85 gives (0x85 & 0x7F)
                // << 8 = 0x500.
                data = (data & ~(mask << loc)) | ((value & mask) << loc);
            }
            
            public UInt32 GroupId
            {
                get
                {
                    return GetDataField(data, MKHI_MSG_HEADER.GROUP_ID_LOCATION, MKHI_MSG_HEADER.GROUP_ID_MASK);
                }
                set
                {
                    setDataField(ref data, value, MKHI_MSG_HEADER.GROUP_ID_LOCATION, MKHI_MSG_HEADER.GROUP_ID_MASK);
                }
            }

            public UInt32 Command
            {
                get
                {
                    return GetDataField(this.data, MKHI_MSG_HEADER.COMMAND_LOCATION, MKHI_MSG_HEADER.COMMAND_MASK);
                }
                set
                {
                    setDataField(ref data, value, MKHI_MSG_HEADER.COMMAND_LOCATION, MKHI_MSG_HEADER.COMMAND_MASK);
                }
            }

			public bool IsResponse
            {
                get
                {
                    var tempVal = GetDataField(this.data, MKHI_MSG_HEADER.IS_RESPONSE_LOCATION, MKHI_MSG_HEADER.IS_RESPONSE_MASK);
                    if (tempVal == 1) //  actually its "(data_ & ((value & mask) << loc)) > 0" but consider any non-zero value means true
                        return true;
                    else
                        return false;
                }
                set
                {
                    setDataField(ref data, (value ? 1u : 0u), MKHI_MSG_HEADER.IS_RESPONSE_LOCATION, MKHI_MSG_HEADER.IS_RESPONSE_MASK);
                }
            }

            public UInt32 Result
            {
                get
                {
                    return GetDataField(this.data, MKHI_MSG_HEADER.RESULT_LOCATION, MKHI_MSG_HEADER.RESULT_MASK);
                }
                set
                {
                    setDataField(ref data, value, MKHI_MSG_HEADER.RESULT_LOCATION, MKHI_MSG_HEADER.RESULT_MASK);
                }
            }
        }

        public struct GEN_GET_SVN
        {
            public MKHI_MSG_HEADER header;

            public byte[] ToBytes()
            {
                return GetBytes(this);
            }
            /// <summary>
            /// Passing ref this lets the static helper replace the whole struct in place with the
            /// decoded bytes.
            /// </summary>
            public void SetBytes(byte[] data)
            {
                MkhiHeci.SetBytes(data, ref this);
            }
        }

        public struct GEN_GET_SVN_ACK
        {
            public MKHI_MSG_HEADER header;
            public SB_GET_ARB_STATUS_RESPONSE data;

            public byte[] ToBytes()
            {
                return GetBytes(this);
            }
            public void SetBytes(byte[] data)
            {
                MkhiHeci.SetBytes(data, ref this);
            }
        }

        public struct GEN_GET_FW_VERSION
        {
            public MKHI_MSG_HEADER header;

            public byte[] ToBytes()
            {
                return GetBytes(this);
            }
            public void SetBytes(byte[] data)
            {
                MkhiHeci.SetBytes(data, ref this);
            }
        }

        public struct GEN_GET_FW_VERSION_ACK
        {
            public MKHI_MSG_HEADER header;
            public FW_VERSION version;

            public byte[] ToBytes()
            {
                return GetBytes(this);
            }
            public void SetBytes(byte[] data)
            {
                MkhiHeci.SetBytes(data, ref this);
            }
        }

        // For SPS only, header.result not equal 0
        public struct GEN_GET_FW_VERSION_ACK_SPS
        {
            public MKHI_MSG_HEADER header;
            public FW_VERSION_SPS version;

            public byte[] ToBytes()
            {
                return GetBytes(this);
            }
            public void SetBytes(byte[] data)
            {
                MkhiHeci.SetBytes(data, ref this);
            }
        }

        


        // Get FWCAPS_SKU (Capability Reporting) - part of the "SPT" LP campaign
        public struct FWCAPS_GET_RULE
        {
            /// <summary>
            /// Four header bytes, two for RuleTypeId and two single bytes make an 8-byte request.
            /// </summary>
            public MKHI_MSG_HEADER header;
            public UInt16 RuleTypeId;
            public byte FeatureId;
            public byte Reserved;

            public byte[] ToBytes()
            {
                return GetBytes(this);
            }
            public void SetBytes(byte[] data)
            {
                MkhiHeci.SetBytes(data, ref this);
            }
        }

        /// <summary>
        /// Pack = 1 keeps RuleData at byte offset 9, straight after RuleDataLen, for a 13-byte
        /// struct; with default packing it would be read from offset 12 instead.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FWCAPS_GET_RULE_ACK
        {
            public MKHI_MSG_HEADER header;
            public UInt16 RuleTypeId;
            public byte FeatureId;
            public byte Reserved;
            public byte RuleDataLen;
            public UInt32 RuleData;

            public byte[] ToBytes()
            {
                return GetBytes(this);
            }
            public void SetBytes(byte[] data)
            {
                MkhiHeci.SetBytes(data, ref this);
            }
        }


        public struct FW_VERSION
        {
            public FW_VERSION_BLOCK Code;     // CSE PLATFORM firmware version
            public FW_VERSION_BLOCK NFTP;     // OEM firmware version
            public FW_VERSION_BLOCK FITC;     // Image creation tool kit version
        }

        /// <summary>
        /// Each block is 8 bytes in declared order, which makes FW_VERSION 24 bytes and
        /// FW_VERSION_SPS 16 bytes.
        /// </summary>
        public struct FW_VERSION_BLOCK
        {
            public UInt16 Minor;
            public byte MajorHi;
            public byte MajorLo;
            public UInt16 BuildNo;
            public UInt16 HotFix;
        }

        public struct FW_VERSION_SPS
        {
            public FW_VERSION_BLOCK Code;     // CSE PLATFORM firmware version
            public FW_VERSION_BLOCK NFTP;     // OEM firmware version
        }

        /// <summary>
        /// Five inline arrays of 4, 128, 128, 4 and 4 uints, 1072 bytes in all, so the whole reply
        /// body marshals straight into this struct.
        /// </summary>
        public unsafe struct SB_GET_ARB_STATUS_RESPONSE
        {
            public fixed uint DirtySVNs[4];
            public fixed uint CurrentSVNs[128];
            public fixed uint NewSVNs[128];
            public fixed uint ARBsEnabled[4];
            public fixed uint DynARBsStatus[4];
        }
    }

}
