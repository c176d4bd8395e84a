using System;
using System.Collections.Generic;
using RALROZA.Model.Interfaces.Configuration;
using SQLite;

namespace Model.Configuration
{
    /// <summary>
    /// A title a user may see in the library, stored per user: the Guids are kept as text columns.
    /// </summary>
    public class AvailableTitle
    {
        private readonly List<IVersionInfoLocal> versions = new List<IVersionInfoLocal>();

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int UserId { get; set; }

        public int PublisherId { get; set; }

        public string MasterCode { get; set; }

        public string ProductCode { get; set; }

        public byte[] SplashpageLandscape { get; set; }

        public byte[] SplashpagePortrait { get; set; }

        public string titleRef { get; set; }

        [Ignore]
        public Guid TitleRef
        {
            get { return Guid.Parse(titleRef); }
            set { titleRef = value.ToString(); }
        }

        public string publisherRef { get; set; }

        [Ignore]
        public Guid PublisherRef
        {
            get { return Guid.Parse(publisherRef); }
            set { publisherRef = value.ToString(); }
        }

        /// <summary>
        /// The versions of this title that go with it (not stored).
        /// </summary>
        [Ignore]
        public IEnumerable<IVersionInfoLocal> Versions => versions;

        public void AssociateVersion(IVersionInfoLocal version)
        {
            versions.Add(version);
        }
    }
}
