/*
 * Checks that InitializeInfo encodes to ApolloBufferWriter's big-endian layout, decodes back, and
 * fails to decode null or cut-short data.
 */
using System;
using Apollo;
using Xunit;

namespace Tests
{
    public class BufferTests
    {
        [Fact]
        public void InitializeInfoRoundTripsAndACutShortBufferFailsToDecode()
        {
            byte[] data;
            Assert.True(new InitializeInfo(0x0102030405, "k\u00e9").Encode(out data));
            // GameId takes 8 bytes, then comes the byte count 3 and the key's UTF-8 bytes, where é
            // takes two.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 1, 2, 3, 4, 5, 0, 0, 0, 3, (byte)'k', 0xC3, 0xA9 }, data);

            InitializeInfo read = new InitializeInfo(0, null);
            Assert.True(read.Decode(data));
            Assert.Equal(0x0102030405, read.GameId);
            Assert.Equal("k\u00e9", read.GameKey);
            Assert.Equal("", read.PluginName);

            // Dropping the last byte leaves the key one byte short, so the reader throws and
            // Decode returns false.
            byte[] cut = new byte[data.Length - 1];
            Array.Copy(data, cut, cut.Length);
            Assert.False(new InitializeInfo(0, null).Decode(cut));
            Assert.False(new InitializeInfo(0, null).Decode(null));
        }
    }
}
