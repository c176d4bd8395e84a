/*
 * Request with string data, arguments and an IsRawUrl flag; its response declares no members.
 */
namespace RALROZA.Controllers.DTO.Resource
{
    public class NativeResourceRequest
    {
        public string StringData { get; set; }

        public string Args { get; set; }

        public bool IsRawUrl { get; set; }
    }

    public class NativeResourceRequestR
    {
    }
}
