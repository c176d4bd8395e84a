/*
 * An in-memory cell for one title in a library list, carrying its current version, its other
 * versions and its position. IsFirst and IsLast compare Index with the IndexFirst and IndexLast
 * bounds, so all three must be set before those flags mean anything. Clone copies the cell and
 * clones its other versions.
 */
#pragma warning disable CS1591
using RALROZA.Model.Interfaces;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility.Enums;
using System;
using System.Collections.Generic;

namespace RALROZA.Model.sqlitenet.Configuration
{
    public class LibraryCell : ILibraryCell
    {
        /// <summary>
        /// Index values of the last and first cells, compared against Index by IsLast and IsFirst.
        /// </summary>
        public int IndexLast;
        public int IndexFirst;

        public Int32 TitleId { get; set; }
		public String TitleRef { get; set; }

        public ILibraryVersion CurrentVersion { get; set; } 

        public IEnumerable<ILibraryVersion> OtherVersions { get; set; }

        public LibraryCellType CellType { get; set; }

        /// <summary>
        /// Each entry of OtherVersions is copied by its own Clone, but CurrentVersion is shared
        /// with this cell. A clone that is not a LibraryVersion becomes null through the as cast.
        /// IsFavourite is not copied, so the clone starts with false. A null OtherVersions throws.
        /// </summary>
        public object Clone()
        {
            List<LibraryVersion> versions = new List<LibraryVersion>();
            foreach (ILibraryVersion v in this.OtherVersions)
            {
                versions.Add(v.Clone() as LibraryVersion);
            }
            return new LibraryCell
            {
                TitleId = this.TitleId,
                CellType = this.CellType,
                OtherVersions = versions,
                CurrentVersion = this.CurrentVersion,
                TitleRef = this.TitleRef,
                CompanionUrl = this.CompanionUrl,
                Index = Index,
                IndexLast = this.IndexLast,
                IndexFirst = this.IndexFirst,
                IsConditionallyLicensed = this.IsConditionallyLicensed
            };
        }

        public string CompanionUrl { get; set; }

		public int Index {
			get;
			set;
		}

		public bool IsFirst {
			get {
				return this.Index == this.IndexFirst;
			}
		}

		public bool IsLast {
			get {
				return this.Index == this.IndexLast;
			}
		}

        public bool IsConditionallyLicensed
        {
            get;
            set;
        }

        public bool IsFavourite
        {
            get;
            set;
        }
    }
}
#pragma warning restore CS1591
