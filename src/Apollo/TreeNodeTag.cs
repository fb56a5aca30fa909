/*
 * Combinable tree node tags, where each value is a single bit from 1 to 16.
 */
using System;

namespace Apollo
{

	[Flags]
	public enum TreeNodeTag
	{
		Hot = 1,
		Recommend = 2,
		New = 4,
		Limited = 8,
		Experience = 16
	}
}
