/*
 * Callback signature for ITdir.QueryTreeEvent that receives a Result and a TreeInfo.
 */
namespace Apollo
{
	public delegate void QueryTreeHandler(Result result, TreeInfo nodeList);
}
