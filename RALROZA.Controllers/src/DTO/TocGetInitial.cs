/*
 * Empty request; the response returns root TocNode entries through a public lowercase field,
 * rootNodes.
 */
using System.Collections.Generic;
using RALROZA.Common;
using RALROZA.Model.sqlitenet.MetaContent;

namespace RALROZA.Controllers.DTO
{
    public class TocGetInitial
    {
       
    }

    public class TocGetInitialR
    {
        public IEnumerable<TocNode> rootNodes;
    }
}
