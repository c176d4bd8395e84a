/*
 * Request fetches a resource by integer id with an argument string; the response returns the raw
 * bytes as a sequence of byte, its ResourceType, a description, a title, an ExternallyHandled flag
 * and arguments.
 */
using RALROZA.Common;
using RALROZA.Model.Interfaces.Configuration;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO.Resource
{
    public class GetResource
    {
        public int Id { get; set; }

        public string Args { get; set; }
    }

    public class GetResourceR
    {
        public IEnumerable<byte> RawResource { get; set; }

        public ResourceType ResourceType { get; set; }

        public string Description { get; set; }

        public string Title { get; set; }

        public bool ExternallyHandled { get; set; }

        public string Args { get; set; }
    }
}
