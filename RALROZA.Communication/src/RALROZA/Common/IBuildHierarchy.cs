using System;

namespace RALROZA.Common
{
	/// <summary>
	/// A node of a publisher's build hierarchy: its Guid, its parent, what it and its children may do,
	/// its name and its encoded specialisation.
	/// </summary>
	public interface IBuildHierarchy
	{
		Guid SSGuid { get; }

		Guid Parent { get; }

		BuildHierarchyAbility Abilities { get; }

		BuildHierarchyAbility SubAbilities { get; }

		string Name { get; }

		byte[] EncodedSpecialization { get; }
	}
}
