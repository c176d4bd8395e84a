/*
 * Builds the app's read-only branding settings in one constructor pass. It picks a site address, a
 * linking address and a marketplace from the platform and settings target, lets caller overrides
 * replace the addresses, compiles two link-matching regexes, and then derives version text and
 * file-system paths in ParseAppBranding. Every value is set during construction and has a private
 * or get-only setter, so later code can only read it. The order of steps decides which address
 * wins: target defaults first, then user overrides, then the built-in overrides on UWP or under
 * the Auto target, which are applied last and so take precedence.
 */
using RALROZA.Common;
using RALROZA.Utility.Enums;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Interfaces.Model.Configuration;
using RALROZA.Utility;
using ModelInterface = Interfaces.Model.Configuration;
using UtilEnum = RALROZA.Utility.Enums;
using System;

namespace RALROZA.Model.sqlitenet.Configuration
{
    public class AppBrandingConfiguration : IAppBrandingConfiguration
    {
        /// <summary>
        /// Stored before anything else because ParseAppBranding reads it to build
        /// FormattedAppVersion.
        /// </summary>
        private readonly UtilEnum.Platform platform;

        #region AppBranding

        /// <summary>
        /// path to the website
        /// </summary>
        public string SiteUrl { get; private set; }

        /// <summary>
        /// link to the linking website
        /// </summary>
        public string LinkingSiteUrl { get; private set; }

        public string VersionningSiteUrl { get; private set; }

        public bool AvailableTitlesSectionDisabled { get; private set; }

        public bool AvailableTitlesSectionDefaultsCollapsed { get; private set; }

        /// <summary>
        /// DO NOT USE - This is just a value used to determine which client point to hit when requesting the stub file.
        /// </summary>
        public Marketplace Market { get; }

        /// <summary>
        /// key for the branding used in the app
        /// </summary>
        public string BrandKey { get; private set; }

        /// <summary>
        /// explicit version of the app
        /// </summary>		
        public string Version { get; private set; }
        public string FormattedAppVersion { get; private set; }

        public string ShortAppVersion { get; private set; }

        /// <summary>
        /// build of the application
        /// </summary>
        public string BuildNumber { get; private set; }

        /// <summary>
        /// root folder that the app will be stored in
        /// </summary>
        public string StorageFolder { get; private set; }

        /// <summary>
        /// file name of the configuration
        /// </summary>
        public string ConfigurationName { get; private set; }

        public string RootPath { get; private set; }

        public string LogPath { get; private set; }

        public string DownloadsPath { get; private set; }

        public string BrandPath { get; private set; }

        public string DeviceDescription { get; private set; }

        #endregion

        public System.Collections.Generic.IDictionary<Languages, ModelInterface.IAppBrandingConfigInternationalization> Internationalizations { get; private set; }
        public bool CanAddLibraries { get; private set; }
        public Regex VuforiaRegex { get; private set; }
        public Regex ExternalLinkRegex { get; private set; }
        public bool AppCanOverrideUrls { get; private set; }

        public AppBrandingConfiguration(Platform platform, SettingsTarget target, string brandPath, string rootPath, string brandKey, string appVersion, string appBuild, bool canAddLibraries, bool canOverrideUrls, string serverUrlOverride, string linkingSiteUrlOverride, string versionningSiteUrlOverride, string builtInServerOverride, string builtInLinkingOverride, bool availableTitlesSectionDisabled, bool availableTitlesSectionDefaultsCollapsed)
        {
            this.platform = platform;
            this.CanAddLibraries = canAddLibraries;
            this.AppCanOverrideUrls = canOverrideUrls;
            // Taken as given with no target default, so it stays null when the caller passes null.
            this.VersionningSiteUrl = versionningSiteUrlOverride;

            this.AvailableTitlesSectionDisabled = availableTitlesSectionDisabled;
            this.AvailableTitlesSectionDefaultsCollapsed = availableTitlesSectionDefaultsCollapsed;

            //Defaults
            SiteUrl = "https://connect.readerhub.example/";
            LinkingSiteUrl = "https://link.readerhub.example/";
            // Starting values before the target is examined; for the Auto target, or any target
            // not named below, these are the values kept, with only Android and iOS switching the
            // marketplace.
            Market = Marketplace.Default;

            //If its a phone or tablet, edit the marketplace name.
            if (platform == Platform.Android || platform == Platform.iOS)
            {
                Market = Marketplace.GooglePlay;
            }

            //by default if we're release targeted, then use this mode.
            if (target == SettingsTarget.Release)
            {
                // Each named target sets both addresses and the Release marketplace, which is
                // raised to the mobile production marketplace on Android and iOS; Staging, Dev and
                // Local repeat this pattern with their own addresses.
                SiteUrl = "https://connect.readerhub.example";
                LinkingSiteUrl = "https://link.readerhub.example/";
                Market = Marketplace.Release;

                if (platform == Platform.Android || platform == Platform.iOS)
                {
                    Market = Marketplace.GooglePlayProduction;
                }
            }
            else if (target == SettingsTarget.Staging)
            {
                SiteUrl = "https://connect.uat.readerhub.example";
                LinkingSiteUrl = "https://staging.link.readerhub.example/";
                Market = Marketplace.Release;

                if (platform == Platform.Android || platform == Platform.iOS)
                {
                    Market = Marketplace.GooglePlayProduction;
                }
            }
            else if (target == SettingsTarget.Dev)
            {
                SiteUrl = "https://connect.dev.readerhub.example";
                LinkingSiteUrl = "https://devnet.link.readerhub.example/";
                Market = Marketplace.Release;

                if (platform == Platform.Android || platform == Platform.iOS)
                {
                    Market = Marketplace.GooglePlayProduction;
                }
            }
            else if (target == SettingsTarget.Local)
            {
                SiteUrl = "https://localhost:7115";
                LinkingSiteUrl = "https://devnet.link.readerhub.example/";
                Market = Marketplace.Release;

                if (platform == Platform.Android || platform == Platform.iOS)
                {
                    Market = Marketplace.GooglePlayProduction;
                }
            }

            // User overrides apply only when canOverrideUrls is true; a null, empty or
            // whitespace-only value leaves the target address in place, so each address can be
            // overridden on its own.
            if (canOverrideUrls)
            {
                if (!string.IsNullOrWhiteSpace(serverUrlOverride))
                {
                    SiteUrl = serverUrlOverride;
                }

                if (!string.IsNullOrWhiteSpace(linkingSiteUrlOverride))
                {
                    LinkingSiteUrl = linkingSiteUrlOverride;
                }

                // On UWP the built-in overrides are checked after the user overrides, so a
                // non-empty built-in value replaces anything the user entered.
                if (platform == Platform.UWP)
                {
                    if (!string.IsNullOrEmpty(builtInServerOverride))
                    {
                        SiteUrl = builtInServerOverride;
                    }
                    if (!string.IsNullOrEmpty(builtInLinkingOverride))
                    {
                        LinkingSiteUrl = builtInLinkingOverride;
                    }
                }
            }

            //Debug override.  Allows using the built in constant strings above rather than editing the app properties
            if (target == SettingsTarget.Auto)
            {
                // The Auto target applies the built-in overrides whether or not canOverrideUrls is
                // set, and because this runs after the override block it has the final say over
                // both addresses.
                if (!string.IsNullOrEmpty(builtInServerOverride))
                {
                    SiteUrl = builtInServerOverride;
                }
                if (!string.IsNullOrEmpty(builtInLinkingOverride))
                {
                    LinkingSiteUrl = builtInLinkingOverride;
                }
            }

            // Case-insensitive; group 1 captures everything after the host's slash and group 2 the
            // first path segment, so a path of a/b/c gives group 1 a/b/c and group 2 a.
            VuforiaRegex = new Regex(@"http[s]*:\/\/view(?:.dev)?\.vuforia\.com\/(([^\/]*).*)", RegexOptions.IgnoreCase);
            // Matches the linking host with at most one environment marker before link and at most
            // one after it, over http or https; its groups follow the same layout as the previous
            // regex.
            ExternalLinkRegex = new Regex(@"http[s]*:\/\/(?:dev\.|staging\.|devnet\.|uat\.|clean\.)?link(?:\.dev|\.staging|\.devnet|\.uat|\.clean)?\.readerhub\.example\/(([^\/]*).*)", RegexOptions.IgnoreCase);

            // Runs last: it reads the platform field set at the top and receives the target enum
            // as its name for the display text.
            ParseAppBranding(brandPath, rootPath, brandKey, appVersion, appBuild, target.ToString());
        }

        /// <summary>
        /// Derives version strings and paths straight from its inputs without validation, so a null
        /// rootPath makes Path.Combine throw.
        /// </summary>
        private void ParseAppBranding(string brandPath, string rootPath, string brandKey, string appVersion, string appBuild, string target)
        {
            BrandKey = brandKey;
            BuildNumber = appBuild;
            ShortAppVersion = appVersion;
            // For appVersion 1.2 and appBuild 345, Version becomes 1.2 (345).
            Version = ShortAppVersion + " (" + BuildNumber + ")";

            string targetString = "";
            // The comparison ignores case, so only the Release target leaves out the target name;
            // Android on Staging gives Platform: Android pointing to STAGING with version: 1.2
            // (345).
            if (target.ToLower()!="release")
                targetString = "pointing to " + target.ToUpper() + " ";

            FormattedAppVersion = $"Platform: {this.platform.ToString()} {targetString}with version: {Version}.";
            StorageFolder = "Library";
            ConfigurationName = "Configuration.db";

            RootPath = rootPath;
            BrandPath = brandPath;
            // Downloads and Logs are subfolders of RootPath, joined with the platform's path
            // separator.
            DownloadsPath = Path.Combine(RootPath, "Downloads");
            LogPath = Path.Combine(RootPath, "Logs");
            // Captured once at construction from the current machine name.
            DeviceDescription = System.Environment.MachineName;
        }
    }
}
