/*
 * Callback signature that receives only a ConnectorResult, with no state or payload.
 */
namespace Apollo
{
	public delegate void ResultEventHandler(ConnectorResult result);
}
