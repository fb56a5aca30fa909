namespace ApolloTdr
{
	/// <summary>
	/// Holds the codes that IPackable.packTLV and IUnpackable.unpackTLV return.
	/// </summary>
	public class TdrError
	{
		public enum ErrorType
		{
			TDR_NO_ERROR = 0
		}
	}
}
