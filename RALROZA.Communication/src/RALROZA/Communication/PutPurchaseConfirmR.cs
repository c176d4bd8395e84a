/*
 * Protobuf response to a purchase confirmation: a StatusCode with the protocol id and session
 * reference.
 */
using System;
using RALROZA.Common;
using ProtoBuf;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutPurchaseConfirmR : IPutPurchaseConfirmResponse
    {
        #region Factories, Constructors

        public PutPurchaseConfirmR()
        {
        }


        /// <summary>
        /// Besides the parameterless form, this is the only constructor; it sets the fields in tag
        /// order 1 to 3.
        /// </summary>
        public PutPurchaseConfirmR(StatusCode status, Int32 protocolId, Guid sessionRef)
        {
            Status = status;
            ProtocolId = protocolId;
            SessionRef = sessionRef;
        }




        #endregion

        #region Properties
        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public Int32 ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        #endregion
    }
}
