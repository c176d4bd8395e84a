/*
 * Turns the book's parent-to-child header lookups into a tree of TocNode objects. GetInitialTOC
 * fetches the top-level headers under parent id 0, and BuildDepth fetches each node's children
 * recursively, numbering depths from 0. When hit ids and hit headers are given, headers at every
 * level get the search fields copied from the matching hit header. The other methods pass
 * straight through to the book's metadata and search results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Model.sqlitenet.MetaContent;
using RALROZA.Presenters.Interfaces;

namespace RALROZA.Presenters.Default
{
    public class TOCPresenter : IPresenter
    {
        public IBookClass book;
        public TOCPresenter(IBookClass newBook)
        {
            this.book = newBook;
        }


        public IEnumerable<RALROZA.Model.sqlitenet.MetaContent.TocNode> GetInitialTOC(int maxDepth = -1, HashSet<int> hitDocs = null, List<IExtendedHeader> hitHeads = null)
        {
            List<RALROZA.Model.sqlitenet.MetaContent.TocNode> bookChildren = new List<RALROZA.Model.sqlitenet.MetaContent.TocNode>();
            foreach (IExtendedHeader head in book.MetaContent.GetChildrenHeadersForParent(0, withTitleOnly: true)) {
                // hitHeads must hold a header for every id in hitDocs; First throws when none
                // matches, and a null hitHeads fails here too.
                if(hitDocs != null && hitDocs.Contains(head.Id)) {
                    var hit = hitHeads.First(x => x.Id == head.Id);
                    head.ChildrenHitCount = hit.ChildrenHitCount;
                    head.HitCount = hit.HitCount;
                    head.Rank = hit.Rank;
                    head.IsHit = hit.IsHit;
                    head.Score = hit.Score;
                }
                // Top-level nodes start at depth 0, and their children are built with the caller's
                // maxDepth.
                var currNode = new RALROZA.Model.sqlitenet.MetaContent.TocNode(head, 0);
                currNode.Children = BuildDepth(currNode, maxDepth, hitDocs, hitHeads);
                bookChildren.Add(currNode);
            }
            GC.Collect();
            return bookChildren;
        }

        private IEnumerable<RALROZA.Model.sqlitenet.MetaContent.TocNode> BuildDepth(RALROZA.Model.sqlitenet.MetaContent.TocNode parentNode, int maxDepth = -1, HashSet<int> hitDocs = null, List<IExtendedHeader> hitHeads = null)
        {
            List<RALROZA.Model.sqlitenet.MetaContent.TocNode> bookChildren = new List<RALROZA.Model.sqlitenet.MetaContent.TocNode>();
            // Depth grows by one per level, so a parent chain that never ends stops with
            // ArgumentException instead of recursing without bound.
            if (parentNode.Depth > 500)
            {
                throw new ArgumentException("This title is corrupt. ToC depth surpassed 500 levels deep.");
            }
            // Unlike the top level, children include document headers.
            foreach (IExtendedHeader head in book.MetaContent.GetChildrenHeadersForParent(parentNode.Current.Id, withTitleOnly: false))
            {
                if (hitDocs != null && hitDocs.Contains(head.Id)) {
                    var hit = hitHeads.First(x => x.Id == head.Id);
                    head.ChildrenHitCount = hit.ChildrenHitCount;
                    head.HitCount = hit.HitCount;
                    head.Rank = hit.Rank;
                    head.IsHit = hit.IsHit;
                    head.Score = hit.Score;
                }
                var currNode = new RALROZA.Model.sqlitenet.MetaContent.TocNode(head, parentNode.Depth + 1);
                // A value of -1 means no limit. With maxDepth 0 from GetInitialTOC, depth-1 nodes
                // are added without their own children.
                if (currNode.Depth <= maxDepth || maxDepth == -1)
                {
                    currNode.Children = new List<RALROZA.Model.sqlitenet.MetaContent.TocNode>();
                    currNode.Children = BuildDepth(currNode, maxDepth, hitDocs, hitHeads);
                }
                bookChildren.Add(currNode);
            }
            return bookChildren;
        }

        public int CountChildTitles(int id)
        {
            return book.MetaContent.CountChildTitles(id);
        }

        public IHeader GetHeader(int id) {
            return book.MetaContent.GetHeader(id);
        }

        public IEnumerable<IExtendedHeader> GetHeadResultsHeaders() {
            // OfType drops values that are not IExtendedHeader, nulls included, and the result is
            // evaluated lazily over the live dictionary.
            return book.SearchResultsManager.TocResults.Values.OfType<IExtendedHeader>();
        }
    }
}
