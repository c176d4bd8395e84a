/*
 * Request message that uploads global notes and their ranges for one version within a session.
 * Callers use the interface-typed Notes and Ranges, which convert to and from the concrete lists
 * _Notes and _Ranges. Only those lists and the three ids are written by protobuf-net, as fields 1
 * to 5.
 */
using RALROZA.Common;
using Common.Communication;
using RALROZA.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class PutGlobalNote : IPutGlobalNote
    {
        public PutGlobalNote()
        { }

        public PutGlobalNote(Int32 protocolId, Guid sessionRef, Guid versionRef,
                             IEnumerable<IGlobalNote> notes, IEnumerable<IGlobalNoteRange> ranges)
        {
            this.ProtocolId = protocolId;
            this.SessionRef = sessionRef;
            this.VersionRef = versionRef;
            this.Notes = notes;
            this.Ranges = ranges;
        }

        [global::ProtoBuf.ProtoMember(1)]
        public Int32 ProtocolId { get; set; }

        [global::ProtoBuf.ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [global::ProtoBuf.ProtoMember(3)]
        public Guid VersionRef { get; set; }

        /// <summary>
        /// Setting null stores an empty list, so after the constructor the getter yields an empty
        /// sequence rather than null. OfType leaves out any element that is not a GlobalNote.
        /// </summary>
        public IEnumerable<IGlobalNote> Notes
        {
            get { return this._Notes?.OfType<IGlobalNote>(); }
            set
            {
                this._Notes = value == null
                                    ? new List<GlobalNote>()
                                    : value.OfType<GlobalNote>().ToList();
            }
        }
        /// <summary>
        /// This uses the same conversion as Notes: null becomes an empty list, and only
        /// GlobalNoteRange elements are kept.
        /// </summary>
        public IEnumerable<IGlobalNoteRange> Ranges
        {
            get { return this._Ranges?.OfType<IGlobalNoteRange>(); }
            set
            {
                this._Ranges = value == null
                                    ? new List<GlobalNoteRange>()
                                    : value.OfType<GlobalNoteRange>().ToList();
            }
        }

        [global::ProtoBuf.ProtoMember(4)]
        public List<GlobalNote> _Notes { get; set; }

        [global::ProtoBuf.ProtoMember(5)]
        public List<GlobalNoteRange> _Ranges { get; set; }
    }
}
