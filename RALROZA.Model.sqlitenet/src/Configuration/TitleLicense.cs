/*
 * A sqlite-net row holding one user's license for a title: its start and end dates, offline login
 * and duration allowances, permissions, copy terms, and sync and view times. Title and publisher
 * GUIDs are stored as text in titleRef and publisherRef and exposed as Guid through unmapped
 * properties. Those getters throw when the text is null or is not a GUID.
 */
#pragma warning disable CS1591

using System;
using RALROZA.Common;
using SQLite;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.Attributes;

namespace RALROZA.Model.sqlitenet.Configuration
{
    public class TitleLicense : ITitleLicense
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int UserId { get; set; }

        /// <summary>
        /// Not mapped to a column, so its value is lost on every save and reload.
        /// </summary>
        [Ignore]
        public int LocalTitleId { get; set; }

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
        public String publisherRef { get; set; }

        [Ignore]
        public Guid PublisherRef
        {
            get
            {
                return Guid.Parse(this.publisherRef);
            }
            set
            {
                this.publisherRef = value.ToString();
            }
        }

        [SpecifyDateTime(DateTimeKind.Utc)]
        public DateTime LastUCSync { get; set; }

        [SpecifyDateTime(DateTimeKind.Utc)]
        public DateTime OfflineTimeDurationElapsed { get; set; }
        
        [SpecifyDateTime(DateTimeKind.Utc)]
        public DateTime StartDate { get; set; }
        
        [SpecifyDateTime(DateTimeKind.Utc)]
        public DateTime EndDate { get; set; }
        
        public int OfflineLogins { get; set; }

        /// <summary>
        /// LastViewed is marked Local while the other times here are marked UTC, so convert before
        /// comparing it with them.
        /// </summary>
        [SpecifyDateTime(DateTimeKind.Local)]
        public DateTime LastViewed { get; set; }

        public int InitialOfflineLogins { get; set; }
        
        public int OfflineAccessDuration { get; set; }
        
        public short DurationType { get; set; }
        
        public short ContentPermissions { get; set; }
        
        public bool AccessAfterExpiration { get; set; }
        
        public bool IsDownloaded { get; set; }
        
        public int CurrentVersion { get; set; }

        public bool IsConditionallyLicensed { get; set; }

        /// <summary>
        /// Time of the last copy request and the copy terms left, both marked Preserve.
        /// </summary>
        [SpecifyDateTime(DateTimeKind.Utc)]
        [Preserve]
        public DateTime LastCopyRequest { get; set; }

        [Preserve]
        public int RemainingCopyTerms { get; set; } 
    }
}

#pragma warning restore CS1591
