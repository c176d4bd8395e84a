using System;

namespace RALROZA.Common
{
	/// <summary>
	/// What a node of a build hierarchy may do, one bit each.
	/// </summary>
	[Flags]
	public enum BuildHierarchyAbility
	{
		None = 0
	}
}
