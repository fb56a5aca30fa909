/*
 * Callback signature for ITdir.QueryAllEvent that receives a Result and a TreeCollection.
 */
namespace Apollo
{
	public delegate void QueryAllHandler(Result result, TreeCollection treeList);
}
