/*
 * Carries one string reference, UserFormAttachmentRef, which nothing here checks for null.
 */
namespace RALROZA.Controllers.DTO.Community;

public class UserFormSubmissionsDownloadAttachmentNative
{
    public string UserFormAttachmentRef
    {
        get;
        set;
    }
}
