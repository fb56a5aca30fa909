namespace Apollo
{
	/// <summary>
	/// One directory node, as QueryLeafHandler receives it.
	/// </summary>
	public class NodeWrapper
	{
	}
}
