/*
 * Wraps a book's user favourites for display. It adds, fetches, updates and deletes favourites
 * through the book's user content. Favourites returned by AddFavourite, GetFavourite and
 * GetFavourites first pass through CompleteFavourite, which fills their location, section title
 * and spine from the book's metadata. DeleteFavourite and UpdateFavourite pass the favourite
 * straight to user content.
 */
using System.Collections.Generic;
using System.Linq;
using RALROZA.Interfaces;
using RALROZA.Utility;
using RALROZA.Search.Implementation;
using RALROZA.Search.Interfaces;
using RALROZA.Common;

namespace RALROZA.Presenters.Default
{
    public class FavouritePresenter
    {
        /// <summary>
        /// Passed to GetTitlePath as the length limit, together with the "..." marker and the " / "
        /// separator.
        /// </summary>
        private const int MAX_DETAILS_LENGTH = 64;
        private readonly IBookClass book;
        public FavouritePresenter(IBookClass newBook)
        {
            book = newBook;
        }

        public string GetTitle(int docId)
        {
            return book.MetaContent.GetTitle(docId);
        }

        public RALROZA.Model.Interfaces.UserContent.IFavourite AddFavourite(string name, int docId, int yDocHeight, int yOffset,
                                                                string folder)
        {
            // A blank or whitespace-only name falls back to the document's title.
            if (string.IsNullOrWhiteSpace(name))
            {
                name = GetTitle(docId);
            }
            RALROZA.Model.Interfaces.UserContent.IFavourite favourite = null;
            favourite = book.UserContent.AddFavourite(name, docId, yDocHeight, yOffset, folder, true);
            CompleteFavourite(favourite);
            return favourite;
        }

       
        public void DeleteFavourite(RALROZA.Model.Interfaces.UserContent.IFavourite favourite)
        {
            book.UserContent.DeleteFavourite(favourite, true);
        }
        public RALROZA.Model.Interfaces.UserContent.IFavourite GetFavourite(int index)
        {
            RALROZA.Model.Interfaces.UserContent.IFavourite fave = book.UserContent.GetFavourite(index);
            fave = CompleteFavourite(fave);
            return fave;
        }
        private RALROZA.Model.Interfaces.UserContent.IFavourite CompleteFavourite(RALROZA.Model.Interfaces.UserContent.IFavourite fave)
        {
            fave.Location = book.MetaContent.GetTitlePath("", fave.DocumentId, " / ", MAX_DETAILS_LENGTH, "...", false);
      
            fave.Section = book.MetaContent.GetTitle(fave.DocumentId);
            // A document with no entry in HeaderToSpine gets spine 0, so the lookup never throws
            // KeyNotFoundException.
            fave.Spine = (book.MetaContent.HeaderToSpine.ContainsKey(fave.DocumentId) ? book.MetaContent.HeaderToSpine[fave.DocumentId] : 0);
            return fave;
        }
        public Dictionary<int, RALROZA.Model.Interfaces.UserContent.IFavourite> GetFavourites()
        {
            // Each favourite is keyed by its Id through a cast to IIntValuePair. A favourite that
            // lacks that interface throws InvalidCastException, and duplicate ids make
            // ToDictionary throw ArgumentException.
            return new List<RALROZA.Model.Interfaces.UserContent.IFavourite>( book.UserContent.Favourites).ToDictionary(x => ((IIntValuePair)x).Id, CompleteFavourite);
        }
        public void UpdateFavourite(RALROZA.Model.Interfaces.UserContent.IFavourite favourite)
        {
            // The favourite is stamped with local time before it is handed to user content.
            favourite.LastUpdate = System.DateTime.Now;
            book.UserContent.UpdateFavourite(favourite, true);
        }
        public IEnumerable<ContentExcerpt> GetFavouriteExcerpts(RALROZA.Model.Interfaces.UserContent.IFavourite favourite, int wordPadding)
        {
            // Always returns exactly one excerpt, marked as a highlight, extracted from the range
            // between Position(0, 0) and Position(250, 0) of the document's content.
            return new List<ContentExcerpt>() { new ContentExcerpt() { Content = HighlightManager.ExtractHighlightContent(book.Content.GetDocumentContent(favourite.DocumentId), new ContentRange(new RALROZA.Common.Position(0, 0), new RALROZA.Common.Position(250, 0)), wordPadding, false), IsHighlight = true } };
        }
    }
}
