using System;
using System.IO;
using System.Linq;
using System.Text;

namespace DiscoveryTool.DataAccess.MeData
{
    /// <summary>
    /// Queries of the AMTHI client. A request is the 12-byte AMTHI header that
    /// HeciWrapper.GetHeciRequestMessageLength reads (version 1.1, two reserved bytes, the command,
    /// the payload length). A reply repeats the header, and its payload starts with a status word,
    /// 0 for success.
    /// </summary>
    public class HeciMeInfo
    {
        private const uint GET_CODE_VERSIONS = 1;
        private const uint GET_PROVISIONING_MODE = 2;

        public HeciWrapper Parent { get; private set; }

        public HeciMeInfo(HeciWrapper parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// The code versions: a count, then each name and value as a 16-bit length and ASCII text.
        /// Null when the client does not answer.
        /// </summary>
        public MeCoreVersions GetVersions()
        {
            byte[] payload = Query(GET_CODE_VERSIONS);
            if (payload == null)
                return null;

            MeCoreVersions versions = new MeCoreVersions();
            BinaryReader reader = new BinaryReader(new MemoryStream(payload));
            for (uint count = reader.ReadUInt32(); count > 0; count--)
            {
                string name = Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadUInt16()));
                versions.Versions[name] = Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadUInt16()));
            }
            return versions;
        }

        /// <summary>
        /// The provisioning mode, or null when the client does not answer (a consumer platform).
        /// </summary>
        public uint? GetProvisioningMode()
        {
            byte[] payload = Query(GET_PROVISIONING_MODE);
            return payload != null && payload.Length >= 4 ? BitConverter.ToUInt32(payload, 0) : (uint?)null;
        }

        /// <summary>
        /// The reply's payload after the status word, or null on no reply or a failed status.
        /// </summary>
        private byte[] Query(uint command)
        {
            BinaryWriter writer = Utils.GetBinaryWriter();
            writer.Write(new byte[] { 1, 1, 0, 0 });
            writer.Write(command);
            writer.Write(0u);
            byte[] request = ((MemoryStream)writer.BaseStream).ToArray();
            Utils.RecycleBinaryWriter(writer);

            byte[] reply = Parent.ExecuteCommand(request, 4096);
            if (reply == null || reply.Length < 16 || BitConverter.ToUInt32(reply, 12) != 0)
                return null;
            return reply.Skip(16).ToArray();
        }
    }
}
