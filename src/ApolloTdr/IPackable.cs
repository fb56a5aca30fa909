/*
 * Contract for packing into a TLV byte buffer of a given size, where buffer and used are passed by
 * reference and a TdrError.ErrorType is returned.
 */
namespace ApolloTdr
{
	public interface IPackable
	{
		TdrError.ErrorType packTLV(ref byte[] buffer, int size, ref int used, bool useVarInt);
	}
}
