/*
 * A sqlite-net row for a stored version of a title, keeping its GUIDs as text, its status as a
 * short and its metadata as serialized bytes. MetaInfo deserializes MetaData on first read and
 * caches the result. Once a value is cached, later changes to MetaData are not seen. VersionState
 * converts the stored short to the VersionStatus enum on every read. The Guid properties throw
 * while their text is null or not a GUID.
 */
#pragma warning disable CS1591
using RALROZA.Common;
using RALROZA.Model.Interfaces.Configuration;
using SQLite;
using System;

namespace RALROZA.Model.sqlitenet.Configuration
{
    public class Versions : IVersionInfoLocal
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        public int PublisherId { get; set; }
        public int TitleId { get; set; }
        public bool IsDownloaded { get; set; }
        public byte[] MetaData { get; set; }
        public short VersionStatus { get; set; }
        public string MoreInfo { get; set; }

        private VersionMeta _MetaInfo;
        public IVersionMeta MetaInfo
        {
            get
            {
                if (this._MetaInfo == null)
                {
                    // Five bytes or fewer count as no metadata. The null result is not cached, so
                    // every read tries again until longer data arrives.
                    if (this.MetaData != null && this.MetaData.Length > 5) // v4.9 5 bytes header
                    {
                        RowSerializer s = new RowSerializer();

                        // A result that is not a VersionMeta becomes null through the as cast, and
                        // that null is not cached either.
                        this._MetaInfo = s.Deserialize(TableRef.O_VersionMeta, this.MetaData) as VersionMeta;
                    }
                }

                return this._MetaInfo;
            }
        }

        private VersionStatus _VersionState;
        public VersionStatus VersionState
        {
            get
            {
                // Parses the number's text, so a value with no named member gives an unnamed enum
                // value rather than throwing. For example, 2 parses to whichever member has value
                // 2.
                this._VersionState = (VersionStatus)Enum.Parse(typeof(VersionStatus), this.VersionStatus.ToString());
                return this._VersionState;
            }
        }

        public String versionRef { get; set; }

        [Ignore]
        public Guid VersionRef
        {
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

        public String Location { get; set; }
    }
}

#pragma warning restore CS1591
