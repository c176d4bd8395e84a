/*
 * Request names a user-uploaded book by version id; the response is empty.
 */
namespace RALROZA.Controllers.DTO.UserBookUpload
{
    public class DeleteUserUploadedBookRequest
    {
        public int VersionId { get; set; }
    }

    public class DeleteUserUploadedBookR
    {
    }
}
