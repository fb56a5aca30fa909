/*
 * Combinable bit flags for tree nodes, where each value is a single bit from 16 to 128.
 */
using System;

namespace Apollo
{

	[Flags]
	public enum TreeNodeFlag
	{
		Heavy = 16,
		Crown = 32,
		Fine = 64,
		Unavailable = 128
	}
}
