/*
 * Links a spine entry to a document id, with Id as the SQLite key and Document indexed for lookups
 * by document. Only Document is a protobuf field, so Id is not kept by binary serialization. The
 * finalizer and Dispose both call an empty virtual Dispose(bool) that subclasses can override.
 */
using System;
using System.Text;
using ProtoBuf;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Utility;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class Spine : ISpine
    {
        //Dispose pattern
        public void Dispose()
        {
            Dispose(true);
        }
        ~Spine()
        {
            Dispose(false);
        }
        protected virtual void Dispose(bool disposing)
        {
        }
        [Preserve]
        [PrimaryKey]
        public int Id { get; set; }

        public Spine() { }
        public Spine(int id, int document) 
        {
            Id = id;
            Document = document;
        }

        [Preserve]
        [Indexed(Name = "Spine_Document"), ProtoMember(1)]
        public int Document { get; set; }

        /// <summary>
        /// This method always throws.
        /// </summary>
        public void AppendToStringBuilder(StringBuilder sb)
        {
            throw new NotImplementedException();
        }
    }
}
