using System;
using System.Collections.Generic;

namespace RALROZA.Common
{
	/// <summary>
	/// A title the server lists for a user with its licence terms and its versions.
	/// EndDate DateTime.MinValue means the licence never expires.
	/// </summary>
	public interface ITitleInfo
	{
		Guid TitleRef { get; }

		byte[] SplashpageLandscape { get; }

		byte[] SplashpagePortrait { get; }

		DateTime StartDate { get; }

		DateTime EndDate { get; }

		int OfflineAccessDuration { get; }

		short DurationType { get; }

		int OfflineLogins { get; }

		short ContentPermissions { get; }

		bool AccessAfterExpiration { get; }

		DateTime OfflineTimeDurationElapsed { get; }

		bool IsConditionallyLicensed { get; }

		string TitleName { get; }

		IEnumerable<IVersionInfo> Versions { get; }
	}
}
