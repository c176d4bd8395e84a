using System;

namespace RALROZA.Common
{
	/// <summary>
	/// A form a publisher defines for its readers to fill in (its JSON schemas).
	/// </summary>
	public interface IUserFormDefinition
	{
		long TableId { get; }

		Guid TableGuid { get; }
	}
}
