/*
 * Protobuf-serializable enums for a zone's display tip, recommendation type and load status; their
 * integer values are what gets serialized.
 */
using ProtoBuf;

namespace ralberex.Msg
{
    [ProtoContract]
    public enum ZoneShowTips
    {
        DIR_ZONE_SHOW_NORM = 0,//正常状态
        DIR_ZONE_SHOW_NEW = 1,//new
    };

    [ProtoContract]
    public enum ZoneRecommendType
    {
        /// <summary>
        /// Numbering starts at one, so the C# default of zero matches no named member.
        /// </summary>
        DIR_ZONE_RECOMMEND_TYPE_CONTROL = 1,
        DIR_ZONE_RECOMMEND_TYPE_REAL = 2,
        DIR_ZONE_RECOMMEND_TYPE_OTHER = 3,
    };

    [ProtoContract]
    public enum ZoneStatus
    {
        DIR_ZONE_NORM = 0,
        DIR_ZONE_MID = 1,
        DIR_ZONE_FULL  = 2,
        DIR_ZONE_STOP= 3,
    };
}
