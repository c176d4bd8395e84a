/*
 * Links an attachment (by guid) to the form submission it belongs to. Pairs are read per
 * submission and deleted row by row, hence the own key.
 */
using System;
using SQLite;

namespace Model.Community
{
    public class SubmissionAttachmentPair
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public Guid UserFormSubmissionRef { get; set; }

        public Guid AttachmentRef { get; set; }
    }
}
