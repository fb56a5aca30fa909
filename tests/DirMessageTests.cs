/*
 * Round-trips Dir protobuf messages through a ClientHead frame and checks which fields
 * protobuf-net writes. Frame serializes a message as the body of a ClientHead tagged with a
 * DirCmd. Unframe parses the header, asserts the expected cmdId and deserializes the body as the
 * given type. Both round-trip tests go through this pair, and a third test serializes bare
 * messages to compare how required and optional fields are written.
 */
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using ralberex.Msg;
using Xunit;

namespace Tests
{
    public class DirMessageTests
    {
        /// <summary>
        /// T must be a type protobuf-net can serialize; nothing here checks that cmd fits the type.
        /// </summary>
        private static byte[] Frame<T>(DirCmd cmd, T message)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Serializer.Serialize(ms, message);
                return new ClientHead { cmdId = (uint)cmd, body = ms.ToArray() }.ToBytes();
            }
        }

        /// <summary>
        /// cmdId is checked before the body is read, so a frame for the wrong command fails here
        /// and not as a confusing protobuf error.
        /// </summary>
        private static T Unframe<T>(byte[] bytes, DirCmd cmd)
        {
            ClientHead head = ClientHead.Get(bytes);
            Assert.Equal((uint)cmd, head.cmdId);
            // Only head.body goes to protobuf, because the header bytes are not part of the
            // message.
            return Serializer.Deserialize<T>(new MemoryStream(head.body));
        }

        [Fact]
        public void GetInfoReqReadsBackInsideAClientHead()
        {
            DirCSGetInfoReq req = new DirCSGetInfoReq { zone_type = RegZoneType.E_REG_ZONE_TYPE_INVALID, client_version = 1001 };

            DirCSGetInfoReq read = Unframe<DirCSGetInfoReq>(Frame(DirCmd.DIR_CS_GET_INFO, req), DirCmd.DIR_CS_GET_INFO);

            Assert.Equal(RegZoneType.E_REG_ZONE_TYPE_INVALID, read.zone_type);
            Assert.Equal(1001u, read.client_version);
        }

        [Fact]
        public void GetListRespWithZonesReadsBackWhole()
        {
            // The two zones set different fields, so list items with both set and unset fields
            // must read back.
            DirCSGetListResp resp = new DirCSGetListResp
            {
                ret_info = new RetInfo { ret_code = -5, ret_msg = "busy" },
                list_begin = 10,
                zone_num = 2,
                zone_info = new List<DirZoneInfo>
                {
                    new DirZoneInfo { zone_id = 1, zone_status = ZoneStatus.DIR_ZONE_FULL, zone_name = "east", recommend_type = ZoneRecommendType.DIR_ZONE_RECOMMEND_TYPE_REAL },
                    new DirZoneInfo { zone_id = 2, show_tips = ZoneShowTips.DIR_ZONE_SHOW_NEW, last_login_time = 99, role_max_lvl = 60, job = 3 }
                },
                is_ios_tishen = true
            };

            DirCSGetListResp read = Unframe<DirCSGetListResp>(Frame(DirCmd.DIR_CS_GET_LIST, resp), DirCmd.DIR_CS_GET_LIST);

            Assert.Equal(-5, read.ret_info.ret_code);
            Assert.Equal("busy", read.ret_info.ret_msg);
            Assert.Equal(10, read.list_begin);
            Assert.Equal(2, read.zone_num);
            Assert.True(read.is_ios_tishen);
            Assert.Equal(2, read.zone_info.Count);
            Assert.Equal(ZoneStatus.DIR_ZONE_FULL, read.zone_info[0].zone_status);
            Assert.Equal("east", read.zone_info[0].zone_name);
            Assert.Equal(ZoneRecommendType.DIR_ZONE_RECOMMEND_TYPE_REAL, read.zone_info[0].recommend_type);
            Assert.Equal(ZoneShowTips.DIR_ZONE_SHOW_NEW, read.zone_info[1].show_tips);
            // The second zone's three uint fields are compared together as one array.
            Assert.Equal(new uint[] { 99, 60, 3 }, new[] { read.zone_info[1].last_login_time, read.zone_info[1].role_max_lvl, read.zone_info[1].job });
        }

        [Fact]
        public void RequiredFieldsAreWrittenAtDefaultsAndOptionalOnesAreNot()
        {
            using (MemoryStream required = new MemoryStream())
            using (MemoryStream optional = new MemoryStream())
            {
                // A default DirCSEnterZoneReq is expected to write all three of its fields even at
                // their defaults.
                Serializer.Serialize(required, new DirCSEnterZoneReq());
                Serializer.Serialize(optional, new DirCSEnterZoneResp());

                // Each of the three fields: its tag byte, then a one-byte varint 0.
                Assert.Equal(new byte[] { 0x08, 0, 0x10, 0, 0x18, 0 }, required.ToArray());
                // A default DirCSEnterZoneResp writes none of its fields, so the serialized form
                // is empty.
                Assert.Empty(optional.ToArray());
            }
        }
    }
}
