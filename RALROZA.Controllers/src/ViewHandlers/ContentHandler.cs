/*
 * Serves the content-reading routes for the current book: it streams batches of content segments
 * for scrolling, opens a window of documents around a target, and builds outbound links, previews
 * and existence checks. Initialize must run before any route, because every route that renders
 * content goes through the ContentPresenter created there for the current Book. Flow sends each
 * batch to InternalAppend or InternalPrepend. Navigate, GetLastPosition and HandleLink (through a
 * redirect to content/navigate) reach InternalNavigate, which settles the target head and then
 * loads up to 20 documents on each side of it. Validation failures are logged and returned as
 * error responses; InternalNavigate signals them by throwing.
 */
using RALROZA.Common;
using RALROZA.Controllers.Interfaces;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Presenters.Default;
using RALROZA.Utility.Enums;
using RALROZA.Views.Interfaces;
using RALROZA.Controllers.DTO.Content;
using RALROZA.Utility;
using System.Collections.Generic;
using System;
using ContentSegment = RALROZA.Model.ContentSegment;
using System.Linq;
using System.Threading;

namespace RALROZA.Controllers.ViewHandlers
{
    /// <summary>
    /// Route handler whose public methods are bound to "content/..." view routes and need no
    /// authorization level.
    /// </summary>
    public class ContentHandler : BookRouteHandler
    {
        /// <summary>
        /// Null until Initialize runs; each route that renders or looks up content goes through
        /// this presenter.
        /// </summary>
        private ContentPresenter Presenter;

        public override void Initialize(IRequest request)
        {
            base.Initialize(request);
            // Created after base.Initialize, so the presenter is bound to the Book value present
            // at that point.
            Presenter = new ContentPresenter(Book);
        }

        [ViewRoute("content/flow", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response Flow(Request<ObdevexMessage> request)
        {
            if (Book == null)
            {
                return request.StatusResponse<ObdevexMessage>(Status.InsufficientParams);
            }

            if (App.Platform == Platform.iOS)
            {
                // Adds a fixed half-second pause on iOS only, and it holds the request thread
                // while waiting.
                Thread.Sleep(500);
            }
            var batchList = new List<ObdevexBatch<ContentSegment>>();

            foreach (var batch in request.Data.Batches)
            {
                // A batch is accepted only if its action is Unkown, Prepend or Append, both spine
                // ids lie in 0..MaxSpineId inclusive, and its size is not negative. For example,
                // with MaxSpineId 50 a TargetMainId of 51 is rejected. One bad batch fails the
                // whole request, and batches already built are discarded.
                if (!new ObdevexAction[] { ObdevexAction.Unkown, ObdevexAction.Prepend, ObdevexAction.Append }.Contains(batch.Action) ||
                    batch.AnchorMainId < 0 || batch.AnchorMainId > Book.MetaContent.MaxSpineId || batch.TargetMainId < 0 || batch.TargetMainId > Book.MetaContent.MaxSpineId || batch.BatchSize < 0)
                {
                    var e = new Exception("The batch was not in a proper format.");
                    Service.Log.Error(e);
                    return request.ErrorResponse(e);
                }
                switch (batch.Action)
                {
                    // Unkown is served the same way as Append.
                    case ObdevexAction.Append:
                    case ObdevexAction.Unkown:
                        batchList.Add(InternalAppend(batch));
                        break;
                    case ObdevexAction.Prepend:
                        batchList.Add(InternalPrepend(batch));
                        break;
                }
            }

            // The incoming batches are replaced by the filled ones, and the request payload itself
            // is sent back as the response.
            request.Data.Batches = batchList;

            return request.Response(request.Data);
        }

        [ViewRoute("content/getLastPosition", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response GetLastPosition(Request<DTO.Content.ContentNavigation> request)
        {
            // The closure position's Key and Value become the head and relative offset of a
            // relative navigation. Unlike Navigate, this route has no catch, so a failure inside
            // InternalNavigate leaves this method as an exception.
            var closure = new ActionPresenter(Book).GetLastAppClosurePosition();
            return request.Response(InternalNavigate(NavigationRequest.ToRelativeOffset(closure.Key, closure.Value)));
        }

        [ViewRoute("content/convertPersistentDoc", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response ConvertPersistentDoc(Request<DTO.Content.ConvertPersistentDoc> request)
        {
            var response = new DTO.Content.ConvertPersistentDocR();
            var input = request.Data;
            // Maps a persistent document reference to a header id and converts it to int for the
            // response.
            response.HeadId = Convert.ToInt32(Book.MetaContent.TranslatePersistentDocToHeader(input.PersistentDoc));
            return request.Response(response);
        }

        [ViewRoute("content/createExternalLink", AuthorizationLevel.None, AuthorizationLevel.None)]
		public Response CreateExternalLink(Request<DTO.Content.CreateExternalLink> request)
		{
			var response = new DTO.Content.CreateExternalLinkR();
			var input = request.Data;
            // Both documents must exist, and each offset must lie between 0 and that document's
            // last position inclusive. Because || short-circuits, AllLastDocPositions is only
            // indexed after the EveryDoc check for that id has passed.
            if (!Book.MetaContent.EveryDoc.Contains(input.FirstDocId) ||
               !Book.MetaContent.EveryDoc.Contains(input.SecondDocId) ||
                input.FirstOffset < 0 || input.FirstOffset > Book.MetaContent.AllLastDocPositions[input.FirstDocId] ||
                input.SecondOffset < 0 || input.SecondOffset > Book.MetaContent.AllLastDocPositions[input.SecondDocId])
            {
                var e = new Exception("The link parameters were invalid and could not be created");
                Service.Log.Error(e);
                return request.ErrorResponse(e);
            }
            var conf = App.CommonFactory.CreateConfiguration(AuthorizedSession.User);
            // When both ends are identical, for example doc 12 offset 5 to doc 12 offset 5, an id
            // navigation to the document is built and the offset is not carried. Doc 12 offset 5
            // to doc 12 offset 9 instead yields a range navigation.
            if (input.FirstOffset == input.SecondOffset && input.FirstDocId == input.SecondDocId)
            {
                response.Url = ExternalLinkingPayload.CreateIdNavigation(ActiveBrand.BrandKey, conf.VersionInfo[Book.VersionId].TitleRef, conf.VersionInfo[Book.VersionId].VersionRef, input.FirstDocId)
                    .BuildURL(App.AppBranding.LinkingSiteUrl);
            }
            else
            {
                response.Url = ExternalLinkingPayload.CreateRangeNavigation(ActiveBrand.BrandKey, conf.VersionInfo[Book.VersionId].TitleRef, conf.VersionInfo[Book.VersionId].VersionRef, input.FirstDocId, input.FirstOffset, input.SecondDocId, input.SecondOffset)
                    .BuildURL(App.AppBranding.LinkingSiteUrl);
            }

            return request.Response(response);
		}

        [ViewRoute("content/headExists", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response HeadExists(Request<DTO.Content.HeadExists> request)
        {
            var response = new DTO.Content.HeadExistsR();
            var input = request.Data;
            // Only reports membership in EveryDoc; nothing is loaded.
            response.Exists = Book.MetaContent.EveryDoc.Contains(input.HeadId);

            return request.Response(response);
        }

        [ViewRoute("content/getUCPreview", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response GetUCPreview(Request<DTO.Content.GetUCPreview> request)
        {
            var response = new DTO.Content.GetUCPreviewR();
            var input = request.Data;

            var result = new List<IContentSegment>();
            IContentSegment popup = null;
            try
            {
                // Item1 is the sequence of readers for the preview body, and Item2 an optional
                // popup reader. Any exception while fetching or converting them is logged and
                // returned as an error response instead of a partial preview.
                var segments = Presenter.GetUCPreview(input.AnnotationId, input.FavouriteId);
                foreach (var reader in segments.Item1)
                {
                    result.Add(Presenter.CreateContentSegment(reader));
                }
                if (segments.Item2 != null)
                {
                    popup = Presenter.CreateContentSegment(segments.Item2);
                }
                response.Preview = result;
                response.PreviewPopup = popup;
                if (popup != null)
                {
                    // The parent document is looked up only when a popup exists, so
                    // PreviewPopupParent stays unset otherwise.
                    response.PreviewPopupParent = Presenter.GetParentDoc(popup, AuthorizedSession.CanManageContentReview(AuthorizedSession.DefaultPublisher));
                }
            }
            catch (Exception e)
            {
                Service.Log.Error($"Could not fetch preview");
                return request.ErrorResponse(e);
            }
            return request.Response(response);
        }

        [ViewRoute("content/getContentSegments", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response GetContentSegments(Request<DTO.Content.ContentGetSegments> request)
        {
            var response = new DTO.Content.ContentGetSegmentsR();
            var input = request.Data;


            // All-or-nothing check: one unknown id rejects the whole request, and the full id list
            // is written to the log.
            if (input.DocIds.Any(x => !Book.MetaContent.EveryDoc.Contains(x)))
            {
                Service.Log.Error($"The segment request contained invalid documents. Array was: {{{string.Join(",", input.DocIds)}}}");
                return request.ErrorResponse(new Exception("The request was invalid"));
            }

            var result = new List<IContentSegment>();
            // Segments are converted and returned in the order the presenter yields them.
            var segs = Presenter.GetNewDocuments(input.DocIds, input.ShouldHighlight, AuthorizedSession.CanManageContentReview(AuthorizedSession.DefaultPublisher));
            foreach (var reader in segs)
            {
                result.Add(Presenter.CreateContentSegment(reader));
            }
            response.Segments = result;
            return request.Response(response);
        }

        /// <summary>
        /// Reverses the documents from GetPreviousDocuments before feeding them to the batch, the
        /// same treatment InternalNavigate gives documents placed ahead of its target.
        /// </summary>
        private ObdevexBatch<ContentSegment> InternalPrepend(ObdevexBatch batch)
        {

            return batch.Feed(Presenter.GetPreviousDocuments(batch.TargetMainId, batch.BatchSize, AuthorizedSession.CanManageContentReview(AuthorizedSession.DefaultPublisher)).Select(R => Presenter.CreateContentSegment(R) as ContentSegment).Reverse());
        }

        private ObdevexBatch<ContentSegment> InternalAppend(ObdevexBatch batch)
        {
            // Passes null for link ranges, so appended documents are loaded without link
            // highlighting.
            return batch.Feed(Presenter.GetNextDocuments(batch.TargetMainId, batch.BatchSize, AuthorizedSession.CanManageContentReview(AuthorizedSession.DefaultPublisher), null).Select(R => Presenter.CreateContentSegment(R) as ContentSegment));
        }

        [ViewRoute("content/navigate", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response Navigate(Request<NavigationRequest> request)
        {
            try
            {
                return request.Response(InternalNavigate(request.Data));
            }
            catch (Exception e)
            {
                Service.Log.Error($"Could not execute navigation!", e);
                return request.ErrorResponse(e);
            }
        }

        /// <summary>
        /// Resolves a target head from the request type, an optional link range and an optional hit
        /// direction. It redirects to the parent when the target is off the spine, then builds a
        /// node window around the loaded document. It throws on an invalid range or a nonexistent
        /// final target.
        /// </summary>
        private DTO.Content.ContentNavigationR InternalNavigate(NavigationRequest request)
        {
            var response = new DTO.Content.ContentNavigationR();
            var ranged = !(request.NavigationRange is null);
            var target = request.HeadId;
            var appendOffset = 0;
            // Annotation and Favourite requests ignore HeadId and start from the first head of
            // that annotation or favourite.
            if (request.Type == NavigationRequestType.Annotation)
            {
                target = Presenter.GetFirstAnnotationHead(request.AnnoId);
            }
            else if (request.Type == NavigationRequestType.Favourite)
            {
                target = Presenter.GetFirstFavouriteHead(request.FavId);
            }
            if (request.Type == NavigationRequestType.Relative)
            {
                // An offset outside 0..100 is logged and reset to 0 instead of rejected. The
                // request is changed, so the response echoes 0; for example, 150 comes back as 0.
                if (request.RelativeOffset < 0 || request.RelativeOffset > 100)
                {
                    Service.Log.Error("The supplied offset was invalid! Should be > 0 and < 100. Given value was: " + request.RelativeOffset);
                    request.RelativeOffset = 0;
                }
            }
            IEnumerable<LinkRange> ranges = new List<LinkRange>();
            if (ranged)
            {
                // The same existence and inclusive bounds checks as CreateExternalLink, applied to
                // both ends of the navigation range.
                if (!Book.MetaContent.EveryDoc.Contains(request.NavigationRange.StartHeadId) ||
                    !Book.MetaContent.EveryDoc.Contains(request.NavigationRange.EndHeadId) ||
                    request.NavigationRange.StartTermIndex < 0 || request.NavigationRange.StartTermIndex > Book.MetaContent.AllLastDocPositions[request.NavigationRange.StartHeadId] ||
                    request.NavigationRange.EndTermIndex < 0 || request.NavigationRange.EndTermIndex > Book.MetaContent.AllLastDocPositions[request.NavigationRange.EndHeadId])
                {
                    throw new Exception("The supplied range was invalid!");
                }
                ranges = Presenter.SetLinkRanges(request.NavigationRange.StartHeadId, request.NavigationRange.StartTermIndex, request.NavigationRange.EndHeadId, request.NavigationRange.EndTermIndex);
                // A ranged navigation always sets Refresh, even when SetLinkRanges returns no
                // ranges.
                response.Refresh = true;
            }
            if (request.HitDirection != HitDirection.Unknown)
            {
                switch (request.HitDirection)
                {
                    // SameNext and SamePrevious keep the target chosen so far.
                    case HitDirection.SameNext:
                    case HitDirection.SamePrevious:
                        break;
                    case HitDirection.First:
                        target = Presenter.GetFirstHitDoc();
                        break;
                    case HitDirection.Last:
                        target = Presenter.GetLastHitDoc();
                        break;
                    case HitDirection.Next:
                        try
                        {
                            // When the next hit is in the spine-adjacent document, it is skipped
                            // and the hit after it is used. For example, from spine 10 a hit at
                            // spine 11 is skipped, while a hit at spine 14 becomes the target. A
                            // result of 0, or any exception in the lookups, wraps around to the
                            // first hit.
                            var next = Presenter.GetNextHitDoc(target);
                            if (Book.MetaContent.HeaderToSpine[next] - Book.MetaContent.HeaderToSpine[target] == 1)
                            {
                                target = Presenter.GetNextHitDoc(next);
                            }
                            else
                            {
                                target = next;
                            }
                            if (target == 0)
                            {
                                throw new ArgumentException("Header request doesn't exist. Looping around to first.");
                            }
                        }
                        catch (Exception)
                        {
                            target = Presenter.GetFirstHitDoc();
                        }
                        break;
                    case HitDirection.Previous:
                        try
                        {
                            var prev = Presenter.GetPrevHitDoc(target);
                            // Mirror of Next: a hit exactly one spine position back is skipped,
                            // and a zero result or any failure wraps to the last hit.
                            if (Book.MetaContent.HeaderToSpine[target] - Book.MetaContent.HeaderToSpine[prev] == 1)
                            {
                                target = Presenter.GetPrevHitDoc(prev);
                            }
                            else
                            {
                                target = prev;
                            }
                            if (target == 0)
                            {
                                throw new ArgumentException("Header request doesn't exist. Looping around to last.");
                            }
                        }
                        catch (Exception)
                        {
                            target = Presenter.GetLastHitDoc();
                        }
                        break;
                }
            }
            // Checked after every override above, so annotation, favourite and hit lookups are
            // validated here as well.
            if (!Book.MetaContent.EveryDoc.Contains(target))
            {
                throw new Exception("The head ID does not exist. Provided was " + target);
            }
            var targetHeader = Presenter.GetHeader(target) as IExtendedHeader;
            // A header with SpineId 0 is not loaded as the main document. It becomes the popup,
            // its Parent becomes the main target, and the request type is forced to PopUp, which
            // makes InPlace true further down.
            if (targetHeader.SpineId == 0)
            {
                appendOffset = target;
                target = targetHeader.Parent;
                // The popup document receives the same link ranges as the main document.
                response.Popup = Presenter.CreateContentSegment(Presenter.GetNewDocument(appendOffset, true, AuthorizedSession.CanManageContentReview(AuthorizedSession.DefaultPublisher), ranges.Any() ? ranges : null)) as ContentSegment;
                request.Type = NavigationRequestType.PopUp;
            }
            var newDoc = Presenter.GetNewDocument(target, true, AuthorizedSession.CanManageContentReview(AuthorizedSession.DefaultPublisher), ranges.Any() ? ranges : null);
            var newContent = Presenter.CreateContentSegment(newDoc) as ContentSegment;
            // Anchor and target both point at the loaded document's spine position.
            response.AnchorMainId = response.TargetMainId = newDoc.SpineId;
            response.TargetHeadId = newContent.HeadId;
            response.Annotation = request.AnnoId;
            response.Favourite = request.FavId;
            response.HitDirection = request.HitDirection;
            response.RelativeOffset = request.RelativeOffset;
            if (!ranged)
            {
                // A ranged navigation always uses the ".LINK" selector instead of the caller's
                // selector.
                response.Selector = request.ContentSelector;
            }
            else
            {
                response.Selector = ".LINK";
            }

            var nodes = new List<ContentSegment>();
            // With n ranges, the n-1 documents after the target are loaded with the ranges
            // applied. The trailing fetch asks for 20+n-1 documents and skips those same n-1, so
            // up to 20 plain documents follow them. For example, with n = 3 the middle holds 2
            // documents and the trailing fetch skips 2 of 22. A ranged request whose ranges came
            // back empty takes the else branch.
            if (ranged && ranges.Any())
            {
                var prepend = Presenter.GetPreviousDocuments(newDoc.SpineId, 20, AuthorizedSession.CanManageContentReview(AuthorizedSession.DefaultPublisher)).Select(X => Presenter.CreateContentSegment(X) as ContentSegment).ToList();
                prepend.Reverse();
                var append = Presenter.GetNextDocuments(newDoc.SpineId, 20 + ranges.Count() - 1, AuthorizedSession.CanManageContentReview(AuthorizedSession.DefaultPublisher), null).Skip(ranges.Count() - 1).Select(X => Presenter.CreateContentSegment(X) as ContentSegment).ToList();
                nodes.AddRange(prepend);
                nodes.Add(newContent);
                var middle = Presenter.GetNextDocuments(newDoc.SpineId, ranges.Count() - 1, AuthorizedSession.CanManageContentReview(AuthorizedSession.DefaultPublisher), ranges).Select(X => Presenter.CreateContentSegment(X) as ContentSegment).ToList();
                nodes.AddRange(middle);
                nodes.AddRange(append);
            }
            else
            {
                // Order is up to 20 preceding documents (reversed), then the target, then up to 20
                // following documents.
                var prepend = Presenter.GetPreviousDocuments(newDoc.SpineId, 20, AuthorizedSession.CanManageContentReview(AuthorizedSession.DefaultPublisher)).Select(X => Presenter.CreateContentSegment(X) as ContentSegment).ToList();
                prepend.Reverse();
                var append = Presenter.GetNextDocuments(newDoc.SpineId, 20, AuthorizedSession.CanManageContentReview(AuthorizedSession.DefaultPublisher), null).Select(X => Presenter.CreateContentSegment(X) as ContentSegment).ToList();
                nodes.AddRange(prepend);
                nodes.Add(newContent);
                nodes.AddRange(append);
            }
            // True only when the target was off the spine and a popup was produced.
            response.InPlace = request.Type == NavigationRequestType.PopUp;
            response.Nodes = nodes;
            // Counts the target and its neighbours but not the popup; it is 41 when both sides are
            // full and no range middle exists.
            response.BatchSize = nodes.Count;
            response.Action = ObdevexAction.Navigate;

            return response;
        }

        [ViewRoute("content/handleLink", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response HandleLink(Request<ContentLink> request)
        {
            // Only the "POP" action is handled: Target is converted to an int header id and
            // redirected to content/navigate. Any other action is rejected as insufficient
            // parameters.
            if (request.Data.Action == "POP")
            {
                return request.Redirect<DTO.Content.ContentLink>("content/navigate", NavigationRequest.ToHeader(Convert.ToInt32(request.Data.Target)));
            }
            return request.ErrorResponse(Status.InsufficientParams, "Unsupported action");
        }
    }
}
