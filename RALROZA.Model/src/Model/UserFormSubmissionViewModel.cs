using System;
using System.Collections.Generic;
using RALROZA.Model;
using RALROZA.Model.Interfaces.Community;

namespace Model
{
    /// <summary>
    /// A user form submission with its form definition. When the front end creates a submission it
    /// also sends the attachments and the titles the submission is associated with.
    /// </summary>
    public class UserFormSubmissionViewModel : IUserFormSubmissionViewModel
    {
        public UserFormSubmission Submission { get; set; }

        public UserFormDefinition Definition { get; set; }

        public List<UserFormSubmissionAttachment> Attachments { get; set; }

        public List<Guid> AssociatedTitles { get; set; }
    }
}
