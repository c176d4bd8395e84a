/*
 * Response that carries a status, session reference, protocol id, a notification value and three
 * collections: submissions, form definitions and rejections. Each interface-typed collection
 * property converts to and from a concrete backing list, and protobuf-net writes only the backing
 * lists, as fields 5 to 7. Submissions and rejections share the UserFormSubmission element type
 * and differ only by field number.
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
    public class PutUserFormsDownloadResponse : IPutUserFormsDownloadResponse
    {
        public PutUserFormsDownloadResponse()
        {

        }

        /// <summary>
        /// All three collections go through their setters, so null arguments become empty lists and
        /// an object built here never returns null from any of them. Definitions is assigned last
        /// but is serialized as field 6, between the two submission lists.
        /// </summary>
        public PutUserFormsDownloadResponse(StatusCode status,
                                            Int32 protocolId, Guid sessionRef, Int64 notification,
                                            IEnumerable<IUserFormSubmission> submissions, IEnumerable<IUserFormDefinition> definitions,
                                            IEnumerable<IUserFormSubmission> rejections)
        {
            this.Status = status;
            this.SessionRef = sessionRef;
            this.ProtocolId = protocolId;
            this.Notification = notification;
            this.Submissions = submissions;
            this.Rejections = rejections;
            this.Definitions = definitions;
        }

        [global::ProtoBuf.ProtoMember(1)]
        public StatusCode Status { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [global::ProtoBuf.ProtoMember(3)]
        public Int32 ProtocolId { get; set; }
        [global::ProtoBuf.ProtoMember(4)]
        public Int64 Notification { get; set; }

        /// <summary>
        /// All three collections follow this pattern. The getter returns null only when the backing
        /// list is unset. The setter copies matching concrete elements into a new list, so 4
        /// entries of which 1 is another implementation store 3.
        /// </summary>
        public IEnumerable<IUserFormSubmission> Submissions
        {
            get
            {
                if (this._Submissions != null)
                    return this._Submissions.OfType<IUserFormSubmission>();
                return null;
            }
            set
            {
                if (value == null)
                    this._Submissions = new List<UserFormSubmission>();
                else
                    this._Submissions = value.OfType<UserFormSubmission>().ToList();
            }
        }

        public IEnumerable<IUserFormSubmission> Rejections
        {
            get
            {
                if (this._Rejections != null)
                    return this._Rejections.OfType<IUserFormSubmission>();
                return null;
            }
            set
            {
                if (value == null)
                    this._Rejections = new List<UserFormSubmission>();
                else
                    this._Rejections = value.OfType<UserFormSubmission>().ToList();
            }
        }

        public IEnumerable<IUserFormDefinition> Definitions
        {
            get
            {
                if (this._Definitions != null)
                    return this._Definitions.OfType<IUserFormDefinition>();
                return null;
            }
            set
            {
                if (value == null)
                    this._Definitions = new List<UserFormDefinition>();
                else
                    this._Definitions = value.OfType<UserFormDefinition>().ToList();
            }
        }

        [global::ProtoBuf.ProtoMember(5)]
        public List<UserFormSubmission> _Submissions { get; set; }
        [global::ProtoBuf.ProtoMember(6)]
        public List<UserFormDefinition> _Definitions { get; set; }
        [global::ProtoBuf.ProtoMember(7)]
        public List<UserFormSubmission> _Rejections { get; set; }
    }
}
