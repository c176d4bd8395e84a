/*
 * Request message that uploads user form submissions with three Guid-keyed maps tying each
 * submission to titles, a version and a form definition. The submissions are written through the
 * concrete _UserFormSubmissions sequence as field 3. The maps are serialized as they are, as
 * fields 4 to 6.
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
    public class PutUserFormsUpload : IPutUserFormsUpload
    {
        public PutUserFormsUpload()
        {

        }

        public PutUserFormsUpload(IPutUserFormsUpload loginRequestLoginRequest )
        {

        }

        /// <summary>
        /// The dictionaries are stored by reference, so changes the caller makes to them before
        /// serialization appear in this message. The userFormDefinitionRef argument ends up in
        /// SubmissionToUserFormDefinitionRef.
        /// </summary>
        public PutUserFormsUpload(Int32 protocol, Guid sessionRef,
                                  Dictionary<Guid, IEnumerable<Guid>> submissionToTitles,
                                  Dictionary<Guid, Guid> submissionToVersionRef,
                                  Dictionary<Guid, Guid> userFormDefinitionRef,
                                  IEnumerable<IUserFormSubmission> userFormSubmissions)
        {

            this.ProtocolId = protocol;
            this.SessionRef = sessionRef;
            this.SubmissionToUserFormDefinitionRef = userFormDefinitionRef;
            this.UserFormSubmissions = userFormSubmissions;
            this.SubmissionToTitles = submissionToTitles;
            this.SubmissionToVersionRef = submissionToVersionRef;
        }

        [global::ProtoBuf.ProtoMember(1)]
        public Int32 ProtocolId { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [global::ProtoBuf.ProtoMember(3)]
        public IEnumerable<UserFormSubmission> _UserFormSubmissions { get; set; }

        /// <summary>
        /// Null becomes an empty List. Otherwise only UserFormSubmission elements are copied. The
        /// getter returns null only if _UserFormSubmissions was never set.
        /// </summary>
        public IEnumerable<IUserFormSubmission> UserFormSubmissions
        {
            get
            {
                if (this._UserFormSubmissions != null)
                    return this._UserFormSubmissions.OfType<IUserFormSubmission>();
                return null;
            }
            set
            {
                if (value == null)
                    this._UserFormSubmissions = new List<UserFormSubmission>();
                else
                    this._UserFormSubmissions = value.OfType<UserFormSubmission>().ToList();
            }
        }

        [global::ProtoBuf.ProtoMember(4)]
        public Dictionary<Guid, IEnumerable<Guid>> SubmissionToTitles { get; set; }
        [global::ProtoBuf.ProtoMember(5)]
        public Dictionary<Guid, Guid> SubmissionToVersionRef { get; set; }
        [global::ProtoBuf.ProtoMember(6)]
        public Dictionary<Guid, Guid> SubmissionToUserFormDefinitionRef { get; set; }
    }
}
