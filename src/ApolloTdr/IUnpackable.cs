/*
 * Contract for unpacking from a TLV byte buffer of a given size, where buffer and used are passed
 * by reference and a TdrError.ErrorType is returned.
 */
namespace ApolloTdr
{
	public interface IUnpackable
	{
		TdrError.ErrorType unpackTLV(ref byte[] buffer, int size, ref int used);
	}
}
