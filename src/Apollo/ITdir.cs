/*
 * Interface for a directory query service: initialize it with TdirInitInfo, call QueryTree or
 * QueryLeaf, and get results through the three query events.
 */
namespace Apollo
{
	public interface ITdir
	{
		event QueryAllHandler QueryAllEvent;
		event QueryTreeHandler QueryTreeEvent;
		event QueryLeafHandler QueryLeafEvent;

		bool Initialize(TdirInitInfo initInfo);

		int QueryTree(int treeId);
		int QueryLeaf(int treeId, int leafId);

		void Update();

		bool IsConnected();
	}
}
