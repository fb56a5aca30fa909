/*
 * Key-making modes, numbered in declaration order from None = 0 to EncDH = 4.
 */
namespace Apollo
{

	public enum KeyMaking
	{
		None,
		Auth,
		Server,
		RawDH,
		EncDH
	}
}
