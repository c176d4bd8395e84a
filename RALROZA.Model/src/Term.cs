/*
 * Term is an id and string pair stored with an indexed value of at most 255 characters. Its static
 * bounds split the positive int ids into three ranges: content terms, synced user content terms
 * and unsynced terms. The Title classes share one shape: an auto-increment SQLite id that protobuf
 * does not carry, and an indexed Value as protobuf field 1.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Text;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Utility;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class Term : PairedString, ITerm
    {
        //Dispose pattern
        public void Dispose()
        {
            Dispose(true);
        }
        ~Term()
        {
            Dispose(false);
        }
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// The default id 0 lies below ContentTermFloorId, so a Term built with the parameterless
        /// constructor falls in none of the ranges.
        /// </summary>
        public static int DefaultId = 0;

        /// <summary>
        /// These bounds work out to 1 through 268,435,455 for content, 268,435,456 through
        /// 536,870,911 for synced user content, and 536,870,912 through 1,073,741,823 for unsynced
        /// terms. Math.Pow is exact for these powers of two, so the casts lose nothing, and every
        /// bound fits in an int.
        /// </summary>
        public static int ContentTermFloorId = (int)Math.Pow(2, 0);
        public static int ContentTermCeilingId = (int)Math.Pow(2, 28) - 1;
        public static int SyncedUserContentTermFloorId = (int)Math.Pow(2, 28);
        public static int SyncedUserContentTermCeilingId = (int)Math.Pow(2, 29) - 1;
        public static int UnsyncedContentTermFloorId = (int)Math.Pow(2, 29);
        public static int UnsyncedContentTermCeilingId = (int)Math.Pow(2, 30) - 1;
        /// <summary>
        /// The dictionary key becomes Id and the value becomes Value, so the pair (5, "x") gives a
        /// Term with Id 5 and Value "x".
        /// </summary>
        public static Term KeyValuePairToTerm(KeyValuePair<int, string> item) => new Term(item.Key, item.Value);

        public Term(int id, string content) 
            : base(id, content) { }
        /// <summary>
        /// Value starts as null here. The "null!" only silences the nullable warning.
        /// </summary>
        public Term() : this(DefaultId, null!) { }
        public Term(ITermData data) : base(data.Id, data.Value) { }

        /// <summary>
        /// Id is the SQLite key here but has no protobuf number in this class.
        /// </summary>
        [Preserve]
        [PrimaryKey]
        public override int Id { get; set; }

        [Preserve]
        [MaxLength(255)]
        [Indexed(Name = "Term_Value"), ProtoMember(1)]
        public override string Value { get; set; }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            throw new NotImplementedException();
        }
    }

    [ProtoContract]
    public class TitleTerm : ITitleTerm
    {
        //Dispose pattern
        public void Dispose()
        {
            Dispose(true);
        }
        ~TitleTerm()
        {
            Dispose(false);
        }
        protected virtual void Dispose(bool disposing)
        {
        }
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        [ProtoMember(1)]
        [Indexed]
        [MaxLength(256)]
        public string Value { get; set; }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            throw new NotImplementedException();
        }
    }


    [ProtoContract]
    public class TitleDocIdRef : ITitleDocIdRef
    {
        //Dispose pattern
        public void Dispose()
        {
            Dispose(true);
        }
        ~TitleDocIdRef()
        {
            Dispose(false);
        }
        protected virtual void Dispose(bool disposing)
        {
        }
        /// <summary>
        /// If the argument does not implement ITitleDocIdRef, the cast gives null and the
        /// constructor throws when it reads Id.
        /// </summary>
        public static TitleDocIdRef ToDocIdRef(ICommonTitleDocIdRef d) => new TitleDocIdRef(d as ITitleDocIdRef);

        public TitleDocIdRef(ITitleDocIdRef docIdRef)
        {
            Id = docIdRef.Id;
            Value = docIdRef.Value;
        }
        /// <summary>
        /// Only Value is set here. Id stays 0 until SQLite assigns one on insert.
        /// </summary>
        public TitleDocIdRef(string content, int headId)
        {
            Value = content;
        }
        public TitleDocIdRef() : this(string.Empty, 0) { }

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        [ProtoMember(1)]
        [Indexed(Name = "TitleDocIdRef_Value")]
        [MaxLength(65536)]
        public string Value { get; set; }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            throw new NotImplementedException();
        }
    }

    [ProtoContract]
    public class TitleField : ITitleField
    {
        //Dispose pattern
        public void Dispose()
        {
            Dispose(true);
        }
        ~TitleField()
        {
            Dispose(false);
        }
        protected virtual void Dispose(bool disposing)
        {
        }
        /// <summary>
        /// Copies Id and Value from any ITitleField into a new TitleField.
        /// </summary>
        public static TitleField ToDocIdRef(ITitleField d) => new TitleField(d);

        public TitleField(ITitleField docIdRef)
        {
            Id = docIdRef.Id;
            Value = docIdRef.Value;
        }
        public TitleField(string content, int headId)
        {
            Value = content;
        }
        public TitleField() : this(string.Empty, 0) { }

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        [ProtoMember(1)]
        [Indexed]
        [MaxLength(65536)]
        public string Value { get; set; }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            throw new NotImplementedException();
        }
    }


    [ProtoContract]
    public class TitleResource : ITitleResource
    {
        //Dispose pattern
        public void Dispose()
        {
            Dispose(true);
        }
        ~TitleResource()
        {
            Dispose(false);
        }
        protected virtual void Dispose(bool disposing)
        {
        }

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        [ProtoMember(1)]
        [Indexed]
        [MaxLength(256)]
        public string Value { get; set; }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            throw new NotImplementedException();
        }
    }
}
