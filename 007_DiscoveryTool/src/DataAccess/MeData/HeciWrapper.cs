/*
 * Gives one channel for request and reply messages to firmware clients, either through the native
 * HeciWrapperGen calls or through a TCP bridge to another host. The interface-name constructor
 * calls Connect, which picks a client GUID and records the driver version and maximum message
 * length. It then creates the helper that matches the name and passes itself to that helper;
 * helpers send their requests through ExecuteCommand. The hostname constructor never calls
 * Connect, so every ExecuteCommand goes over TCP instead. MasterLock serializes connecting,
 * disconnecting and command execution, and helpers take the same lock.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace DiscoveryTool.DataAccess.MeData
{
    public class HeciWrapper : IDisposable
    {
        /// <summary>
        /// Connect hands these client identifiers to the driver according to the interface name.
        /// ICLS is built from its string form and the others from numeric fields; ToByteArray
        /// produces the same byte layout either way.
        /// </summary>
        public static Guid WGGD = new Guid(0x05B79A6F, 0x4628, 0x4D7F, 0x89, 0x9D, 0xA9, 0x15, 0x14, 0xCB, 0x32, 0xAB);
        public static Guid AMTHI = new Guid(0x12F80028, 0xB4B7, 0x4B2D, 0xAC, 0xA8, 0x46, 0xE0, 0xFF, 0x65, 0x81, 0x4C);
        public static Guid FWU = new Guid(0x309DCDE8, 0xCCB1, 0x4062, 0x8F, 0x78, 0x60, 0x01, 0x15, 0xA3, 0x43, 0x27);
        public static Guid MKHI = new Guid(0x8E6A6715, 0x9ABC, 0x4043, 0x88, 0xEF, 0x9E, 0x39, 0xC6, 0xF6, 0x3E, 0x0F);
        public static Guid MKHI_FIX = new Guid(0x55213584, 0x9A29, 0x4916, 0xBA, 0xDF, 0x0F, 0xB7, 0xED, 0x68, 0x2A, 0xEB);
        static public Guid ICLS = new Guid("F908627D-13BF-4A04-B91F-A64E9245323D");

        /// <summary>
        /// Members with no explicit value continue from the one before. For example INTERNAL_ERROR
        /// is 1, APPLICATION_DOES_NOT_EXIST is 0x0A, INVALID_PASSWORD is 0x806 and
        /// BLOCKING_COMPONENT is 0x81C.
        /// </summary>
        public enum AMTSTATUS : int
        {
            SUCCESS = 0,
            INTERNAL_ERROR,
            NOT_READY,
            INVALID_AMT_MODE,
            INVALID_MESSAGE_LENGTH,
            TABLE_FINGERPRINT_NOT_AVAILABLE,
            INTEGRITY_CHECK_FAILED,
            UNSUPPORTED_ISVS_VERSION,

            INVALID_REGISTRATION_DATA = 0x09,
            APPLICATION_DOES_NOT_EXIST,
            NOT_ENOUGH_STORAGE,
            INVALID_NAME,
            BLOCK_DOES_NOT_EXIST,
            INVALID_BYTE_OFFSET,
            INVALID_BYTE_COUNT,
            NOT_PERMITTED,
            NOT_OWNER,
            BLOCK_LOCKED_BY_OTHER,
            BLOCK_NOT_LOCKED,
            INVALID_GROUP_PERMISSIONS,
            GROUP_DOES_NOT_EXIST,
            INVALID_MEMBER_COUNT,
            MAX_LIMIT_REACHED,
            INVALID_AUTH_TYPE,
            AUTHENTICATION_FAILED,
            INVALID_DHCP_MODE,
            INVALID_IP_ADDRESS,
            INVALID_DOMAIN_NAME,
            UNSUPPORTED_VERSION,
            REQUEST_UNEXPECTED,
            INVALID_TABLE_TYPE,
            INVALID_PROVISIONING_MODE,
            UNSUPPORTED_OBJECT,
            INVALID_TIME,
            INVALID_INDEX,
            INVALID_PARAMETER,
            INVALID_NETMASK,
            FLASH_WRITE_LIMIT_EXCEEDED,
            INVALID_IMAGE_LENGTH,
            INVALID_IMAGE_SIGNATURE,
            PROPOSE_ANOTHER_VERSION,
            INVALID_PID_FORMAT,
            INVALID_PPS_FORMAT,
            BIST_COMMAND_BLOCKED,
            CONNECTION_FAILED,
            CONNECTION_TOO_MANY,
            RNG_GENERATION_IN_PROGRESS,
            RNG_NOT_READY,
            CERTIFICATE_NOT_READY,
            AUDIT_RECORD_NOT_PRERSENT,
            REDIRECTION_IN_PROGRESS,
            IP_SYNC_ENABLED,

            REMOTE_ACCESS_NOT_GRANTED = 0x0200,
            REMOTE_ACCESS_HOST_VPN_IS_DISABLED,
            SUCCESS_WITHOUT_DDNS,
            SUCCESS_WITH_DDNS,
            DISABLED_BY_POLICY = 0x0400,

            NETWORK_IF_ERROR_BASE = 0x0800,

            INVALID_HANDLE = NETWORK_IF_ERROR_BASE + 5,
            INVALID_PASSWORD,
            DATA_MISSING = NETWORK_IF_ERROR_BASE + 9,
            DUPLICATE,

            UNSUPPORTED = NETWORK_IF_ERROR_BASE + 0x12,

            NOT_FOUND = NETWORK_IF_ERROR_BASE + 0x14,

            NO_ASSOCIATION = NETWORK_IF_ERROR_BASE + 0x18,

            AUDIT_FAIL = NETWORK_IF_ERROR_BASE + 0x1B,
            BLOCKING_COMPONENT,
            DESTINATION_UNREACHABLE,
            UPDATE_IN_PROGRESS,
            INVALID_ID,
            DELETED,

            IPV6_INTERFACE_DISABLED = 0x09C4,
            INTERFACE_DOES_NOT_EXIST,
            IPV6_ILLEGAL_INTERFACE_ID,
            IPV6_ILLEGAL_STATIC_ADDRESS,
            IPV6_ILLEGAL_ROUTER_ADDRESS,
            IPV6_ILLEGAL_DNS_ADDRESS,

            SDK_DEFINED_ERROR_BASE = 0x1000
        };

        /* return status codes */
        /* general application error codes */
        public enum HECISTATUS : int
        {
            HECI_STATUS_OK = 0,
            /* heci error codes - range 0x2000 - 0x2FFF */
            HECI_STATUS_GENERAL_ERROR = 0x2000,
            HECI_STATUS_LOCATE_DEVICE_ERROR = 0x2001,
            HECI_STATUS_MEMORY_ACCESS_ERROR = 0x2002,
            HECI_STATUS_WRITE_REGISTER_ERROR = 0x2003,
            HECI_STATUS_MEMORY_ALLOCATION_ERROR = 0x2004,
            HECI_STATUS_BUFFER_OVEREFLOW_ERROR = 0x2005,
            HECI_STATUS_NOT_ENOUGH_MEMORY = 0x2006,
            HECI_STATUS_MSG_TRANSMISSION_ERROR = 0x2007,
            HECI_STATUS_VERSION_MISMATCH = 0x2008,
            HECI_STATUS_UNEXPECTED_INTERRUPT_REASON = 0x2009,
            HECI_STATUS_TIMEOUT_ERROR = 0x200a,
            HECI_STATUS_UNEXPECTED_RESPONSE = 0x200b,
            HECI_STATUS_UNKNOWN_MESSAGE = 0x200c,
            HECI_STATUS_CANNOT_FOUND_HOST_CLIENT = 0x200d,
            HECI_STATUS_CANNOT_FOUND_ME_CLIENT = 0x200e,
            HECI_STATUS_CLIENT_ALREADY_CONNECTED = 0x200f,
            HECI_STATUS_NO_FREE_CONNECTION = 0x2010,
            HECI_STATUS_ILLEGAL_PARAMETER = 0x02011,
            HECI_STATUS_FLOW_CONTROL_ERROR = 0x02012,
            HECI_STATUS_NO_MESSAGE = 0x02013,
            HECI_STATUS_BUFFER_TOO_LARGE = 0x02014,
            HECI_STATUS_BUFFER_TOO_SMALL = 0x02015,
            HECI_STATUS_BUFFER_NOT_EMPTY = 0x02016,
        };

        /// <summary>
        /// The value fills the lowest two bits of the code built by CTL_CODE.
        /// </summary>
        enum METHOD
        {
            BUFFERED = 0,
            IN_DIRECT = 1,
            OUT_DIRECT = 2,
            NEITHER = 3
        }

        /// <summary>
        /// Combined flags fill bits 14 and 15 of the code built by CTL_CODE; SPECIAL_ACCESS has the
        /// same value as ANY_ACCESS.
        /// </summary>
        enum FILE_ACCESS
        {
            ANY_ACCESS = 0,
            SPECIAL_ACCESS = (ANY_ACCESS),
            FILE_READ_ACCESS = 0x0001, // file & pipe
            FILE_WRITE_ACCESS = 0x0002 // file & pipe
        }

        /// <summary>
        /// Packs the device type from bit 16 up, access into bits 14-15, function into bits 2-13,
        /// and method into bits 0-1. Example: (0x8000, 0x800, BUFFERED, read|write) gives
        /// 0x80000000 | 0xC000 | 0x2000 | 0 = 0x8000E000, which is negative as an int; shifts do
        /// not check overflow. Function 0x801 gives 0x8000E004.
        /// </summary>
        int CTL_CODE(int DeviceType, int Function, METHOD Method, FILE_ACCESS Access)
        {
            return (((DeviceType) << 16) | (((int)Access) << 14) | ((Function) << 2) | ((int)Method));
        }

        /// <summary>
        /// Returns the major-plus-tenths value set by a constructor. It stays 0 when no version was
        /// derived.
        /// </summary>
        public decimal GetVersion()
        {
            return this.VersionCache;
        }

        /// <summary>
        /// Connect fills these from the driver's 5-byte version reply: one byte each for major,
        /// minor and hotfix, then a 2-byte build. The hostname constructor sets major and minor
        /// from the "AMT" version string instead.
        /// </summary>
        public byte major = 0;
        public byte minor = 0;
        public byte hotfix = 0;
        public ushort build = 0;
        /// <summary>
        /// Comes from the client-connect reply in Connect and sizes the buffer in ReceiveMessage;
        /// it stays 0 until a Connect succeeds.
        /// </summary>
        public int maxMessageLength = 0;
        public byte protocolVersion = 0;
        /// <summary>
        /// IclsHeci also locks this object around its calls into ExecuteCommand. That works because
        /// Monitor locks are re-entrant on the same thread.
        /// </summary>
        public readonly object MasterLock = new object();

        public enum IntelPlatform
        {
            Unknown = 0,
            IntelAMT = 1,
            IntelConsumer = 2
        }

        /// <summary>
        /// Success is another name for Connected, since both are 0. NoDriver and NeedAdmin come
        /// from the Connect result codes 0x10 and 0x11.
        /// </summary>
        public enum HeciStatus
        {
            Disconnected = -1,
            Connected = 0,
            Success = Connected,
            NoDriver = 1,
            NeedAdmin = 2
        }

        public MeCoreVersions Versions = null;

        public HeciStatus Status = HeciStatus.Disconnected;

        public HeciMeInfo MeInfo = null;
        /// <summary>
        /// The local constructor creates at most one of these helpers, chosen by the interface
        /// name.
        /// </summary>
        public FwuInfo FwuInfo = null;
        public MkhiHeci MkhiHeci = null;
        public IclsHeci IclsHeci = null;

        public AmthiClientConnection ClientConnect = null;
        /// <summary>
        /// When BridgeHostname is null, the local driver path is used; any other value sends
        /// ExecuteCommand over TCP to this host and port.
        /// </summary>
        private readonly ushort BridgePort = 10000;
        private readonly string BridgeHostname = null;

        public IntelPlatform Platform;
        private string _curHeciInterface = "AMTHI";

        /// <summary>
        /// Holds major plus minor divided by 10, for example 11.8. It is readonly, so only
        /// constructors assign it, through the TryParse out arguments.
        /// </summary>
        private readonly decimal VersionCache;

        /// <summary>
        /// Reads the payload length from bytes 8-11 in machine byte order and adds the 12-byte
        /// header. For example, 32 at offset 8 gives 44. A buffer under 12 bytes gives 0.
        /// </summary>
        public static int GetHeciResponseMessageLength(byte[] buf)
        {
            if (buf.Length < 12) return 0;
            return BitConverter.ToInt32(buf, 8) + 12;
        }
        /// <summary>
        /// Same calculation as the response form, applied to a request buffer.
        /// </summary>
        public static int GetHeciRequestMessageLength(byte[] buf)
        {
            if (buf.Length < 12) return 0;
            return BitConverter.ToInt32(buf, 8) + 12;
        }

        /// <summary>
        /// Builds a remote wrapper with no driver connection. HeciMeInfo then queries through
        /// ExecuteCommand, which takes the TCP path because BridgeHostname is set. A null
        /// provisioning mode drops MeInfo and marks the platform as consumer.
        /// </summary>
        public HeciWrapper(string hostname, ushort port)
        {
            /* For remote managment of PC */
            this.BridgeHostname = hostname;
            this.BridgePort = port;
            this.MeInfo = new HeciMeInfo(this);

            if (MeInfo != null)
            {
                Platform = IntelPlatform.IntelAMT;
                Versions = MeInfo.GetVersions();
                if (MeInfo.GetProvisioningMode() == null)
                {
                    MeInfo = null;
                    Platform = IntelPlatform.IntelConsumer;
                }
                if (Versions != null && Versions.Versions.ContainsKey("AMT"))
                {
                    // Expects at least two dot-separated parts, and TryParse leaves 0 for a part
                    // that is not a number. Example: "11.8.55" gives VersionCache 11 + 8/10 =
                    // 11.8, major 11 and minor 8.
                    string[] versions = ((string)Versions.Versions["AMT"]).Split('.');
                    decimal.TryParse(versions[0], out VersionCache);
                    decimal minor;
                    decimal.TryParse(versions[1], out minor);
                    minor = minor / 10;
                    VersionCache += minor;

                    byte.TryParse(versions[0], out major);
                    byte.TryParse(versions[1], out this.minor);
                }
            }
        }

        /// <summary>
        /// Starts true and is cleared by the first Disconnect, so HECI_Deinit runs at most once per
        /// instance; Connect does not set it again.
        /// </summary>
        private bool supported = true;

        /// <summary>
        /// Connects through the driver; on result 0 it marks Connected and creates the helper
        /// matching the name, and an unrecognised name creates none. ClientConnect is created only
        /// when the driver's major version is 4 or higher. A nonzero result other than 0x10 or 0x11
        /// leaves Status as Disconnected.
        /// </summary>
        public HeciWrapper(string InterfaceToHeci = "AMTHI")
        {
            _curHeciInterface = InterfaceToHeci;

            int result = Connect(InterfaceToHeci);

            if (result == 0)
            {
                this.Status = HeciStatus.Connected;
                if (InterfaceToHeci == "AMTHI")
                {
                    this.MeInfo = new HeciMeInfo(this);
                    if (this.major >= 4)
                    {
                        ClientConnect = new AmthiClientConnection(this);
                    }
                }
                else if (InterfaceToHeci == "FWU")
                {
                    this.FwuInfo = new FwuInfo(this);
                }
                else if (InterfaceToHeci == "MKHI" || InterfaceToHeci == "MKHI_FIX")
                {
                    this.MkhiHeci = new MkhiHeci(this);
                }
                else if (InterfaceToHeci == "ICLS")
                {
                    this.IclsHeci = new IclsHeci(this);
                }
            }
            else
            {
                if (result == 0x0010)
                {
                    this.Status = HeciStatus.NoDriver;
                }
                if (result == 0x0011)
                {
                    this.Status = HeciStatus.NeedAdmin;
                }
            }


            // MeInfo is set only on the AMTHI path. A null provisioning mode means a consumer
            // platform, so the client is reset: disconnect, a 50 ms pause, connect again, and
            // MeInfo is dropped.
            if (MeInfo != null)
            {
                Platform = IntelPlatform.IntelAMT;
                Versions = MeInfo.GetVersions();
                if (MeInfo.GetProvisioningMode() == null)
                {
                    Disconnect();
                    Thread.Sleep(50);
                    Connect(InterfaceToHeci);
                    MeInfo = null;
                    Platform = IntelPlatform.IntelConsumer;
                }
                if (Versions != null && Versions.Versions.ContainsKey("AMT"))
                {
                    string[] versions = ((string)Versions.Versions["AMT"]).Split('.');
                    decimal.TryParse(versions[0], out VersionCache);
                    decimal minor;
                    decimal.TryParse(versions[1], out minor);
                    minor = minor / 10;
                    VersionCache += minor;
                }
                else
                {
                    // Fallback with no "AMT" version: it parses major and then adds
                    // minor/10. Example: major 11, minor 8 gives 11 + 0.8 = 11.8.
                    decimal.TryParse(String.Format("{0}", this.major), out VersionCache);
                    decimal minor = this.major;
                    // The m suffix makes the division decimal; with an integer 10 a minor of 8
                    // would truncate to 0.
                    minor = this.minor / 10m;
                    VersionCache += minor;
                }
            }
        }

        /// <summary>
        /// Releases the driver through Disconnect; a second call does nothing because the supported
        /// flag is already cleared.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }

        #region Driver methods

        /// <summary>
        /// Runs under MasterLock. It initializes the driver with a fixed interface GUID and reads
        /// the 5-byte driver version with control function 0x800. It then connects the chosen
        /// client with function 0x801, whose 5-byte reply is a 4-byte maximum message length and a
        /// 1-byte protocol version. It returns 0 on success, otherwise the failing call's return
        /// value.
        /// </summary>
        private int Connect(string interfaceToHeci)
        {
            Guid guid = new Guid("{E2D1FF34-3458-49A9-88DA-8E6915CE9BE5}");

            lock (MasterLock)
            {
                int ret = HeciWrapperGen.HECI_Init(guid.ToByteArray());
                if (ret != 0) return ret;

                // Get version
                IntPtr version = Marshal.AllocHGlobal(5);
                ret = HeciWrapperGen.HECI_doIoctl(CTL_CODE(0x8000, 0x800, METHOD.BUFFERED, FILE_ACCESS.FILE_READ_ACCESS | FILE_ACCESS.FILE_WRITE_ACCESS), IntPtr.Zero, 0, version, 5);
                // The control call returns the number of bytes written, so anything other than 5
                // is treated as failure, and the unmanaged buffer is freed before returning.
                if (ret != 5)
                {
                    Marshal.FreeHGlobal(version);
                    return ret;
                }
                this.major = Marshal.ReadByte(version, 0);
                this.minor = Marshal.ReadByte(version, 1);
                this.hotfix = Marshal.ReadByte(version, 2);
                // The 2-byte build sits at offset 3; the cast to ushort keeps the raw 16 bits.
                this.build = (ushort)Marshal.ReadInt16(version, 3);

                byte[] guidBytes;

                if (interfaceToHeci.Equals("FWU"))
                {
                    guidBytes = FWU.ToByteArray();
                }
                else if (interfaceToHeci.Equals("MKHI"))
                {
                    guidBytes = MKHI.ToByteArray();
                }
                else if (interfaceToHeci.Equals("MKHI_FIX"))
                {
                    guidBytes = MKHI_FIX.ToByteArray();
                }
                else if (interfaceToHeci.Equals("ICLS"))
                {
                    guidBytes = ICLS.ToByteArray();
                }
                else
                {
                    // Any name not matched above, including "AMTHI", selects the AMTHI client.
                    guidBytes = AMTHI.ToByteArray();
                }

                IntPtr guidPtr = Marshal.AllocHGlobal(guidBytes.Length);
                Marshal.Copy(guidBytes, 0, guidPtr, guidBytes.Length);
                // The version buffer is reused for the 5-byte client-connect reply.
                ret = HeciWrapperGen.HECI_doIoctl(CTL_CODE(0x8000, 0x801, METHOD.BUFFERED, FILE_ACCESS.FILE_READ_ACCESS | FILE_ACCESS.FILE_WRITE_ACCESS), guidPtr, guidBytes.Length, version, 5);
                if (ret != 5)
                {
                    Marshal.FreeHGlobal(version);
                    Marshal.FreeHGlobal(guidPtr);
                    return ret;
                }
                maxMessageLength = Marshal.ReadInt32(version, 0);
                protocolVersion = Marshal.ReadByte(version, 4);
                Marshal.FreeHGlobal(version);
                Marshal.FreeHGlobal(guidPtr);
                return 0;
            }
        }

        private void Disconnect()
        {
            lock (this.MasterLock)
            {
                if (this.supported)
                {
                    HeciWrapperGen.HECI_Deinit();
                    this.supported = false;
                }
            }
        }

        /// <summary>
        /// Copies the managed bytes to unmanaged memory for the native send, then frees the memory.
        /// The native return value is passed back unchanged, and ExecuteCommand treats 0 or less as
        /// failure.
        /// </summary>
        public int SendHeciMessage(byte[] buffer, int timeout)
        {
            IntPtr bufferPtr = Marshal.AllocHGlobal(buffer.Length);
            Marshal.Copy(buffer, 0, bufferPtr, buffer.Length);
            int ret = HeciWrapperGen.HECI_SendMessage(bufferPtr, buffer.Length, timeout);
            Marshal.FreeHGlobal(bufferPtr);
            return ret;
        }

        /// <summary>
        /// Receives into a buffer of maxMessageLength bytes and returns an array trimmed to the
        /// bytes actually received. A result of 0 or less returns null.
        /// </summary>
        public byte[] ReceiveMessage(int timeout)
        {
            IntPtr msgPtr = Marshal.AllocHGlobal(this.maxMessageLength);
            int bytesReceived = HeciWrapperGen.HECI_ReceiveMessage(msgPtr, maxMessageLength, timeout);
            if (bytesReceived <= 0)
            {
                Marshal.FreeHGlobal(msgPtr);
                return null;
            }
            byte[] response = new byte[bytesReceived];
            Marshal.Copy(msgPtr, response, 0, bytesReceived);
            Marshal.FreeHGlobal(msgPtr);
            return response;
        }

        #endregion

        #region High-level AMTHI methods

        /// <summary>
        /// Runs under MasterLock. With a bridge host it delegates to TCP; otherwise it sends with a
        /// 4-second timeout and waits 4 seconds for the reply. ReceiveBufLng is used only on the
        /// TCP path.
        /// </summary>
        public byte[] ExecuteCommand(byte[] Buf, uint ReceiveBufLng)
        {
            lock (MasterLock)
            {
                if (this.BridgeHostname != null)
                {
                    return this.ExecuteCommandTCP(Buf, ReceiveBufLng);
                }
                else
                {
                    int ret = SendHeciMessage(Buf, 4000);
                    if (ret <= 0)
                    {
                        // After a failed send the driver is released and the same interface
                        // reconnected, so the next call can succeed. This call still returns null,
                        // and the caller must retry.
                        this.Dispose();
                        Thread.Sleep(50);
                        this.Connect(_curHeciInterface);
                        return null;
                    }

                    return ReceiveMessage(4000);
                }
            }
        }

        /// <summary>
        /// Opens a new TCP connection for each command, sends the whole request, then fills
        /// receiveBuf with a 5-second receive timeout. Once 16 bytes have arrived, the header
        /// length decides when to stop. Example: ReceiveBufLng 2000 and a length field of 32 give
        /// an expected 44, so a 44-byte array is returned once 44 bytes are in.
        /// </summary>
        private byte[] ExecuteCommandTCP(byte[] Buf, uint ReceiveBufLng)
        {
            byte[] receiveBuf = new byte[ReceiveBufLng];
            TcpClient client = new TcpClient();

            try
            {
                client.Connect(this.BridgeHostname, this.BridgePort);
            }
            catch (SocketException)
            {
                // A failed connect returns null, the same result as receiving nothing.
                return null;
            }

            client.Client.ReceiveTimeout = 5000;
            client.Client.Send(Buf, Buf.Length, SocketFlags.None);

            int bytesReceivedCurrently = -1;
            int bytesReceivedTotal = 0;
            do
            {
                try
                {
                    // Reset before each receive so that a timeout or other exception leaves -1,
                    // which ends the loop.
                    bytesReceivedCurrently = -1;
                    bytesReceivedCurrently = client.Client.Receive(receiveBuf, bytesReceivedTotal, (int)ReceiveBufLng - bytesReceivedTotal, SocketFlags.None);
                    bytesReceivedTotal += bytesReceivedCurrently;
                }
                catch (Exception)
                {
                }
                if (bytesReceivedTotal >= 16)
                {
                    int expectedLength = GetHeciResponseMessageLength(receiveBuf);
                    if (bytesReceivedTotal >= expectedLength)
                    {
                        int RcvBufLen = expectedLength;
                        // If the buffer is already exactly the expected size, it is returned
                        // without a copy.
                        if (receiveBuf.Length == RcvBufLen)
                        {
                            break;
                        }
                        byte[] outBuf = new byte[RcvBufLen];
                        System.Array.Copy(receiveBuf, outBuf, RcvBufLen);
                        receiveBuf = outBuf;
                        break;
                    }
                }

            } while (bytesReceivedCurrently > 0 && bytesReceivedTotal < ReceiveBufLng);

            client.Close();

            // With no bytes received this returns null. Otherwise it returns the buffer, which is
            // still ReceiveBufLng long when the loop ended before the expected length was reached.
            if (bytesReceivedTotal == 0) return null;

            return receiveBuf;
        }

        #endregion
    }
}
