/*
 * Pins the byte layout that ClientHead.ToBytes writes and checks that ClientHead.Get parses it
 * back, including a header with no body and a buffer too short for the header.
 */
using System.IO;
using ralberex.Msg;
using Xunit;

namespace Tests
{
    public class ClientHeadTests
    {
        [Fact]
        public void ToBytesLaysOutTheBigEndianHeaderAndGetReadsItBack()
        {
            // A zoneId of -2 checks that a negative value survives as two's complement, FF FF FF
            // FE.
            ClientHead head = new ClientHead
            {
                cmdId = (uint)DirCmd.DIR_CS_ENTER_ZONE,
                zoneId = -2,
                format = ClientHeadFormatType.String,
                serial = 0x01020304,
                MessageId = 0xA0B0C0D0,
                body = new byte[] { 7, 8, 9 }
            };

            byte[] bytes = head.ToBytes();

            // Fields in order: bodyLen 4 bytes, cmdId 4, zoneId 4, format 2, serial 4, MessageId 4
            // and magic 2, then the body; that makes 24 header bytes.
            Assert.Equal(new byte[]
            {
                0, 0, 0, 3,
                0x08, 0, 0, 0x03,
                0xFF, 0xFF, 0xFF, 0xFE,
                0, 1,
                1, 2, 3, 4,
                0xA0, 0xB0, 0xC0, 0xD0,
                0xAB, 0xAB,
                7, 8, 9
            }, bytes);
            ClientHead read = ClientHead.Get(bytes);
            Assert.Equal(3u, read.bodyLen);
            Assert.Equal(head.cmdId, read.cmdId);
            Assert.Equal(-2, read.zoneId);
            Assert.Equal(ClientHeadFormatType.String, read.format);
            Assert.Equal(head.serial, read.serial);
            Assert.Equal(head.MessageId, read.MessageId);
            // magic is never set on head, yet it reads back as 0xABAB from the bytes that ToBytes
            // wrote.
            Assert.Equal((ushort)0xABAB, read.magic);
            Assert.Equal(head.body, read.body);
        }

        [Fact]
        public void NullBodyGivesTheHeaderAloneAndShortBuffersThrow()
        {
            byte[] bytes = new ClientHead().ToBytes();

            // The header alone is 24 bytes, so a 23-byte buffer is one short and Get throws
            // EndOfStreamException.
            Assert.Equal(24, bytes.Length);
            ClientHead read = ClientHead.Get(bytes);
            Assert.Equal(0u, read.bodyLen);
            Assert.Null(read.body);
            Assert.Throws<EndOfStreamException>(() => ClientHead.Get(new byte[23]));
        }
    }
}
