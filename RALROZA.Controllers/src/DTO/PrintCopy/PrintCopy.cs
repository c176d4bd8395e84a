/*
 * Request and response pairs for copying and printing. Copy and print-selection requests mark a
 * selection by two document ids and two offsets. Annotation, favourite and search print requests
 * send a formatted payload, and their responses return RawContent as a string. Preview requests
 * return model lists: annotation and favourite items bundle the item with excerpts and a
 * breadcrumb string, while search previews return ISearchHeader items.
 */
using RALROZA.Common;
using System;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO.PrintCopy
{
    /// <summary>
    /// Selection bounds as two document ids and two offsets; nothing here checks that the pair is
    /// ordered.
    /// </summary>
    public class CopyRequested
    {
        public int FirstDocId { get; set; }

        public int SecondDocId { get; set; }

        public int FirstOffset { get; set; }

        public int LastOffset { get; set; }
    }

    /// <summary>
    /// Returns an approval flag alongside two separate word counts, InitialRemainingWords and
    /// RemainingWords.
    /// </summary>
    public class CopyRequestedR
    {
        public bool RequestApproved { get; set; }

        public int InitialRemainingWords { get; set; }

        public int RemainingWords { get; set; }
    }

    public class PrintAnnotations
    {
        public string FormattedPrintPayload { get; set; }

        public IEnumerable<int> AnnotationIDs { get; set; }
    }

    public class PrintAnnotationsR
    {
        public string RawContent { get; set; }
    }

	public class PrintFavourites
	{
		public string FormattedPrintPayload { get; set; }

		public IEnumerable<int> FavouritesIDs { get; set; }
	}

	public class PrintFavouritesR
	{
		public string RawContent { get; set; }
	}

	public class PrintSearches
	{
		public string FormattedPrintPayload { get; set; }

		public Utility.Enums.SearchSorting SearchSorting { get; set; }

        /// <summary>
        /// XResults is a plain int; no range is checked by this type.
        /// </summary>
        public int XResults { get; set; }
	}

	public class PrintSearchesR
	{
		public string RawContent { get; set; }
	}

    /// <summary>
    /// Same four bounds as CopyRequested; the response reports SelectedWords next to MaxWords with
    /// an approval flag.
    /// </summary>
    public class PrintSelectionRequest
    {
        public int FirstDocId { get; set; }

        public int SecondDocId { get; set; }

        public int FirstOffset { get; set; }

        public int LastOffset { get; set; }
    }

    public class PrintSelectionRequestR
    {
        public bool RequestApproved { get; set; }

        public int MaxWords { get; set; }

        public int SelectedWords { get; set; }
    }

    public class RequestAnnotationPrintPreviews
    {
        /// <summary>
        /// Exposed as a public mutable List field, not a property like most members in this file.
        /// </summary>
        public List<int> AnnotationIDs;
    }

    public class RequestAnnotationPrintPreviewsR
    {
        public IEnumerable<AnnotationPrintModel> FormattedAnnotations { get; set; }
    }

    public class AnnotationPrintModel
    {
        public Model.Interfaces.UserContent.IAnnotation Annotation { get; set; }

        public Model.Interfaces.UserContent.IAnnotationType AnnotationType { get; set; }

        public IEnumerable<global::Interfaces.Views.IContentExcerpt> Excerpts { get; set; }

        public string BreadCrumbs { get; set; }
    }

	public class RequestFavouritePrintPreviews
	{
		public List<int> FavouriteIDs;
	}

	public class RequestFavouritePrintPreviewsR
	{
		public IEnumerable<FavouritePrintModel> FormattedFavourites { get; set; }
	}

	public class FavouritePrintModel
	{
		public Model.Interfaces.UserContent.IFavourite Favourite { get; set; }

		public IEnumerable<global::Interfaces.Views.IContentExcerpt> Excerpts { get; set; }

		public string BreadCrumbs { get; set; }
	}

	/// <summary>
	/// Three public fields choose the view mode, sorting and result count for the search preview.
	/// </summary>
	public class RequestSearchPrintPreviews
	{
		public Utility.Enums.SearchViewMode SearchViewMode;

        public Utility.Enums.SearchSorting SearchSorting;

        public int XResults;
	}

	public class RequestSearchPrintPreviewsR
	{
		public IEnumerable<global::Interfaces.Views.ISearchHeader> FormattedSearch { get; set; }

		public bool IsCollapsed { get; set; }
	}

	/// <summary>
	/// Concrete ISearchHeader with excerpts, position flags, relevancy, hit count, rank, title,
	/// path and header type. Because FormattedSearch is typed as a sequence of ISearchHeader,
	/// instances of this class can be placed in it.
	/// </summary>
	public class SearchPrintModel: global::Interfaces.Views.ISearchHeader
	{
		public IEnumerable<global::Interfaces.Views.IContentExcerpt> Excerpts { get; set; }

		public int Index { get; set; }

		public int ItemId { get; set; }

		public double Relevancy { get; set; }

		public int HitTermCount { get; set; }

		public bool IsFirst { get; set; }

		public bool IsLast { get; set; }

		public string Path { get; set; }

		public int Rank { get; set; }

		public string Title { get; set; }

		public int MoreCount { get; set; }

		public Utility.Enums.SearchHeaderType HeaderType { get; set; }
	}
}
