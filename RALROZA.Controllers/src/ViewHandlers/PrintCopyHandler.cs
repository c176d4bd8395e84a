/*
 * Serves the print and copy routes of a book view. Routes that take document ids check that each
 * id belongs to the book. Every route checks that the title's license carries the print or copy
 * permission bit, and ranged selections have their term count checked against the brand limits
 * before content is printed, a count is reported, or a daily copy allowance is debited. Initialize
 * must run first, because it builds the shared search and content presenters and the user's
 * configuration that every route reads. Content to print goes to a native print handler from the
 * platform factory when one exists; otherwise it is echoed back in the response for the caller to
 * print.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROZA.Controllers;
using RALROZA.Controllers.Interfaces;
using RALROZA.Controllers.Routing;
using RALROZA.Controllers.Requests;

using static RALROZA.Interfaces.Service;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Presenters.Default;
using System.Linq.Expressions;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Common;
using RALROZA.Controllers.DTO;
using RALROZA.Utility.Enums;
using PrintCopy = RALROZA.Controllers.DTO.PrintCopy;
using ContentPermissions = RALROZA.Utility.Enums.SubscriptionContentPermissions;

namespace RALROZA.Controllers.ViewHandlers
{
    // The PrintCopy handler handles all requests for the page where the user can drag
    // over a segment of text to print or copy it.
    public class PrintCopyHandler : BookRouteHandler
    {
        /// <summary>
        /// Built from Book in Initialize. It expands a filter of content ids before terms are
        /// counted in SelectionChanged and FrontendPrint; the preview and print-list routes build
        /// their own search presenter instead.
        /// </summary>
        private SearchPresenter SearchPresenter;
        /// <summary>
        /// Shared presenter used to count terms, resolve the documents between two ids, and build
        /// content segments for printing.
        /// </summary>
        private ContentPresenter ContentPresenter;
        /// <summary>
        /// Configuration for the authorized user. It supplies the per-title license (permission
        /// bits and copy allowance), always reached through VersionInfo[Book.VersionId].TitleId.
        /// </summary>
        private IConfiguration Configuration;
        
        /// <summary>
        /// Must run before any route method, since every route dereferences Configuration and the
        /// ranged routes use the two presenter fields. Each call replaces all three fields.
        /// </summary>
        public override void Initialize(IRequest request)
        {
            // The base call comes first because the presenters and configuration below are built
            // from Book and AuthorizedSession.User.
            base.Initialize(request);

            // Create any presenters or handlers we will need to handle this route
            SearchPresenter = new SearchPresenter(Book);
            ContentPresenter = new ContentPresenter(Book);
            Configuration = ReaderApplication.Current.CommonFactory.CreateConfiguration(AuthorizedSession.User);
        }

        /// <summary>
        /// Reports how many words the current filter selects, next to the print maximum. It refuses
        /// nothing on size; only invalid ids or a missing print permission produce an error.
        /// </summary>
        [ViewRoute("print/selectionChanged")]
        public Response SelectionChanged(Request<PrintSelectionChanged> request)
        {
            PrintSelectionChangedR response = new PrintSelectionChangedR();
            
            PrintSelectionChanged data = request.Data;

            // A null filter, or any id not in EveryDoc, rejects the whole request. An empty filter
            // passes, because Any on an empty sequence is false.
            if (data.Filter == null || data.Filter.Any(x => !Book.MetaContent.EveryDoc.Contains(x)))
            {
                Exception e = new Exception("The request was invalid. Some content IDs in the request were invalid.");
                Log.Error(e);
                return request.ErrorResponse(e);
            }

            // Bitwise test: every bit of CanPrint must be set in ContentPermissions. A failure
            // answers with NotAuthorized rather than the generic error status.
            if ((Configuration.TitleLicenseInfo[Configuration.VersionInfo[Book.VersionId].TitleId].ContentPermissions & 
                (int) ContentPermissions.CanPrint) != (int) ContentPermissions.CanPrint)
            {
                Exception e = new Exception("The request was invalid. Printing is not allowed for this title.");
                Log.Error(e);
                return request.ErrorResponse(Status.NotAuthorized, e);
            }

            // The HashSet drops duplicate ids before inflation, so an id sent twice is passed only
            // once.
            var inflatedFilter = SearchPresenter.InflateFilter(new HashSet<int>(data.Filter));

            int selectedTermCount = ContentPresenter.CountTerms(inflatedFilter);
            
            // Both numbers go back unchanged for the caller to compare; no limit is enforced on
            // this route.
            response.MaxWords = ActiveBrand.PrintMaxWordCount;
            response.Words = selectedTermCount;

            return request.Response(response);
        }

        /// <summary>
        /// Prints whole documents chosen by a filter. It validates the filter like
        /// SelectionChanged, then refuses the request when the counted terms exceed the print
        /// maximum.
        /// </summary>
        [ViewRoute("print/segmentsPrint")]
        public Response FrontendPrint(Request<SegmentsPrint> request)
        {
            SegmentsPrintR response = new SegmentsPrintR();
            SegmentsPrint data = request.Data;

            if (data.Filter == null || data.Filter.Any(x => !Book.MetaContent.EveryDoc.Contains(x)))
            {
                Exception ex = new Exception("The request was invalid. Some content IDs in the request were invalid.");
                Log.Error(ex);
                return request.ErrorResponse(ex);
            }

            if ((Configuration.TitleLicenseInfo[Configuration.VersionInfo[Book.VersionId].TitleId].ContentPermissions &
                (int)ContentPermissions.CanPrint) != (int)ContentPermissions.CanPrint)
            {
                Exception e = new Exception("The request was invalid. Printing is not allowed for this title.");
                Log.Error(e);
                return request.ErrorResponse(Status.NotAuthorized, e);
            }

            var inflatedFilter = SearchPresenter.InflateFilter(new HashSet<int>(data.Filter));

            // The maximum is passed as a second argument to CountTerms. The comparison below still
            // decides refusal from the returned count.
            int selectedTermCount = ContentPresenter.CountTerms(inflatedFilter, ActiveBrand.PrintMaxWordCount);
        
            // Only a count strictly greater than the maximum is refused. For example, with a
            // maximum of 500, a count of 500 prints and 501 is refused.
            if (selectedTermCount > ActiveBrand.PrintMaxWordCount)
            {
                Log.Error("The print request was for more terms than allowed! Request refused. TermCount was: " +
                    selectedTermCount + " Maximum term count was: " + ActiveBrand.PrintMaxWordCount);
                return request.ErrorResponse(new Exception("The print request was for more terms than allowed! Request refused."));
            }

            // Builds the documents for the inflated filter, with highlights when the request asks
            // for them. The third argument is whether the session can manage content review for
            // the default publisher.
            var newDocs = ContentPresenter.GetNewDocuments(inflatedFilter, data.ShowHighlights, AuthorizedSession.CanManageContentReview(AuthorizedSession.DefaultPublisher));

            var newSegments = new List<IContentSegment>();
            foreach (var item in newDocs)
            {
                newSegments.Add(ContentPresenter.CreateContentSegment(item));
            }

            // The factory may return null. In that case the built segments go back in the
            // response; after native printing, an empty list is returned instead of the segments.
            var printHandler = App.PlatformFactory.CreateNativePrintHandler();
            if (printHandler != null)
            {
                printHandler.PrintSegments(newSegments, data.HeadContent);
                response.SelectedSegments = new List<IContentSegment>();
            }
            else
            {
                response.SelectedSegments = newSegments;
            }

            return request.Response(response);
        }

        /// <summary>
        /// Prints a raw text range that runs between two documents. The term count for the range is
        /// computed on the server, but the text printed is the RawContent sent with the request.
        /// </summary>
        [ViewRoute("print/selectionPrint")]
        public Response SelectionPrint(Request<SelectionPrint> request)
        {
            SelectionPrintR response = new SelectionPrintR();
            SelectionPrint data = request.Data;

            // Only the two endpoint ids are checked here; the documents between them come from
            // GetDocumentIDsWithinRange.
            if (!Book.MetaContent.EveryDoc.Contains(data.FirstDocId) || !Book.MetaContent.EveryDoc.Contains(data.SecondDocId))
            {
                Exception e = new Exception("The request was invalid. Some content IDs in the request were invalid.");
                Log.Error(e);
                return request.ErrorResponse(e);
            }

            if ((Configuration.TitleLicenseInfo[Configuration.VersionInfo[Book.VersionId].TitleId].ContentPermissions &
                (int)ContentPermissions.CanPrint) != (int)ContentPermissions.CanPrint)
            {
                Exception e = new Exception("The request was invalid. Printing is not allowed for this title.");
                Log.Error(e);
                return request.ErrorResponse(Status.NotAuthorized, e);
            }

            // Need to figure out count of terms in the selected range
            var selectedDocumentIds = ContentPresenter.GetDocumentIDsWithinRange(data.FirstDocId, data.SecondDocId, Configuration.VersionInfo[Book.VersionId].VersionRef);

            // Counts the whole documents in the range, then subtracts the terms outside the
            // selection: FirstOffset - 1 terms before the start, and the gap between the second
            // document's last position and LastOffset. Example: documents totalling 500 terms,
            // FirstOffset 11, last position 80 and LastOffset 60 give 500 - (10 + 20) = 470.
            int selectedTermCount = ContentPresenter.CountTerms(selectedDocumentIds) - (data.FirstOffset - 1 + Book.MetaContent.AllLastDocPositions[data.SecondDocId] - data.LastOffset);

            if (selectedTermCount > ActiveBrand.PrintMaxWordCount)
            {
                Log.Error("The print request was for more terms than allowed! Request refused. TermCount was: " +
                    selectedTermCount + " Maximum term count was: " + ActiveBrand.PrintMaxWordCount);
                return request.ErrorResponse(new Exception("The print request was for more terms than allowed! Request refused."));
            }
            
            var printHandler = App.PlatformFactory.CreateNativePrintHandler();
            if(printHandler != null)
            {
                printHandler.PrintSelection(data.RawContent, data.HeadContent);
                // After native printing, RawPrint is null, so no content is echoed back.
                response.RawPrint = null;
            }
            else
            {
                response.RawPrint = data.RawContent;
            }

            return request.Response(response);
        }
    
        /// <summary>
        /// Approves or refuses copying a range and debits a per-title daily allowance of terms.
        /// Steps: validate the ids and offsets, check the copy bit, count the selected terms, reset
        /// the allowance on a new UTC day, then compare and persist.
        /// </summary>
        [ViewRoute("print/copyRequested")]
        public Response CopyRequested(Request<PrintCopy.CopyRequested> request)
        {
            PrintCopy.CopyRequestedR response = new PrintCopy.CopyRequestedR();
            PrintCopy.CopyRequested data = request.Data;

            if (!Book.MetaContent.EveryDoc.Contains(data.FirstDocId) || !Book.MetaContent.EveryDoc.Contains(data.SecondDocId))
            {
                Exception e = new Exception("The request was invalid. Some content IDs in the request were invalid.");
                Log.Error(e);
                return request.ErrorResponse(Status.DataInvalid, e);
            }

            // Negative offsets are rejected before the term arithmetic below uses them.
            if (data.FirstOffset < 0 || data.LastOffset < 0)
            {
                Exception e = new Exception("The request was invalid. One or both offsets is negative.");
                Log.Error(e);
                return request.ErrorResponse(Status.DataInvalid, e);
            }

            // Read once, so the same license object is tested for permission, reset, and compared
            // against below.
            RALROZA.Model.Interfaces.Configuration.ITitleLicense license = Configuration.TitleLicenseInfo[Configuration.VersionInfo[Book.VersionId].TitleId];

            if ((license.ContentPermissions & (int)ContentPermissions.CanCopy) != (int)ContentPermissions.CanCopy)
            {
                Exception e = new Exception("The request was invalid. Copying is not allowed for this title.");
                Log.Error(e);
                return request.ErrorResponse(Status.NotAuthorized, e);
            }

            // Need to figure out count of terms in the selected range
            var selectedDocumentIds = ContentPresenter.GetDocumentIDsWithinRange(data.FirstDocId, data.SecondDocId, Configuration.VersionInfo[Book.VersionId].VersionRef);
            
            // Uses the same trimming formula as SelectionPrint. For example, a range of 500 terms
            // with FirstOffset 1, last position 80 and LastOffset 80 counts all 500.
            int selectedTermCount = ContentPresenter.CountTerms(selectedDocumentIds) - (data.FirstOffset - 1 + Book.MetaContent.AllLastDocPositions[data.SecondDocId] - data.LastOffset);

            // A negative result comes when the offsets trim more terms than the range holds.
            // Example: a range of 50 terms with FirstOffset 61 already subtracts 60.
            if (selectedTermCount < 0)
            {
                Exception e = new Exception("The request was invalid. The selected term count is negative.");
                Log.Error(e);
                return request.ErrorResponse(Status.DataInvalid, e);
            }
            // This only logs. Approval is decided by the allowance comparison below, not by this
            // check.
            if(selectedTermCount > ActiveBrand.CopyMaxWordCountDaily)
            {
                Log.Error("The copy request was for more terms than allowed! Request refused. TermCount was: " +
                    selectedTermCount + " Daily max copy term count is: " + ActiveBrand.CopyMaxWordCountDaily);
            }

            // Check to see if the license can support copying that many terms...
            if (license.LastCopyRequest.Day != DateTime.UtcNow.Day ||
               (license.LastCopyRequest.Month != DateTime.UtcNow.Month || license.LastCopyRequest.Year != DateTime.UtcNow.Year)
            )
            {
                // When LastCopyRequest falls on a different UTC day, month or year than now, the
                // allowance restarts at the daily maximum before this request is debited. On the
                // same day, the remaining count carries over.
                license.RemainingCopyTerms = ActiveBrand.CopyMaxWordCountDaily;
            }

            // Example: with 300 remaining, a request for 350 is refused, InitialRemainingWords is
            // 300 and RemainingWords carries the requested 350. A request for 120 is approved and
            // leaves 180.
            if ((license.RemainingCopyTerms - selectedTermCount) < 0)
            {
                response.RequestApproved = false;
                response.InitialRemainingWords = license.RemainingCopyTerms;
                response.RemainingWords = selectedTermCount;
            }
            else
            {
                response.RequestApproved = true;
                response.InitialRemainingWords = license.RemainingCopyTerms;
                response.RemainingWords = license.RemainingCopyTerms - selectedTermCount;
                // Only approved requests are written back, with the new remaining count for this
                // title id.
                Configuration.UpdateCopyLicense(response.RemainingWords, Configuration.VersionInfo[Book.VersionId].TitleId);
            }

            return request.Response(response);
        }

        /// <summary>
        /// Answers whether a ranged selection may be printed and returns the counts; nothing is
        /// printed here.
        /// </summary>
        [ViewRoute("print/printSelectionRequested")]
        public Response PrintSelectionRequested(Request<PrintCopy.PrintSelectionRequest> request)
        {
            PrintCopy.PrintSelectionRequestR response = new PrintCopy.PrintSelectionRequestR();
            PrintCopy.PrintSelectionRequest data = request.Data;

            if (!Book.MetaContent.EveryDoc.Contains(data.FirstDocId) || !Book.MetaContent.EveryDoc.Contains(data.SecondDocId))
            {
                Exception e = new Exception("The request was invalid. Some content IDs in the request were invalid.");
                Log.Error(e);
                return request.ErrorResponse(Status.DataInvalid, e);
            }
            
            if (data.FirstOffset < 0 || data.LastOffset < 0)
            {
                Exception e = new Exception("The request was invalid. One or both offsets is negative.");
                Log.Error(e);
                return request.ErrorResponse(Status.DataInvalid, e);
            }

            if ((Configuration.TitleLicenseInfo[Configuration.VersionInfo[Book.VersionId].TitleId].ContentPermissions &
                    (int)ContentPermissions.CanPrint) != (int)ContentPermissions.CanPrint)
            {
                Exception e = new Exception("The request was invalid. Printing is not allowed for this title.");
                Log.Error(e);
                return request.ErrorResponse(Status.NotAuthorized, e);
            }

            var selectedDocumentIds = ContentPresenter.GetDocumentIDsWithinRange(data.FirstDocId, data.SecondDocId, Configuration.VersionInfo[Book.VersionId].VersionRef);

            // Uses the same trimming formula as SelectionPrint and CopyRequested: whole-range
            // count minus the terms before FirstOffset and after LastOffset.
            int selectedTermCount = ContentPresenter.CountTerms(selectedDocumentIds) - (data.FirstOffset - 1 + Book.MetaContent.AllLastDocPositions[data.SecondDocId] - data.LastOffset);

            if (selectedTermCount < 0)
            {
                Exception e = new Exception("The request was invalid. The selected term count is negative.");
                Log.Error(e);
                return request.ErrorResponse(Status.DataInvalid, e);
            }

            // This only logs. The returned RequestApproved flag carries the decision.
            if (selectedTermCount > ActiveBrand.PrintMaxWordCount)
            {
                Exception e = new Exception("The print request was for more terms than allowed! Request refused. TermCount was: " +
                                   selectedTermCount + " Daily max copy term count is: " + ActiveBrand.PrintMaxWordCount);
                Log.Error(e.Message, e);
            }

            response.MaxWords = ActiveBrand.PrintMaxWordCount;
            // Strict less-than: with a maximum of 500, a selection of 499 is approved and one of
            // exactly 500 is not, whereas FrontendPrint lets a count equal to the maximum through.
            response.RequestApproved = selectedTermCount < ActiveBrand.PrintMaxWordCount;
            response.SelectedWords = selectedTermCount;
            return request.Response(response);
        }
    
        /// <summary>
        /// Builds preview models for the listed annotations: the annotation, excerpts, its type and
        /// a breadcrumb trail of titles. Annotations over the print term limit, or a title without
        /// print permission, stop the whole batch.
        /// </summary>
        [ViewRoute("print/requestAnnotationPrintPreviews")]
        public Response RequestAnnotationPrintPreviews(Request<PrintCopy.RequestAnnotationPrintPreviews> request)
        {
            PrintCopy.RequestAnnotationPrintPreviewsR response = new PrintCopy.RequestAnnotationPrintPreviewsR();
            PrintCopy.RequestAnnotationPrintPreviews data = request.Data;

            // Exceptions thrown inside, including the checks below, are logged and returned as a
            // generic ErrorResponse. Only the permission failure returns NotAuthorized directly.
            try
            {
                if (Book == null)
                {
                    throw new Exception("The book cannot be null when calling this route.");
                }

                var annoPresenter = new AnnotationPresenter();
                // The presenter is loaded with Book before any of the counting, lookup or excerpt
                // calls below.
                annoPresenter.LoadBook(Book);

                // Make sure all annotations are under the maximum term count allowed for printing...
                if (data.AnnotationIDs.Any(x => annoPresenter.CountAnnotationTerms(x) > ActiveBrand.PrintMaxWordCount))
                {
                    // The term-count check runs before the permission check. A null AnnotationIDs
                    // also ends in the catch, since Any throws ArgumentNullException on a null
                    // source.
                    throw new Exception("One or more annotations has more words than are allowed for printing.");
                }

                if ((Configuration.TitleLicenseInfo[Configuration.VersionInfo[Book.VersionId].TitleId].ContentPermissions & (int)ContentPermissions.CanPrint) != (int)ContentPermissions.CanPrint)
                {
                    Exception e = new Exception("The request was invalid. Printing is not allowed for this title.");
                    Log.Error(e);
                    return request.ErrorResponse(Status.NotAuthorized, e);
                }

                List<PrintCopy.AnnotationPrintModel> formattedModels = new List<PrintCopy.AnnotationPrintModel>();
                foreach(var annoID in data.AnnotationIDs)
                {
                    var anno = annoPresenter.GetAnnotation(annoID);
                    // Only the first range is used, and only for its DocId in the breadcrumbs. An
                    // annotation with no ranges throws, and that fails the whole batch.
                    var anRange = annoPresenter.GetAnnotationRangesForAnnotation(annoID).FirstOrDefault();
                    if(anRange == null)
                    {
                        throw new Exception("First range was invalid. Cannot continue. Anno ID was " + annoID);
                    }
                    PrintCopy.AnnotationPrintModel printModel = new PrintCopy.AnnotationPrintModel()
                    {
                        Annotation = anno,
                        Excerpts = annoPresenter.GetAnnotationExcerpts(anno, 10),
                        AnnotationType = annoPresenter.GetAnnotationTypeForAnnotation(anno),
                        BreadCrumbs = Book.MetaContent.GetTitlePath("", anRange.DocId, "/", 50, "...", true)
                    };
                    // Models are added in the order of AnnotationIDs, so the response keeps the
                    // request's order.
                    formattedModels.Add(printModel);
                }
                response.FormattedAnnotations = formattedModels;

            }
            catch (Exception e)
            {
                Log.Error("Could not fetch anno preview", e);
                return request.ErrorResponse(e);
            }

            return request.Response(response);
        }
    
        /// <summary>
        /// Builds preview models for the listed favourites: the favourite, its excerpts and a
        /// breadcrumb trail from its document. Only the print permission gates this route.
        /// </summary>
        [ViewRoute("print/requestFavouritePrintPreviews")]
        public Response RequestFavouritePrintPreviews(Request<PrintCopy.RequestFavouritePrintPreviews> request)
        {
            PrintCopy.RequestFavouritePrintPreviewsR response = new PrintCopy.RequestFavouritePrintPreviewsR();
            PrintCopy.RequestFavouritePrintPreviews data = request.Data;

            try
            {
                if (Book == null)
                {
                    throw new Exception("The book cannot be null when calling this route.");
                }

                var favPresenter = new FavouritePresenter(Book);

                if ((Configuration.TitleLicenseInfo[Configuration.VersionInfo[Book.VersionId].TitleId].ContentPermissions & (int)ContentPermissions.CanPrint) != (int)ContentPermissions.CanPrint)
                {
                    Exception e = new Exception("The request was invalid. Printing is not allowed for this title.");
                    Log.Error(e);
                    return request.ErrorResponse(Status.NotAuthorized, e);
                }

                List<PrintCopy.FavouritePrintModel> formattedModels = new List<PrintCopy.FavouritePrintModel>();
                foreach (var favID in data.FavouriteIDs)
                {
                    var favAnno = favPresenter.GetFavourite(favID);
                    
                    // The breadcrumb trail starts from the favourite's own DocumentId. Unlike the
                    // annotation preview, no term count is checked on this path.
                    PrintCopy.FavouritePrintModel printModel = new PrintCopy.FavouritePrintModel()
                    {
                        Favourite = favAnno,
                        Excerpts = favPresenter.GetFavouriteExcerpts(favAnno, 100),
                        BreadCrumbs = Book.MetaContent.GetTitlePath("", favAnno.DocumentId, "/", 50, "...", true)
                    };
                    formattedModels.Add(printModel);
                }
                response.FormattedFavourites = formattedModels;

            }
            catch (Exception e)
            {
                Log.Error("Could not fetch favo preview", e);
                return request.ErrorResponse(e);
            }

            return request.Response(response);
        }
    
        /// <summary>
        /// Returns the search headers to preview for printing, with the caller's sorting, plus
        /// whether the view is collapsed.
        /// </summary>
        [ViewRoute("print/requestSearchPrintPreviews")]
        public Response RequestSearchPrintPreviews(Request<PrintCopy.RequestSearchPrintPreviews> request)
        {
            PrintCopy.RequestSearchPrintPreviewsR response = new PrintCopy.RequestSearchPrintPreviewsR();
            PrintCopy.RequestSearchPrintPreviews data = request.Data;

            try
            {
                if (Book == null)
                {
                    throw new Exception("The book cannot be null when calling this route.");
                }

                var searchPresenter = new SearchPresenter(Book);

                if ((Configuration.TitleLicenseInfo[Configuration.VersionInfo[Book.VersionId].TitleId].ContentPermissions & (int)ContentPermissions.CanPrint) != (int)ContentPermissions.CanPrint)
                {
                    Exception e = new Exception("The request was invalid. Printing is not allowed for this title.");
                    Log.Error(e);
                    return request.ErrorResponse(Status.NotAuthorized, e);
                }

                // IsCollapsed depends only on the requested view mode. The headers below are
                // fetched the same way in both modes.
                response.IsCollapsed = data.SearchViewMode == SearchViewMode.Collapsed;
                response.FormattedSearch = searchPresenter.GetNextSearchHeaders(-1, 100, data.SearchSorting);
            }
            catch (Exception e)
            {
                Log.Error("Could not fetch anno preview", e);
                return request.ErrorResponse(e);
            }

            return request.Response(response);
        }
    
        /// <summary>
        /// Prints a formatted payload sent by the caller for a set of annotations. Before printing,
        /// the server re-checks each listed annotation's term count against the print maximum, then
        /// the title's print permission.
        /// </summary>
        [ViewRoute("print/printAnnotations")]
        public Response PrintAnnotations(Request<PrintCopy.PrintAnnotations> request)
        {
            PrintCopy.PrintAnnotationsR response = new PrintCopy.PrintAnnotationsR();
            PrintCopy.PrintAnnotations data = request.Data;

            try
            {
                if (Book == null)
                {
                    throw new Exception("The book cannot be null when calling this route.");
                }

                var annoPresenter = new AnnotationPresenter();
                annoPresenter.LoadBook(Book);

                // Make sure all annotations are under the maximum term count allowed for printing...
                if (data.AnnotationIDs.Any(x => annoPresenter.CountAnnotationTerms(x) > ActiveBrand.PrintMaxWordCount))
                {
                    // Thrown into the catch below, so one oversized annotation refuses the whole
                    // print with a generic error status.
                    throw new Exception("One or more annotations has more words than are allowed for printing.");
                }

                if ((Configuration.TitleLicenseInfo[Configuration.VersionInfo[Book.VersionId].TitleId].ContentPermissions & (int)ContentPermissions.CanPrint) != (int)ContentPermissions.CanPrint)
                {
                    Exception e = new Exception("The request was invalid. Printing is not allowed for this title.");
                    Log.Error(e);
                    return request.ErrorResponse(Status.NotAuthorized, e);
                }

                // When a native handler exists, the payload is printed there and RawContent comes
                // back empty. Otherwise, the payload itself is returned for the caller to print.
                var printHandler = App.PlatformFactory.CreateNativePrintHandler();
                if (printHandler != null)
                {
                    printHandler.PrintFormattedPayload(data.FormattedPrintPayload);
                    response.RawContent = "";
                }
                else
                {
                    response.RawContent = data.FormattedPrintPayload;
                }
            }
            catch (Exception e)
            {
                Log.Error("Could not fetch preview");
                return request.ErrorResponse(e);
            }

            return request.Response(response);
        }
    
        /// <summary>
        /// Prints a formatted favourites payload sent by the caller. The title's print permission
        /// is the only check made before printing.
        /// </summary>
        [ViewRoute("print/printFavourites")]
        public Response PrintFavourites(Request<PrintCopy.PrintFavourites> request)
        {
            PrintCopy.PrintFavouritesR response = new PrintCopy.PrintFavouritesR();
            PrintCopy.PrintFavourites data = request.Data;

            try
            {
                if (Book == null)
                {
                    throw new Exception("The book cannot be null when calling this route.");
                }

                var favPresenter = new FavouritePresenter(Book);

                if ((Configuration.TitleLicenseInfo[Configuration.VersionInfo[Book.VersionId].TitleId].ContentPermissions & (int)ContentPermissions.CanPrint) != (int)ContentPermissions.CanPrint)
                {
                    Exception e = new Exception("The request was invalid. Printing is not allowed for this title.");
                    Log.Error(e);
                    return request.ErrorResponse(Status.NotAuthorized, e);
                }

                // This step matches PrintAnnotations: native print with empty RawContent, or the
                // payload echoed back when the factory returns null.
                var printHandler = App.PlatformFactory.CreateNativePrintHandler();
                if (printHandler != null)
                {
                    printHandler.PrintFormattedPayload(data.FormattedPrintPayload);
                    response.RawContent = "";
                }
                else
                {
                    response.RawContent = data.FormattedPrintPayload;
                }
            }
            catch (Exception e)
            {
                Log.Error("Could not fetch preview");
                return request.ErrorResponse(e);
            }

            return request.Response(response);
        }
        
        /// <summary>
        /// Prints a formatted search-results payload sent by the caller. Only the book being
        /// present and the title's print permission are checked.
        /// </summary>
        [ViewRoute("print/printSearches")]
        public Response PrintSearches(Request<PrintCopy.PrintSearches> request)
        {
            PrintCopy.PrintSearchesR response = new PrintCopy.PrintSearchesR();
            PrintCopy.PrintSearches data = request.Data;

            try
            {
                if (Book == null)
                {
                    throw new Exception("The book cannot be null when calling this route.");
                }

                var searchPresenter = new SearchPresenter(Book);

                if ((Configuration.TitleLicenseInfo[Configuration.VersionInfo[Book.VersionId].TitleId].ContentPermissions & (int)ContentPermissions.CanPrint) != (int)ContentPermissions.CanPrint)
                {
                    Exception e = new Exception("The request was invalid. Printing is not allowed for this title.");
                    Log.Error(e);
                    return request.ErrorResponse(Status.NotAuthorized, e);
                }

                // Same native-or-echo step as the other payload routes: RawContent is empty after
                // native printing, otherwise it holds the payload.
                var printHandler = App.PlatformFactory.CreateNativePrintHandler();
                if (printHandler != null)
                {
                    printHandler.PrintFormattedPayload(data.FormattedPrintPayload);
                    response.RawContent = "";
                }
                else
                {
                    response.RawContent = data.FormattedPrintPayload;
                }
            }
            catch (Exception e)
            {
                Log.Error("Could not fetch preview");
                return request.ErrorResponse(e);
            }

            return request.Response(response);
        }
    }
}
