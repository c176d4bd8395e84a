using System;

namespace RALROZA.Common
{
	/// <summary>
	/// A reading session recorded on the device and not yet uploaded.
	/// </summary>
	public interface IActivity
	{
		Guid TitleRef { get; }

		DateTime StartTime { get; }

		int Duration { get; }

		string IPAddr { get; }
	}
}
