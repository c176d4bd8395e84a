/*
 * Exposes an IUserFormSubmissionAttachment sequence as a public field rather than as a property.
 */
namespace RALROZA.Controllers.DTO.Community;

using System.Collections.Generic;

using RALROZA.Common;

public class UserFormSubmissionsGetAttachmentsR
{
    public IEnumerable<IUserFormSubmissionAttachment> Attachments;
}
