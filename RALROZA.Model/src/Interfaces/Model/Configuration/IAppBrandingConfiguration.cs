using System.Text.RegularExpressions;
using RALROZA.Utility.Enums;

namespace Interfaces.Model.Configuration
{
    /// <summary>
    /// The branding the app runs under: its brand key, version, server addresses, store and folders.
    /// </summary>
    public interface IAppBrandingConfiguration
    {
        string SiteUrl { get; }

        string LinkingSiteUrl { get; }

        string VersionningSiteUrl { get; }

        bool AvailableTitlesSectionDisabled { get; }

        bool AvailableTitlesSectionDefaultsCollapsed { get; }

        Marketplace Market { get; }

        string BrandKey { get; }

        string Version { get; }

        string FormattedAppVersion { get; }

        string ShortAppVersion { get; }

        string BuildNumber { get; }

        string StorageFolder { get; }

        string ConfigurationName { get; }

        string RootPath { get; }

        string LogPath { get; }

        string DownloadsPath { get; }

        string DeviceDescription { get; }

        bool CanAddLibraries { get; }

        Regex VuforiaRegex { get; }

        Regex ExternalLinkRegex { get; }

        bool AppCanOverrideUrls { get; }
    }
}
