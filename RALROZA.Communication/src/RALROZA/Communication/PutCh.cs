/*
 * Protobuf message that carries one chunk of correlated-id rows with its protocol id, version and
 * session references, start and end range and table reference; it is marked as a terminal request.
 * Rows travel on the wire in the concrete list TransportRows, while the Rows property exposes the
 * same data through the ICorrelatedIds interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutCh : IPutChunk, ITerminalRequest
    {
        #region Factories, Constructors





        /// <summary>
        /// protobuf-net calls this parameterless form when deserializing. Creating the list here
        /// keeps Rows readable when a message arrives with no rows, because an empty repeated field
        /// writes nothing to the wire.
        /// </summary>
        public PutCh()
        {
            TransportRows = new List<CorrelatedIds>();
        }

        public PutCh(IPutChunk loadChunk)
        {
            ProtocolId = loadChunk.ProtocolId;
            VersionRef = loadChunk.VersionRef;
            SessionRef = loadChunk.SessionRef;
            StartRange = loadChunk.StartRange;
            EndRange = loadChunk.EndRange;
            TableIds = loadChunk.TableIds;
            // Only elements whose runtime type is CorrelatedIds pass the OfType filter. For
            // example, three incoming rows with one of another ICorrelatedIds type give a
            // two-element list.
            TransportRows = loadChunk.Rows.OfType<CorrelatedIds>().ToList();
        }


        public PutCh(Int32 protocolId, Guid versionRef, Guid sessionRef,
           Int32 endRange, Int32 startRange, TableRef tableIds,
           IEnumerable<ICorrelatedIds> rows)

        {
            ProtocolId = protocolId;
            VersionRef = versionRef;
            EndRange = endRange;
            SessionRef = sessionRef;
            StartRange = startRange;
            TableIds = tableIds;
            // This assignment goes through the Rows setter, so a null rows argument becomes an
            // empty list.
            Rows = rows;
        }



        #endregion

        #region Properties

        [ProtoMember(1)]
        public Int32 ProtocolId { get; set; }

        /// <summary>Transport Version</summary>
        [ProtoMember(2)]
        public Guid VersionRef { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }
        [ProtoMember(4)]
        public Int32 StartRange { get; set; }
        [ProtoMember(5)]
        public Int32 EndRange { get; set; }
        [ProtoMember(6)]
        public TableRef TableIds { get; set; }
        [ProtoMember(7)]
        public List<CorrelatedIds> TransportRows { get; set; }
        public IEnumerable<ICorrelatedIds> Rows
        {
            get { return TransportRows.OfType<ICorrelatedIds>(); }
            set
            {
                // Null becomes an empty list so the getter, which enumerates TransportRows, has a
                // list to read. Any other value is copied into a new list, so later changes to the
                // caller's sequence do not reach this message.
                if (value == null)
                    TransportRows = new List<CorrelatedIds>();
                else
                    TransportRows = value.OfType<CorrelatedIds>().ToList();
            }
        }


        #endregion
    }
}
