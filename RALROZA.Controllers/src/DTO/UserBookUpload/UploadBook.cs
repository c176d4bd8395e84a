/*
 * Upload request sends a book name, a file name and the file content as a byte array; the response
 * is empty.
 */
namespace RALROZA.Controllers.DTO.UserBookUpload
{
    public class UploadBookRequest
    {
        public string BookName { get;set; }
        public string FileName { get; set; }
        public byte[] BookBytes { get; set; }
    }

    public class UploadBookRequestR
    {
    }
}
