/*
 * Protobuf response to a receipt submission with status, protocol id, session Guid and a list of
 * receipt errors. Errors travel as the tag-4 list _ReceiptErrors, and callers use the
 * ReceiptErrors enumerable.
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
    public class PutAppReceiptR : IPutAppReceiptResponse
    {
        public PutAppReceiptR()
        {
            this._ReceiptErrors = new List<ReceiptError>();
        }

        public PutAppReceiptR(IPutAppReceiptResponse response)
        {
            this.Status = response.Status;
            this.ProtocolId = response.ProtocolId;
            this.SessionRef = response.SessionRef;
            this.ReceiptErrors = response.ReceiptErrors;
        }

        public PutAppReceiptR(StatusCode status, int protocolId, Guid sessionRef, IEnumerable<IReceiptError> receiptErrors)
        {
            this.Status = status;
            this.ProtocolId = protocolId;
            this.SessionRef = sessionRef;
            this.ReceiptErrors = receiptErrors;
        }

        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public int ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public List<ReceiptError> _ReceiptErrors { get; set; }

        public IEnumerable<IReceiptError> ReceiptErrors
        {
            get
            {
                if (this._ReceiptErrors == null)
                {
                    // A null list is replaced here, so readers always get a sequence, possibly
                    // empty, and never null.
                    this._ReceiptErrors = new List<ReceiptError>();
                }

                // OfType yields lazily over the live list, so errors added to _ReceiptErrors after
                // the call still appear.
                return this._ReceiptErrors.OfType<IReceiptError>();
            }
            set
            {
                if (value == null)
                {
                    this._ReceiptErrors = new List<ReceiptError>();
                }
                else
                {
                    // Only ReceiptError instances are kept, copied into a new list. Other
                    // IReceiptError types and null entries are dropped, so two other errors plus
                    // one ReceiptError yield a single entry. A null value gives an empty list.
                    this._ReceiptErrors = value.OfType<ReceiptError>().ToList<ReceiptError>();
                }
            }
        }
    }
}
