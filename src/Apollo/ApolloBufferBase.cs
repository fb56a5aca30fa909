using System;

namespace Apollo
{
    /// <summary>
    /// A value that is written to and read from the byte buffers exchanged with the native
    /// library, in the layout of ApolloBufferWriter.
    /// </summary>
    public abstract class ApolloBufferBase
    {
        public abstract void WriteTo(ApolloBufferWriter writer);

        public abstract void ReadFrom(ApolloBufferReader reader);

        /// <summary>
        /// Returns false, with data null, where WriteTo throws.
        /// </summary>
        public bool Encode(out byte[] data)
        {
            data = null;
            try
            {
                ApolloBufferWriter writer = new ApolloBufferWriter();
                WriteTo(writer);
                data = writer.ToArray();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false for null data, or for data that ReadFrom cannot read, such as a buffer
        /// that ends too early.
        /// </summary>
        public bool Decode(byte[] data)
        {
            if (data == null)
            {
                return false;
            }
            try
            {
                ReadFrom(new ApolloBufferReader(data));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
