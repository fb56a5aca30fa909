/*
 * Frames client socket messages and defines the protobuf contracts for GetInfo, GetList and
 * EnterZone request and response pairs. ClientHead.ToBytes writes a 24-byte big-endian header
 * followed by the raw body, and ClientHead.Get parses that same layout back, so field order and
 * widths must change together in both methods. The Dir* classes are protobuf-net contracts whose
 * tag numbers fix their wire encoding, so renumbering a member changes the bytes exchanged.
 */
using System;
using System.IO;
using System.Net;
using ProtoBuf;
using System.Collections.Generic;

namespace ralberex.Msg
{
    public class ClientHead
    {
        /// <summary>
        /// Travels as a 16-bit big-endian value; Get replaces this default with whatever the buffer
        /// holds.
        /// </summary>
        public ushort magic = 0xABAB;
        /// <summary>
        /// Set only by Get; ToBytes ignores it and writes the length of body instead.
        /// </summary>
        public uint bodyLen;
        public uint cmdId;
        public Int32 zoneId;
        /// <summary>
        /// Written and read as Int16, so enum values must fit in 16 bits to survive a round trip.
        /// </summary>
        public ClientHeadFormatType format;
        public UInt32 serial;
        public uint MessageId;
        public byte[] body;

        public byte[] ToBytes()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    // The length prefix comes from body itself, 0 when body is null;
                    // HostToNetworkOrder makes each field big-endian, so a 5-byte body is prefixed
                    // with 00 00 00 05.
                    bw.Write(IPAddress.HostToNetworkOrder(body == null ? 0 : body.Length));
                    bw.Write(IPAddress.HostToNetworkOrder((Int32)cmdId));
                    bw.Write(IPAddress.HostToNetworkOrder(zoneId));
                    bw.Write(IPAddress.HostToNetworkOrder((Int16)format));
                    bw.Write(IPAddress.HostToNetworkOrder((Int32)serial));
                    bw.Write(IPAddress.HostToNetworkOrder((Int32)MessageId));
                    // In an unchecked context 0xABAB cast to Int16 is negative but still emits
                    // bytes AB AB; the header ends here at 4+4+4+2+4+4+2 = 24 bytes.
                    bw.Write(IPAddress.HostToNetworkOrder((Int16)magic));

                    if (body != null)
                    {
                        bw.Write(body);
                    }
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// A buffer shorter than the 24-byte header makes BinaryReader throw EndOfStreamException.
        /// </summary>
        public static ClientHead Get(byte[] buff)
        {
            using (MemoryStream ms = new MemoryStream(buff))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    ClientHead head = new ClientHead();
                    // HostToNetworkOrder swaps bytes the same way NetworkToHostOrder does, so it
                    // turns the big-endian fields back into host order.
                    head.bodyLen = (uint)IPAddress.HostToNetworkOrder(br.ReadInt32());
                    head.cmdId = (uint)IPAddress.HostToNetworkOrder(br.ReadInt32());
                    head.zoneId = IPAddress.HostToNetworkOrder(br.ReadInt32());
                    head.format = (ClientHeadFormatType)IPAddress.HostToNetworkOrder(br.ReadInt16());
                    head.serial = (uint)IPAddress.HostToNetworkOrder(br.ReadInt32());
                    head.MessageId = (uint)IPAddress.HostToNetworkOrder(br.ReadInt32());
                    head.magic = (ushort)IPAddress.HostToNetworkOrder(br.ReadInt16());
                    // With a zero length, body stays null, matching what ToBytes writes for a null
                    // body.
                    if (head.bodyLen > 0)
                    {
                        // ReadBytes returns fewer bytes without throwing if buff ends early, so
                        // body can be shorter than bodyLen.
                        head.body = br.ReadBytes((int)head.bodyLen);
                    }
                    return head;
                }
            }
        }
    }

    /// <summary>
    /// Request members are IsRequired, so protobuf-net writes them even when they hold defaults
    /// such as 0.
    /// </summary>
    [ProtoContract]
    public class DirCSGetInfoReq
    {
        [ProtoMember(1, IsRequired = true)]
        public RegZoneType zone_type;
        [ProtoMember(2, IsRequired = true)]
        public uint client_version;
    }

    [ProtoContract]
    public class DirZoneInfo
    {
        /// <summary>
        /// Response members are optional; protobuf-net omits default values, so a missing field
        /// reads back as its default.
        /// </summary>
        [ProtoMember(1, IsRequired = false)]
        public int zone_id;
        [ProtoMember(2, IsRequired = false)]
        public ZoneStatus zone_status;
        [ProtoMember(3, IsRequired = false)]
        public ZoneShowTips show_tips;
        [ProtoMember(4, IsRequired = false)]
        public string zone_name;
        [ProtoMember(5, IsRequired = false)]
        public uint last_login_time;
        [ProtoMember(6, IsRequired = false)]
        public uint role_max_lvl;
        [ProtoMember(7, IsRequired = false)]
        public uint job;
        [ProtoMember(8, IsRequired = false)]
        public ZoneRecommendType recommend_type;
    }

    [ProtoContract]
    public class RetInfo
    {
        [ProtoMember(1, IsRequired = false)]
        public int ret_code;
        [ProtoMember(2, IsRequired = false)]
        public string ret_msg;

    }

    [ProtoContract]
    public class DirCSGetInfoResp
    {
        [ProtoMember(1, IsRequired = false)]
        public RetInfo ret_info;
        [ProtoMember(2, IsRequired = false)]
        public int total_zone_num;
        [ProtoMember(3, IsRequired = false)]
        public DirZoneInfo zone_info;
        [ProtoMember(4, IsRequired = false)]
        public bool is_ios_tishen;
        /// <summary>
        /// Repeated fields; with no elements sent, the list can be null after deserialization.
        /// </summary>
        [ProtoMember(5, IsRequired = false)]
        public List<DirZoneInfo> reg_zones;
        [ProtoMember(6, IsRequired = false)]
        public List<DirZoneInfo> gray_zones;
        [ProtoMember(7, IsRequired = false)]
        public bool is_white_list;
        [ProtoMember(8, IsRequired = false)]
        public uint cdn_version;

    }

    [ProtoContract]
    public class DirCSGetListReq
    {
        [ProtoMember(1, IsRequired = true)]
        public int list_begin;
        [ProtoMember(2, IsRequired = true)]
        public int zone_num;
        [ProtoMember(3, IsRequired = true)]
        public uint client_version;
    }

    [ProtoContract]
    public class DirCSGetListResp
    {
        [ProtoMember(1, IsRequired = false)]
        public RetInfo ret_info;
        [ProtoMember(2, IsRequired = false)]
        public int list_begin;
        [ProtoMember(3, IsRequired = false)]
        public int zone_num;
        [ProtoMember(4, IsRequired = false)]
        public List<DirZoneInfo> zone_info;
        [ProtoMember(5, IsRequired = false)]
        public List<DirZoneInfo> reg_zones;
        [ProtoMember(6, IsRequired = false)]
        public bool is_ios_tishen;
    }

    [ProtoContract]
    public class DirCSEnterZoneReq
    {
        [ProtoMember(1, IsRequired = true)]
        public int zone_id;
        [ProtoMember(2, IsRequired = true)]
        public uint client_res_version;
        [ProtoMember(3, IsRequired = true)]
        public uint client_version;
    }

    [ProtoContract]
    public class DirPhysicalZoneAddr
    {
        [ProtoMember(1, IsRequired = false)]
        public string ip;
        [ProtoMember(2, IsRequired = false)]
        public int port;
    }

    [ProtoContract]
    public class DirCSEnterZoneResp
    {
        [ProtoMember(1, IsRequired = false)]
        public RetInfo ret_info;
        /// <summary>
        /// Unlike the other responses, zone_info here is an address pair (ip, port) rather than a
        /// DirZoneInfo.
        /// </summary>
        [ProtoMember(2, IsRequired = false)]
        public DirPhysicalZoneAddr zone_info;
        [ProtoMember(3, IsRequired = false)]
        public string real_ip_list;
        [ProtoMember(4, IsRequired = false)]
        public bool is_ios_tishen;
        [ProtoMember(5, IsRequired = false)]
        public bool is_gray;
    }

}
