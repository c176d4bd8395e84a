using System.Collections.Generic;
using System.Linq;
using RALROZA.Interfaces;
using RALROZA.Presenters.Interfaces;

namespace RALROZA.Presenters.Default
{
    /// <summary>
    /// A selection of table-of-contents sections of one book. Selecting a section selects every
    /// header below it (titled or not), and deselecting removes them all, so Filter can be passed
    /// as it is to a search limited to those sections. Ids the book does not have are ignored.
    /// </summary>
    public class TOCFilter : ITOCFilter
    {
        private readonly IBookClass book;

        public TOCFilter(IBookClass book)
        {
            this.book = book;
            Filter = new HashSet<int>();
        }

        public HashSet<int> Filter { get; private set; }

        public void ModifySelections(int headId, bool selected)
        {
            if (book?.MetaContent == null || !book.MetaContent.EveryDoc.Contains(headId)) return;

            var section = new HashSet<int> { headId };
            var parents = new List<int> { headId };
            while (parents.Count > 0)
            {
                var children = new List<int>();
                foreach (var parent in parents)
                {
                    foreach (var child in book.MetaContent.GetChildrenHeadersForParent(parent, false).Select(x => x.Id))
                    {
                        if (section.Add(child)) children.Add(child);
                    }
                }
                parents = children;
            }

            if (selected)
                Filter.UnionWith(section);
            else
                Filter.ExceptWith(section);
        }

        public void Clear()
        {
            Filter.Clear();
        }
    }
}
