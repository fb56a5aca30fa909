/*
 * Protobuf contract enum of registration zone types, where INVALID is -1 and the numbering runs up
 * from ALL = 0.
 */
using ProtoBuf;

namespace ralberex.Msg
{
	[ProtoContract]
	public enum RegZoneType
	{
		E_REG_ZONE_TYPE_INVALID = -1,
		E_REG_ZONE_TYPE_ALL,
		E_REG_ZONE_TYPE_WX_IOS,
		E_REG_ZONE_TYPE_WX_AND,
		E_REG_ZONE_TYPE_QQ_IOS,
		E_REG_ZONE_TYPE_QQ_AND,
		E_REG_ZONE_TYPE_YK_IOS,
		E_REG_ZONE_TYPE_KWAI_AND,
		E_REG_ZONE_TYPE_KWAI_IOS,
		/// <summary>
		/// Holds the value 8, one past KWAI_IOS, so it equals the number of entries from ALL
		/// through KWAI_IOS.
		/// </summary>
		E_REG_ZONE_TYPE_COUNT
	}
}
