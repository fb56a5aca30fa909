using System;
using System.IO;
using System.Net;
using System.Text;

namespace Apollo
{
    /// <summary>
    /// Writes big-endian values, as ClientHead does: an int is 4 bytes, a long 8, and a string a
    /// 4-byte byte count followed by its UTF-8 bytes. A null string is written as an empty one.
    /// </summary>
    public class ApolloBufferWriter
    {
        private MemoryStream stream = new MemoryStream();

        public void Write(int value)
        {
            byte[] bytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(long value)
        {
            byte[] bytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
            Write(bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Everything written so far.
        /// </summary>
        public byte[] ToArray()
        {
            return stream.ToArray();
        }
    }
}
