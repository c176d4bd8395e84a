using System;

namespace RALROZA.Common
{
	/// <summary>
	/// One reading session of a title: when it started, how long it lasted and from which address.
	/// </summary>
	public interface ITitleUse
	{
		DateTime StartTime { get; }

		int DurationMinutes { get; }

		string IPAddr { get; }
	}
}
