/*
 * Tells category nodes (value 0) apart from leaf nodes (value 1).
 */
namespace Apollo
{
	public enum TreeNodeType
	{
		Category,
		Leaf
	}
}
