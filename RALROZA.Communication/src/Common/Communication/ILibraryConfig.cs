using System;

namespace Common.Communication
{
	/// <summary>
	/// The configuration of a library (a brand): its publisher, its login and store settings, its limits.
	/// </summary>
	public interface ILibraryConfig
	{
		long TableId { get; }

		string BrandKey { get; }

		int Position { get; set; }

		DateTime LastModified { get; }

		bool IsServerUrlOverrideable { get; }

		string BuiltInServerOverride { get; }

		string BuiltInLinkingOverride { get; }

		bool AvailableTitlesSectionDisabled { get; }

		bool AvailableTitlesSectionDefaultsCollapsed { get; }
	}
}
