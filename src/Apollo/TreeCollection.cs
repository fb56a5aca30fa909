namespace Apollo
{
	/// <summary>
	/// All the directory trees, as QueryAllHandler receives them.
	/// </summary>
	public class TreeCollection
	{
	}
}
