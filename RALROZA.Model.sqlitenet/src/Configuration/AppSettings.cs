/*
 * Holds the user's persisted app preferences as one SQLite row, with defaults coming from property
 * initializers and the platform-aware constructor. Plain properties are mapped columns; the
 * [Ignore] ones are either runtime-only values or typed views over stored columns, namely
 * ReopenTitles over ReopenTitlesRaw and UserLibraries over the comma-separated userLibraries
 * string. Because UserLibraries rebuilds its set on every read, AddUserLibrary and
 * RemoveUserLibrary read it, change it and write it back whole. ValidateSettings checks that every
 * enum-typed preference holds a defined value and reports each one that does not.
 */
using SQLite;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility;
using RALROZA.Utility.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using UtilEnums = RALROZA.Utility.Enums;
using RALROZA.Common;

namespace RALROZA.Model.sqlitenet.Configuration
{
    public class AppSettings : IAppSettings
    {

        /// <summary>
        /// Auto-incremented primary key that SQLite assigns when the row is inserted.
        /// </summary>
        [Preserve()]
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Set from a Guid string by the platform constructor; the parameterless constructor leaves
        /// it null.
        /// </summary>
        [Preserve()]
        public string DeviceId { get; set; }
        [Preserve()]
        public FontSizes ReaderFontSize { get; set; } = FontSizes.Small;
        [Preserve()]
        public FontSizes TOCFontSize { get; set; } = FontSizes.Small;
        [Preserve()]
        public UtilEnums.SearchEngines SearchEngine { get; set; } = UtilEnums.SearchEngines.Google;
        [Preserve()]
        public LibraryViewMode LibraryViewMode { get; set; }
        [Preserve()]
        public bool HelpEnabled { get; set; }
        [Preserve()]
        public bool LeftPanelDefaultOpen { get; set; }
        [Preserve()]
        public bool FullScreenOpen { get; set; }
        [Preserve()]
        public bool CanDragAndDropLibraries { get; set; }
        [Preserve()]
        public LibrarySorting LibrarySorting { get; set; }
        [Preserve()]
        public bool LibrarySortingReversed { get; set; }
        [Preserve()]
        public UtilEnums.SectionState AvailableTitlesSectionExpansion { get; set; }
        [Preserve()]
        public UtilEnums.SectionState MyTitlesSectionExpansion { get; set; }
        [Preserve()]
        public Languages LanguageOverride { get; set; } = Languages.User;
        [Preserve()]
        public HistoryType HistoryFilter { get; set; }
        [Preserve()]
        public bool SearchFilteringEnabled { get; set; } = true;
        [Preserve()]
        public bool ContentViewGuttersEnabled { get; set; } = true;
        [Preserve()]
        public bool AnnotationSortingReversed { get; set; }
        [Preserve()]
        public bool AnnotationTypeSortingReversed { get; set; }
        [Preserve()]
        public bool FavouriteSortingReversed { get; set; }
        [Preserve()]
        public UtilEnums.AnnotationSorting AnnotationSorting { get; set; } = UtilEnums.AnnotationSorting.LocationDescending;
        [Preserve()]
        public UtilEnums.AnnotationGrouping AnnotationGrouping { get; set; } = UtilEnums.AnnotationGrouping.TextOnly;
        [Preserve()]
        public UtilEnums.AnnotationTypeSorting AnnotationTypeSorting { get; set; } = UtilEnums.AnnotationTypeSorting.Alphabetical;
        [Preserve()]
        public bool TOCLinking { get; set; } = true;
        [Preserve()]
        public global::Utility.Enums.FavouriteSorting FavouriteSorting { get; set; } = global::Utility.Enums.FavouriteSorting.AddedDescending;
        [Preserve()]
        public global::Utility.Enums.FavouriteGrouping FavouriteGrouping { get; set; } = global::Utility.Enums.FavouriteGrouping.Title;
        [Preserve()]
        public SearchSorting SearchSorting { get; set; }
        [Preserve()]
        public SearchViewMode SearchViewMode { get; set; }
        /// <summary>
        /// Reads true for both ReopenTitles and AskEachTime, but the setter can only store
        /// ReopenTitles or DontReopenTitles, so writing through this property discards an
        /// AskEachTime choice.
        /// </summary>
        [Ignore]
        public bool ReopenTitles
        {
            get { return ReopenTitlesRaw == (int)RALROZA.Common.TitleReopenSetting.ReopenTitles || ReopenTitlesRaw == (int)RALROZA.Common.TitleReopenSetting.AskEachTime; }
            set { ReopenTitlesRaw = (value ? (int)RALROZA.Common.TitleReopenSetting.ReopenTitles : (int)RALROZA.Common.TitleReopenSetting.DontReopenTitles); }
        }
        /// <summary>
        /// Stored integer form of the reopen choice, defaulting to ReopenTitles; only direct writes
        /// to this column can keep AskEachTime.
        /// </summary>
        [Preserve()]
        public int ReopenTitlesRaw { get; set; } = (int)RALROZA.Common.TitleReopenSetting.ReopenTitles;
        /// <summary>
        /// Stored column behind UserLibraries: library ids joined by commas, such as 3,7,9, where
        /// null or blank means no libraries.
        /// </summary>
        [Preserve()]
        public string userLibraries { get; set; }
        [Ignore]
        public HashSet<long> UserLibraries {
            get
            {
                // Each read parses a fresh set, so edits to the returned set are lost unless it is
                // assigned back; a non-numeric entry makes long.Parse throw a FormatException.
                if (string.IsNullOrWhiteSpace(userLibraries))
                    return new HashSet<long>();
                return new HashSet<long>(userLibraries.Split(",").Select(long.Parse));
            }
            set
            {
                // An empty set stores an empty string; ids appear in the set's enumeration order,
                // not sorted.
                userLibraries = string.Join(",", value);
            }
        }
        
        /// <summary>
        /// Ignored properties are not stored in the table, so they hold nothing after a row is
        /// loaded until the caller fills them in.
        /// </summary>
        [Ignore]
        public string Build { get; set; }

        [Ignore]
        public string Version { get; set; }

        [Ignore]
        public bool CanAddLibraries { get; set; }

        [Ignore]
        public bool AppCanOverrideUrls { get; set; }
        [Ignore]
        public string CurrentLinkingUrlOverride { get; set; }
        [Ignore]
        public string CurrentServerUrlOverride { get; set; }

        /// <summary>
        /// Only the property initializers run here; userLibraries stays null, which UserLibraries
        /// reads as an empty set.
        /// </summary>
        public AppSettings()
        {
        }

        public void AddUserLibrary(long id)
        {
            // Union drops duplicates, so adding 7 to 3,7 leaves 3,7, while adding 9 gives the ids
            // 3, 7 and 9.
            UserLibraries = new HashSet<long>(UserLibraries.Union(new long[] { id }));
        }

        public void RemoveUserLibrary(long id)
        {
            // The getter hands back a fresh copy, so it is edited and then assigned back to
            // re-serialize; removing an id that is not present keeps the same ids.
            var x = UserLibraries;
            x.Remove(id);
            UserLibraries = x;
        }

        /// <summary>
        /// Validates newSettings, not necessarily this instance: when another object is passed it
        /// delegates to that object's own check, which then takes the ReferenceEquals path and
        /// inspects that object's properties.
        /// </summary>
        public bool ValidateSettings(AppSettings newSettings, out string error)
        {
            try
            {
                error = "";
                // A null newSettings fails this test and the delegated call throws, which the
                // catch turns into false with the exception message as the error.
                if (!ReferenceEquals(newSettings, this))
                    return newSettings.ValidateSettings(newSettings, out error);

                // Each failed check appends one newline-terminated message, so all invalid enums
                // are reported together; a ReaderFontSize cast from 99 adds a message ending in
                // 99. Booleans, ReopenTitlesRaw and userLibraries are not checked.
                if (!Enum.IsDefined(typeof(FontSizes), ReaderFontSize))
                {
                    error += "Provided Fontsize was invalid for property ReaderFontSize. Provided value was: " + (int)ReaderFontSize + "\n";
                }
                if (!Enum.IsDefined(typeof(FontSizes), TOCFontSize))
                {
                    error += "Provided Fontsize was invalid for property TOCFontSize. Provided value was: " + (int)TOCFontSize + "\n";
                }
                if (!Enum.IsDefined(typeof(UtilEnums.SearchEngines), SearchEngine))
                {
                    error += "Provided SearchEngine was invalid for property SearchEngine. Provided value was: " + (int)SearchEngine + "\n";
                }
                if (!Enum.IsDefined(typeof(LibraryViewMode), LibraryViewMode))
                {
                    error += "Provided LibraryViewMode was invalid for property LibraryViewMode. Provided value was: " + (int)LibraryViewMode + "\n";
                }
                if (!Enum.IsDefined(typeof(Languages), LanguageOverride))
                {
                    error += "Provided Languages was invalid for property LanguageOverride. Provided value was: " + (int)LanguageOverride + "\n";
                }
                if (!Enum.IsDefined(typeof(LibrarySorting), LibrarySorting))
                {
                    error += "Provided LibrarySorting was invalid for property LibrarySorting. Provided value was: " + (int)LibrarySorting + "\n";
                }
                if (!Enum.IsDefined(typeof(SectionState), AvailableTitlesSectionExpansion))
                {
                    error += "Provided SectionState was invalid for property AvailableTitlesSectionExpansion. Provided value was: " + (int)AvailableTitlesSectionExpansion + "\n";
                }
                if (!Enum.IsDefined(typeof(SectionState), MyTitlesSectionExpansion))
                {
                    error += "Provided SectionState was invalid for property MyTitlesSectionExpansion. Provided value was: " + (int)MyTitlesSectionExpansion + "\n";
                }
                if (!Enum.IsDefined(typeof(HistoryType), HistoryFilter))
                {
                    error += "Provided HistoryType was invalid for property HistoryFilter. Provided value was: " + (int)HistoryFilter + "\n";
                }
                if (!Enum.IsDefined(typeof(AnnotationSorting), AnnotationSorting))
                {
                    error += "Provided AnnotationSorting was invalid for property AnnotationSorting. Provided value was: " + (int)AnnotationSorting + "\n";
                }
                if (!Enum.IsDefined(typeof(AnnotationGrouping), AnnotationGrouping))
                {
                    error += "Provided AnnotationGrouping was invalid for property AnnotationGrouping. Provided value was: " + (int)AnnotationGrouping + "\n";
                }
                if (!Enum.IsDefined(typeof(AnnotationTypeSorting), AnnotationTypeSorting))
                {
                    error += "Provided AnnotationTypeSorting was invalid for property AnnotationTypeSorting. Provided value was: " + (int)AnnotationTypeSorting + "\n";
                }
                if (!Enum.IsDefined(typeof(global::Utility.Enums.FavouriteSorting), FavouriteSorting))
                {
                    error += "Provided FavouriteSorting was invalid for property FavouriteSorting. Provided value was: " + (int)FavouriteSorting + "\n";
                }
                if (!Enum.IsDefined(typeof(global::Utility.Enums.FavouriteGrouping), FavouriteGrouping))
                {
                    error += "Provided FavouriteGrouping was invalid for property FavouriteGrouping. Provided value was: " + (int)FavouriteGrouping + "\n";
                }
                if (!Enum.IsDefined(typeof(SearchSorting), SearchSorting))
                {
                    error += "Provided SearchSorting was invalid for property SearchSorting. Provided value was: " + (int)SearchSorting + "\n";
                }
                if (!Enum.IsDefined(typeof(SearchViewMode), SearchViewMode))
                {
                    error += "Provided SearchViewMode was invalid for property SearchViewMode. Provided value was: " + (int)SearchViewMode + "\n";
                }

                // True only when no message was appended.
                return string.IsNullOrWhiteSpace(error);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Constructor for a new row; on every platform except MacOS and Android it turns on help,
        /// the open left panel and full screen, which otherwise stay false.
        /// </summary>
        public AppSettings(Guid deviceId, Platform plat)
        {
            DeviceId = deviceId.ToString();
            if (plat != Platform.MacOS && plat != Platform.Android)
            {
                HelpEnabled = true;
                LeftPanelDefaultOpen = true;
                FullScreenOpen = true;
            }
            // Goes through the UserLibraries setter, so userLibraries starts as an empty string
            // rather than null.
            UserLibraries = new HashSet<long>();
        }
    }
}
