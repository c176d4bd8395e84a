/*
 * A bookmark (favourite) of the user-content database: a title (Value), the document and the
 * vertical place in it, and a folder. Rows are matched across devices by Guid, kept in the
 * PsudoGuid column. Location, Section and Spine are filled by the presenter and are neither stored
 * nor sent.
 */
using System;
using System.Text;
using ProtoBuf;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Utility;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class Favourite : PairedString, IFavourite, IUserModel
    {
        public Favourite() : base(0, null)
        {
        }

        public Favourite(string name, int documentId, int yDocHeight, int yOffset, string folder) : base(0, name)
        {
            DocumentId = documentId;
            YDocHeight = yDocHeight;
            YOffset = yOffset;
            Folder = folder;
            Guid = Guid.NewGuid();
            LastUpdate = DateTime.UtcNow;
        }

        public Favourite(IFavourite favourite) : base(0, null)
        {
            if (favourite == null)
            {
                return;
            }
            Id = favourite.Id;
            Guid = favourite.Guid;
            Value = favourite.Value;
            DocumentId = favourite.DocumentId;
            YDocHeight = favourite.YDocHeight;
            YOffset = favourite.YOffset;
            Folder = favourite.Folder;
            LastUpdate = favourite.LastUpdate;
            Location = favourite.Location;
            Section = favourite.Section;
            Spine = favourite.Spine;
        }

        [Preserve]
        [PrimaryKey, AutoIncrement]
        public override int Id { get; set; }

        [Preserve]
        [MaxLength(65536), ProtoMember(1)]
        public override string Value { get; set; }

        [Preserve]
        [Indexed(Name = "Favourite_DocumentId"), ProtoMember(2)]
        public int DocumentId { get; set; }

        [Preserve]
        [ProtoMember(3)]
        public int YDocHeight { get; set; }

        [Preserve]
        [ProtoMember(4)]
        public int YOffset { get; set; }

        [Preserve]
        [MaxLength(65536), ProtoMember(5)]
        public string Folder { get; set; }

        [Ignore, ProtoMember(6)]
        public Guid Guid { get; set; }

        [Preserve]
        [Indexed(Name = "Favourite_PsudoGuid")]
        public string PsudoGuid
        {
            get { return Guid.ToString(); }
            set { Guid = string.IsNullOrEmpty(value) ? Guid.Empty : Guid.Parse(value); }
        }

        [Preserve]
        [ProtoMember(7)]
        public DateTime LastUpdate { get; set; }

        [Ignore]
        public string Location { get; set; }

        [Ignore]
        public string Section { get; set; }

        [Ignore]
        public int Spine { get; set; }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            sb.AppendFormat("{{ Id:{0}, Guid:{1}, Value:'{2}', DocumentId:{3}, YDocHeight:{4}, YOffset:{5}, Folder:'{6}', LastUpdate:'{7}' }}",
                Id, Guid, Value, DocumentId, YDocHeight, YOffset, Folder, LastUpdate);
        }
    }
}
