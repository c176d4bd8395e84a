/*
 * A sqlite-net row holding a user's license for one version. Version and title GUIDs are stored as
 * text, alongside the UTC times of the last sync and the last view.
 */
#pragma warning disable CS1591

using System;
using RALROZA.Common;
using SQLite;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.Attributes;

namespace RALROZA.Model.sqlitenet.Configuration
{
    public class VersionLicense : IVersionLicense
    {
        [PrimaryKey]
        [AutoIncrement]
        public Int32 Id { get; set; }

        /// <summary>
        /// Not mapped to a column, so it does not survive a save and reload.
        /// </summary>
        [Ignore]
        public Int32 LocalVersionId { get; set; }

        public Int32 UserId { get; set; }

        public String versionRef { get; set; }

        [Ignore]
        public Guid VersionRef
        {
            // Throws if versionRef is null or is not GUID text; the TitleRef getter behaves the
            // same way.
            get
            {
                return Guid.Parse(this.versionRef);
            }
            set
            {
                this.versionRef = value.ToString();
            }
        }

        public String titleRef { get; set; }

        [Ignore]
        public Guid TitleRef
        {
            get
            {
                return Guid.Parse(this.titleRef);
            }
            set
            {
                this.titleRef = value.ToString();
            }
        }

        [SpecifyDateTime(DateTimeKind.Utc)]
        public DateTime LastUCSync { get; set; }

        [SpecifyDateTime(DateTimeKind.Utc)]
        public DateTime LastViewed { get; set; }
    }
}

#pragma warning restore CS1591
