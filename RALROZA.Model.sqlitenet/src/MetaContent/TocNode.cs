/*
 * Holds one table-of-contents entry: its header, its depth in the tree and the child entries
 * beneath it.
 */
using RALROZA.Model.Interfaces.MetaContent;

namespace RALROZA.Model.sqlitenet.MetaContent
{
    public class TocNode
    {
        public IExtendedHeader Current { get; set; }
        public IEnumerable<TocNode> Children { get; set; }
        public int Depth { get; set; }
        public TocNode(IExtendedHeader current, int depth)
        {
            Current = current;
            Depth = depth;
        }
    }
}
