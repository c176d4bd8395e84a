/*
 * Protobuf request submitting title activity rows for a session. Rows travel as the tag-3 list
 * TransportRows, and Activity exposes them as ITitleActivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    [ProtoContract]
    public class PutActivity : IPutActivity
    {
        public PutActivity()
        {
            this.TransportRows = new List<TitleActivity>();
        }

        public PutActivity(IPutActivity putActivity)
        {
            this.ProtocolId = putActivity.ProtocolId;
            this.SessionRef = putActivity.SessionRef;
            // OfType is called directly on the source's Activity, so a null Activity throws
            // ArgumentNullException. Only TitleActivity rows are copied.
            this.TransportRows = putActivity.Activity.OfType<TitleActivity>().ToList<TitleActivity>();
        }

        public PutActivity(int protocolId, Guid sessionRef, IEnumerable<ITitleActivity> activity)
        {
            this.ProtocolId = protocolId;
            this.SessionRef = sessionRef;
            this.Activity = activity;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [ProtoMember(3)]
        public List<TitleActivity> TransportRows { get; set; }

        public IEnumerable<ITitleActivity> Activity
        {
            get
            {
                // There is no null check here, so this throws ArgumentNullException if
                // TransportRows has been set to null.
                return this.TransportRows.OfType<ITitleActivity>();
            }
            set
            {
                if (value == null)
                {
                    this.TransportRows = new List<TitleActivity>();
                }
                else
                {
                    // Rows of other ITitleActivity types and null entries are dropped, and a null
                    // value gives an empty list.
                    this.TransportRows = value.OfType<TitleActivity>().ToList<TitleActivity>();
                }
            }
        }
    }
}
