using System;

namespace RALROZA.Model
{
    /// <summary>
    /// Records that a user read a form submission of a title.
    /// </summary>
    public interface IUserReadReceipt
    {
        long UserId { get; set; }

        long UserFormSubmissionId { get; set; }

        long TitleId { get; set; }

        DateTime ReadDate { get; set; }
    }
}
