using System;
using System.IO;
using System.Net;
using System.Text;

namespace Apollo
{
    /// <summary>
    /// Reads what ApolloBufferWriter wrote. Reading past the end of the data throws
    /// EndOfStreamException.
    /// </summary>
    public class ApolloBufferReader
    {
        private byte[] data;
        private int position;

        public ApolloBufferReader(byte[] data)
        {
            this.data = data;
        }

        public void Read(ref int value)
        {
            value = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(Take(4), 0));
        }

        public void Read(ref long value)
        {
            value = IPAddress.NetworkToHostOrder(BitConverter.ToInt64(Take(8), 0));
        }

        public void Read(ref string value)
        {
            int length = 0;
            Read(ref length);
            value = Encoding.UTF8.GetString(Take(length));
        }

        /// <summary>
        /// The next count bytes; a negative count, or one past the end, throws.
        /// </summary>
        private byte[] Take(int count)
        {
            if (count < 0 || count > data.Length - position)
            {
                throw new EndOfStreamException();
            }
            byte[] bytes = new byte[count];
            Array.Copy(data, position, bytes, 0, count);
            position += count;
            return bytes;
        }
    }
}
