/*
 * A sqlite-net row recording a migration from one version number to another for a user. It carries
 * a completion flag and the UTC time of the last sync check.
 */
#pragma warning disable CS1591
using System;
using SQLite;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.Attributes;

namespace RALROZA.Model.sqlitenet.Configuration
{
    public class MigrationSet : IMigrationSet
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        public int VersionFrom { get; set; }
        public int VersionTo { get; set; }
	    public int UserId { get; set; }
        public bool IsComplete { get; set; }
        [SpecifyDateTime(DateTimeKind.Utc)]
        public DateTime LastSyncCheck { get; set; }

        public MigrationSet()
        { }

        public MigrationSet(
            int versionFrom, 
            int versionTo, 
            int userId, 
            bool isComplete = false)
        {
            this.VersionFrom = versionFrom;
            this.VersionTo = versionTo;
            this.UserId = userId;
            this.IsComplete = isComplete;
			// Only this constructor stamps LastSyncCheck. Objects made with the parameterless
			// constructor keep DateTime.MinValue until it is assigned or loaded.
			this.LastSyncCheck = DateTime.UtcNow;
        }
    }
}
#pragma warning restore CS1591
