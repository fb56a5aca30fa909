/*
 * Client header formats stored as a ushort, where Protobuf = 0 and String = 1.
 */
using System;

namespace ralberex.Msg
{
	public enum ClientHeadFormatType : ushort
	{
		Protobuf,
		String
	}
}
