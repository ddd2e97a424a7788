using System.Collections.Generic;
using System.IO;

namespace DiscoveryTool
{
    public static class Utils
    {
        private static readonly Stack<BinaryWriter> writers = new Stack<BinaryWriter>();

        /// <summary>
        /// An empty writer over a memory stream, reused from the ones handed back.
        /// </summary>
        public static BinaryWriter GetBinaryWriter()
        {
            lock (writers)
            {
                return writers.Count > 0 ? writers.Pop() : new BinaryWriter(new MemoryStream());
            }
        }

        /// <summary>
        /// Empties the writer and keeps it for the next GetBinaryWriter.
        /// </summary>
        public static void RecycleBinaryWriter(BinaryWriter writer)
        {
            writer.Flush();
            writer.BaseStream.SetLength(0);
            lock (writers)
            {
                writers.Push(writer);
            }
        }
    }
}
