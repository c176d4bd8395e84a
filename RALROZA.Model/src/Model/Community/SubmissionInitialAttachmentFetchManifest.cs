/*
 * Records that the attachments of a submission were fetched once; one row per submission.
 */
using System;
using SQLite;

namespace Model.Community
{
    public class SubmissionInitialAttachmentFetchManifest
    {
        [PrimaryKey]
        public Guid SubmissionRef { get; set; }
    }
}
