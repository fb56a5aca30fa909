/*
 * Directory command IDs, where the CS commands start at 134217729 and each following member adds
 * one.
 */
namespace ralberex.Msg
{
	public enum DirCmd
	{
		DIR_CS_GET_INFO = 134217729,
		DIR_CS_GET_LIST,
		DIR_CS_ENTER_ZONE,
		DIR_CS_RECOMMEND_LIST,
		DIR_CS_GET_ZONE_ROLE_LIST,
		DIR_CS_OSS_LOG,
		DIR_CS_FRIEND_LIST,
		DIR_CS_NOAUTH_OPENID_REFRESH,
		/// <summary>
		/// The SS commands restart numbering at 135266305, so the two members after it take
		/// 135266306 and 135266307.
		/// </summary>
		DIR_SS_TCONND = 135266305,
		DIR_SS_ZONE_REPORT,
		DIR_SS_IDIP_QUERY_CLIENT_UPDATE_STRATEGY
	}
}
