/*
 * Protobuf terminal request that submits a title within a session: its name, parent reference,
 * TitleStatus, publication and expiration dates, and a publication pack id.
 */
using System;
using RALROZA.Common;
using ProtoBuf;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutTitle : IPutTitleRequest, IRequestPattern, ITerminalRequest
    {
        #region Factories, Constructors

        public PutTitle()
        {
        }



        /// <summary>
        /// ProtocolId and SessionRef are read through IRequestPattern casts, so the argument's
        /// runtime type must implement that interface or the cast throws InvalidCastException.
        /// PublicationPackId is not copied and stays 0.
        /// </summary>
        public PutTitle(IPutTitleRequest putTitleRequest)
        {
            ProtocolId = ((IRequestPattern)putTitleRequest).ProtocolId;
            SessionRef = ((IRequestPattern)putTitleRequest).SessionRef;
            Name = putTitleRequest.Name;
            ParentRef = putTitleRequest.ParentRef;
            Status = putTitleRequest.Status;
            PublicationDate = putTitleRequest.PublicationDate;
            ExpirationDate = putTitleRequest.ExpirationDate;
        }




        /// <summary>
        /// Sets tags 1 to 7; PublicationPackId stays 0 unless it is assigned afterwards.
        /// </summary>
        public PutTitle(Int32 protocolId, Guid sessionRef, String name,
            Guid parentRef, TitleStatus status,
            DateTime publicationDate, DateTime expirationDate)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            Name = name;
            ParentRef = parentRef;
            Status = status;
            PublicationDate = publicationDate;
            ExpirationDate = expirationDate;
        }


        #endregion

        #region Properties

        [ProtoMember(1)]
        public Int32 ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [ProtoMember(3)]
        public String Name { get; set; }
        [ProtoMember(4)]
        public Guid ParentRef { get; set; }
        [ProtoMember(5)]
        public TitleStatus Status { get; set; }
        [ProtoMember(6)]
        public DateTime PublicationDate { get; set; }
        /// <summary>
        /// Nothing here ties ExpirationDate to PublicationDate; both are sent as given.
        /// </summary>
        [ProtoMember(7)]
        public DateTime ExpirationDate { get; set; }
        [ProtoMember(8)]
        public Int64 PublicationPackId { get; set; }

        #endregion
    }
}
