/*
 * Records which user read a given form submission for a title and when; it carries no protobuf or
 * SQLite attributes.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Model
{
    public class UserReadReceipt : IUserReadReceipt
    {
        public long UserId { get; set; }

        public long UserFormSubmissionId { get; set; }

        public long TitleId { get; set; }

        public DateTime ReadDate { get; set; }

        public UserReadReceipt()
        {

        }
    }
}
