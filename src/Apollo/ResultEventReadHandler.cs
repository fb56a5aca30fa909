/*
 * Callback signature that receives one byte array buffer and returns nothing.
 */
namespace Apollo
{
	public delegate void ResultEventReadHandler(byte[] buff);
}
