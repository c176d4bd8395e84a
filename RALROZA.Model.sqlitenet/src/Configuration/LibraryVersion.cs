/*
 * An in-memory description of one version of a title: its ids, status, download and user-content
 * flags, metadata and the time it was last viewed.
 */
#pragma warning disable CS1591
using RALROZA.Common;
using RALROZA.Model.Interfaces;
using RALROZA.Model.Interfaces.Configuration;
using System;

namespace RALROZA.Model.sqlitenet.Configuration
{
	public class LibraryVersion : ILibraryVersion
    {
		public Int32 VersionId { get; set; }
		public String VersionRef { get; set; }
        public VersionStatus VersionStatus { get; set; }
        public Boolean IsDownloaded { get; set; }
        public Boolean HasUCDatabase { get; set; }
        public IVersionMeta VersionInfo { get; set; }

        public String MoreInfo { get; set; }

        public DateTime LastViewed { get; set; }



		public LibraryVersion() 
		{
		}


        /// <summary>
        /// Shallow copy: the returned object shares VersionInfo with the original, while value
        /// members and string references are copied across.
        /// </summary>
        public object Clone()
        {
            return new LibraryVersion
            {
                VersionInfo = this.VersionInfo,
                VersionRef = this.VersionRef,
                VersionStatus = this.VersionStatus,
                VersionId = this.VersionId,
                IsDownloaded = this.IsDownloaded,
                LastViewed = this.LastViewed,
                HasUCDatabase = this.HasUCDatabase,
                MoreInfo = this.MoreInfo
            };
        }
	}
}
#pragma warning restore CS1591
