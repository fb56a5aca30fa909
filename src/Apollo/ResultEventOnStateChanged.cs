/*
 * Callback signature that receives a ConnectorState together with a ConnectorResult.
 */
namespace Apollo
{

	public delegate void ResultEventOnStateChanged(ConnectorState state, ConnectorResult result);
}
