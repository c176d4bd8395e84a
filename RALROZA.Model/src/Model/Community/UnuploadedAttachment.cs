/*
 * Queue row for an attachment whose upload failed, with the submission it belongs to. Rows are
 * grouped and deleted per submission.
 */
using System;
using SQLite;

namespace Model.Community
{
    public class UnuploadedAttachment
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public Guid SubmissionRef { get; set; }

        public Guid AttachmentRef { get; set; }
    }
}
