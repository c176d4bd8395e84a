/*
 * Carries one upload of table-row changes from a terminal, split into new, modified and deleted
 * rows under a protocol id, version, session and server time stamp. protobuf-net writes only the
 * three concrete TransportRows lists, tagged 5 to 7. The interface-typed Rows properties are views
 * over those lists for callers that work through IUCTableRows. Setting a Rows property replaces
 * its list with a fresh copy that holds only the UCTableRows items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class PutUc : IPutUCUpload, ITerminalRequest
    {
        /// <summary>
        /// Starts with empty lists so the Rows getters have something to enumerate when no rows are
        /// set or received.
        /// </summary>
        public PutUc()
        {
            NewTransportRows = new List<UCTableRows>();
            ModifiedTransportRows = new List<UCTableRows>();
            DeletedTransportRows = new List<UCTableRows>();
        }

        /// <summary>
        /// Routes each row set through its Rows setter, so a null set becomes an empty list and
        /// items of any other IUCTableRows type are dropped.
        /// </summary>
        public PutUc(int protocolId, Guid versionRef, Guid sessionRef, DateTime serverTimeStamp, IEnumerable<IUCTableRows> newRows, IEnumerable<IUCTableRows> modifiedRows, IEnumerable<IUCTableRows> deletedRows)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            VersionRef = versionRef;
            ServerTimeStamp = serverTimeStamp;
            NewRows = newRows;
            ModifiedRows = modifiedRows;
            DeletedRows = deletedRows;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid VersionRef { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public DateTime ServerTimeStamp { get; set; }

        [ProtoMember(5)]
        public List<UCTableRows> NewTransportRows { get; set; }

        [ProtoMember(6)]
        public List<UCTableRows> ModifiedTransportRows { get; set; }

        [ProtoMember(7)]
        public List<UCTableRows> DeletedTransportRows { get; set; }

        public IEnumerable<IUCTableRows> NewRows
        {
            // A lazy view, so later changes to the list show through.
            get { return NewTransportRows.OfType<IUCTableRows>(); }
            set
            {
                if (value == null)
                    NewTransportRows = new List<UCTableRows>();
                else
                    NewTransportRows = value.OfType<UCTableRows>().ToList();
            }
        }

        public IEnumerable<IUCTableRows> ModifiedRows
        {
            get { return ModifiedTransportRows.OfType<IUCTableRows>(); }
            set
            {
                if (value == null)
                    ModifiedTransportRows = new List<UCTableRows>();
                else
                    ModifiedTransportRows = value.OfType<UCTableRows>().ToList();
            }
        }

        public IEnumerable<IUCTableRows> DeletedRows
        {
            get { return DeletedTransportRows.OfType<IUCTableRows>(); }
            set
            {
                if (value == null)
                    DeletedTransportRows = new List<UCTableRows>();
                else
                    DeletedTransportRows = value.OfType<UCTableRows>().ToList();
            }
        }
    }
}
