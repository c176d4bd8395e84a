/*
 * Queue row for a form submission whose upload failed: the submission, its definition and, when
 * known, its version. The whole queue is read and emptied at once.
 */
using System;
using SQLite;

namespace Model.Community
{
    public class UnuploadedSubmission
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public Guid SubmissionRef { get; set; }

        public Guid SubmissionDefinitionRef { get; set; }

        public Guid? SubmissionVersionRef { get; set; }
    }
}
