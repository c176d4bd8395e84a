/*
 * Empty request; the response returns one stylesheet string and a sequence of JavaScript strings.
 */
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO.Resource
{
    public class GetBookAssets  { }

    public class GetBookAssetsR
    {
        public string Stylesheet { get; set; }

        public IEnumerable<string> Javascript { get; set; }
    }
}
