/*
 * Callback signature for ITdir.QueryLeafEvent that receives a Result and a NodeWrapper.
 */
namespace Apollo
{
	public delegate void QueryLeafHandler(Result result, NodeWrapper node);
}
