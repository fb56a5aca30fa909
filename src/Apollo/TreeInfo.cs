namespace Apollo
{
	/// <summary>
	/// One directory tree, as QueryTreeHandler receives it.
	/// </summary>
	public class TreeInfo
	{
	}
}
