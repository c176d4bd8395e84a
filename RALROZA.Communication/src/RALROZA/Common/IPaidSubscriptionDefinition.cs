using System;

namespace RALROZA.Common
{
	/// <summary>
	/// The paid plan a user holds; kept on the device only when both its Guid and its user are set.
	/// </summary>
	public interface IPaidSubscriptionDefinition
	{
		long TableId { get; set; }

		Guid TableGuid { get; }

		Guid UserRef { get; }
	}
}
