using System;
using System.Collections.Generic;
using System.Linq;
using RALROZA.Common;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Search.Implementation;
using RALROZA.Utility;

namespace RALROZA.Presenters.Default
{
    public class AnnotationPresenter {
        public const int MAX_DETAILS_LENGTH = 64;

        private IBookClass book;
        
        public AnnotationPresenter() {
        }
        
        public void LoadBook(IBookClass newBook) {
            book = newBook;
        }

        public void CompleteAnnotation(IAnnotation anno) {
            anno.Preview = GetAnnotationPreview(anno);
            anno.Ranges = GetAnnotationRangesForAnnotation(anno.Id);
            foreach(var range in anno.Ranges) {
                if (!book.MetaContent.HeaderToSpine.ContainsKey(range.DocId))
                    range.Spine = -1;
                else
                    range.Spine = book.MetaContent.HeaderToSpine[range.DocId];
            }
        }

        public IAnnotation GetAnnotation(int id) {
            var anno = book.UserContent.GetAnnotation(id);
            if (anno == null)
                return null;
            CompleteAnnotation(anno);
            return anno;
        }

        /// <summary>
        /// Gets the completed annotations
        /// </summary>
        public IEnumerable<IAnnotation> GetAllAnnotations() {
            var annotations = new List<IAnnotation>();
            foreach(var anno in book.UserContent.Annotations) {
                CompleteAnnotation(anno);
                annotations.Add(anno);
            }
            return annotations;
        }

        /// <summary>
        /// Generates annotation ranges from some content ids and their word positions
        /// (WordCount = wordId of first word in the first segment).
        /// The ranges are from the first to the last word (each word id can be marked multiple
        /// times in the segments).
        /// </summary>
        /// <param name="firstSegmentId">id of the first segment to consider: 650</param>
        /// <param name="firstWordCount">word id of the first term of the whole range: 2</param>
        /// <param name="firstOffset">offset for the search term (words) in the first range: 0</param>
        /// <param name="secondSegmentId">id of the last segment to consider: 653</param>
        /// <param name="secondWordCount">word id of the last term of the range: 2</param>
        /// <param name="secondOffset">offset for the search term (words) in the last range: 0</param>
        /// <example>
        /// Paragraph (with WordCounts):
        /// 
        /// 00012 0|This|0 0|is|0 1|the|1 1|life|1
        ///     \____/        \___/       \___/
        ///    range from   search term  
        ///    257 to 260   (result)
        ///    content id 650
        ///    [firstWordCount - firstOffset;
        ///     firstWordCount + firstLength + firstOffset) 
        ///     would be [0;2), [2;4)
        /// </example>
        public IEnumerable<IAnnotationRange> GenerateAnnotationRanges(int firstSegmentId, int firstWordCount, int firstOffset, int secondSegmentId, int secondWordCount, int secondOffset) {
            return book.UserContent.GenerateAnnotationRanges(firstSegmentId, firstWordCount, firstOffset, secondSegmentId, secondWordCount, secondOffset);
        }

        /// <summary>
        /// Adds an annotation to the book
        /// </summary>
        /// <param name="note">the text that the user added, can be empty</param>
        /// <param name="annotationTypeId">annotation type, i.e. a colored highlight</param>
        /// <param name="ranges">a list of ranges in the given document (not across documents!), no overlap accepted</param>
        /// <returns>the annotation or null if it was not a success (e.g. no active book)</returns>
        public IAnnotation AddAnnotation(string note, int annotationTypeId, IEnumerable<IAnnotationRange> ranges) {
            return book.UserContent.AddAnnotation(note, annotationTypeId, ranges, true);
        }

        /// <summary>
        /// Updates the values for an annotation where the id is set.
        /// The update date of the annotation will also be updated.
        /// </summary>
        public void UpdateAnnotation(IAnnotation annotation) {
            var type = book.UserContent.GetAnnotationType(annotation.AnnotationTypeId);
            if (type != null) {
                annotation.AnnotationTypeGuid = type.Guid;
            }
            annotation.LastUpdate = DateTime.Now;
            book.UserContent.UpdateAnnotation(annotation, true);
        }

        /// <summary>
        /// Deletes the given annotation and all its associated ranges
        /// </summary>
        public void DeleteAnnotation(IAnnotation annotation) {
            book.UserContent.DeleteAnnotation(annotation, true);
        }

        /// <summary>
        /// Gets all annotation ranges for the given annotation if it exists.
        /// </summary>
        public IEnumerable<IAnnotationRange> GetAnnotationRangesForAnnotation(int annotationId) {
            return book.UserContent.GetAnnotationRangesForAnnotation(annotationId);
        }

        /// <summary>
        /// Gets all annotations with the given annotation type
        /// </summary>
        public IEnumerable<IAnnotation> GetAnnotationsForAnnotationType(int annotationTypeId) {
            return book.UserContent.GetAnnotationsForAnnotationType(annotationTypeId);
        }

        /// <summary>
        /// Gets a preview for the annotation based on the first annotation range
        /// </summary>
        public string GetAnnotationPreview(IAnnotation annotation) {
            var range = GetAnnotationRangesForAnnotation(annotation.Id).FirstOrDefault();
            var content = "";
            if (range != null) {
                content = HighlightManager.ExtractHighlightContent(book.Content.GetDocumentContent(range.DocId), range, 10, false);
            }
            return content;
        }

        public int CountAnnotationTerms(IAnnotation annotation) {
            return GetAnnotationRangesForAnnotation(annotation.Id).Sum(
                annotationRange => (annotationRange.End.TermIndex == -1 ? book.MetaContent.AllLastDocPositions[annotationRange.DocId] : annotationRange.End.TermIndex) - Math.Max(annotationRange.Start.TermIndex, 0));
        }

        public int CountAnnotationTerms(int annotationId) {
            return CountAnnotationTerms(book.UserContent.GetAnnotation(annotationId));
        }

        /// <summary>
        /// Gets the annotation excerpts with the given word padding
        /// </summary>
        public IEnumerable<ContentExcerpt> GetAnnotationExcerpts(IAnnotation annotation, int wordPadding) {
            var ranges = GetAnnotationRangesForAnnotation(annotation.Id);
            foreach (var range in ranges)
                range.Spine = book.MetaContent.HeaderToSpine.ContainsKey(range.DocId) ? book.MetaContent.HeaderToSpine[range.DocId] : -1;
            var firstRange = ranges.FirstOrDefault();
            var lastRange = ranges.LastOrDefault();
            if (firstRange == null || lastRange == null)
                throw new Exception("This annotation is invalid. Cannot fetch excerpts.");

            var foreword = GetForeword(wordPadding, firstRange);
            var epilogue = GetEpilogue(wordPadding, lastRange);

            var excerpts = new List<ContentExcerpt> {
                new ContentExcerpt {
                    Content = foreword
                }
            };

            foreach (var range in ranges) {
                if (range != null)
                    excerpts.Add(new ContentExcerpt {
                                                        Content = HighlightManager.ExtractHighlightContent(book.Content.GetDocumentContent(range.DocId), range, 10000, false),
                                                        IsHighlight = true
                                                    });
            }

            excerpts.Add(new ContentExcerpt {
                Content = epilogue
            });
            return excerpts;
        }

        private string GetEpilogue(int wordPadding, IAnnotationRange lastRange)
        {
            string epilogue;
            int termCount = book.MetaContent.AllLastDocPositions[lastRange.DocId];
            if (lastRange.End.TermIndex + wordPadding <= termCount + 1)
            {
                // lastRange does not end at the end of document and extra content can be found in same document
                epilogue = HighlightManager.ExtractHighlightContent(book.Content.GetDocumentContent(lastRange.DocId),
                                                                    new AnnotationContentRange(lastRange.DocId,
                                                                                               new Position(
                                                                                                   lastRange.End.
                                                                                                       TermIndex,
                                                                                                   0),
                                                                                               new Position(
                                                                                                   lastRange.End.
                                                                                                       TermIndex + 1 +
                                                                                                   wordPadding, 0)),
                                                                    wordPadding, true);
            }
            else
            {
                // lastRange ends at end of document and we need to grab extra content from following document(s)
                epilogue = HighlightManager.ExtractHighlightContent(book.Content.GetDocumentContent(lastRange.DocId),
                                                                    new AnnotationContentRange(lastRange.DocId,
                                                                                               new Position(
                                                                                                   lastRange.End.
                                                                                                       TermIndex, 0),
                                                                                               new Position(
                                                                                                   termCount, 0)),
                                                                    wordPadding, false);
                int wordsCollected = termCount - lastRange.End.TermIndex;
                int lastSpine = lastRange.Spine;
                var lastHeaderId = lastRange.DocId;
                while (wordsCollected < wordPadding) {
                    lastSpine++;
                    if (!book.MetaContent.SpineToHeader.ContainsKey(lastSpine))
                        break;
                    lastHeaderId = book.MetaContent.SpineToHeader[lastSpine];
                    int lastTermCount = book.MetaContent.AllLastDocPositions[lastHeaderId] + 1;
                    if (lastTermCount >= wordPadding - wordsCollected) {
                        epilogue += HighlightManager.ExtractHighlightContent(book.Content.GetDocumentContent(lastHeaderId),
                                                                            new AnnotationContentRange(lastHeaderId,
                                                                                                        new Position(0, 0),
                                                                                                        new Position(
                                                                                                            wordPadding - wordsCollected,
                                                                                                            0)),
                                                                            wordPadding, true);
                    } else {
                        epilogue += HighlightManager.ExtractHighlightContent(book.Content.GetDocumentContent(lastHeaderId),
                                                                            new AnnotationContentRange(lastHeaderId,
                                                                                                        new Position(0, 0),
                                                                                                        new Position(lastTermCount - 1,
                                                                                                                    0)),
                                                                            wordPadding, false);
                    }
                    wordsCollected += lastTermCount;
                }
            }
            return epilogue;
        }

        private string GetForeword(int wordPadding, IAnnotationRange firstRange)
        {
            string foreword;
            if (firstRange.Start.TermIndex - wordPadding >= 0)
            {
                // firstRange does not start at the beginning of document and extra content can be found in same document
                foreword = HighlightManager.ExtractHighlightContent(book.Content.GetDocumentContent(firstRange.DocId),
                                                                    new AnnotationContentRange(firstRange.DocId,
                                                                                               new Position(
                                                                                                   firstRange.Start.
                                                                                                       TermIndex -
                                                                                                   wordPadding, 0),
                                                                                               new Position(
                                                                                                   firstRange.Start.
                                                                                                       TermIndex, 0)),
                                                                    wordPadding, true);
            }
            else
            {
                // firstRange starts at beginning of document and we need to grab extra content from preceding document(s)
                int termsCollected = firstRange.Start.TermIndex + 1;
                foreword = HighlightManager.ExtractHighlightContent(book.Content.GetDocumentContent(firstRange.DocId),
                                                                    new AnnotationContentRange(firstRange.DocId,
                                                                                               new Position(0, 0),
                                                                                               new Position(
                                                                                                   firstRange.Start.
                                                                                                       TermIndex, 0)),
                                                                    wordPadding, false);
                int firstSpine = firstRange.Spine;
                while (termsCollected < wordPadding) {
                    firstSpine--;
                    if (!book.MetaContent.SpineToHeader.ContainsKey(firstSpine))
                        break;
                    var firstHeaderId = book.MetaContent.SpineToHeader[firstSpine];
                    int firstTermCount = book.MetaContent.AllLastDocPositions[firstHeaderId];
                    if (firstTermCount + 1 >= wordPadding - termsCollected) {
                        foreword = HighlightManager.ExtractHighlightContent(book.Content.GetDocumentContent(firstHeaderId),
                                                                            new AnnotationContentRange(firstHeaderId,
                                                                                                        new Position(
                                                                                                            firstTermCount -
                                                                                                            (wordPadding -
                                                                                                            termsCollected), 0),
                                                                                                        new Position(
                                                                                                            firstTermCount, 0)),
                                                                            wordPadding, true) + foreword;
                    } else {
                        foreword = HighlightManager.ExtractHighlightContent(book.Content.GetDocumentContent(firstHeaderId),
                                                                            new AnnotationContentRange(firstHeaderId,
                                                                                                        new Position(0, 0),
                                                                                                        new Position(firstTermCount, 0)),
                                                                            wordPadding, false) + foreword;
                    }
                    termsCollected += firstTermCount + 1;
                }
            }
            return foreword;
        }

        /// <summary>
        /// Gets the title of the content where the annotation was made if it exists
        /// </summary>
        public string GetAnnotationSectionTitle(IAnnotation annotation) {
            var range = GetAnnotationRangesForAnnotation(annotation.Id).FirstOrDefault();
            string title = "";
            if (range != null) {
                title = book.MetaContent.GetTitle(range.DocId);
            }
            if (title == null)
                return "";
            if (title.Length > MAX_DETAILS_LENGTH)
                title = title.Substring(0, MAX_DETAILS_LENGTH) + "...";
            return title;
        }

        /// <summary>
        /// Gets the annotation type for the given annotation
        /// </summary>
        public IAnnotationType GetAnnotationTypeForAnnotation(IAnnotation annotation) {
            return book.UserContent.GetAnnotationType(annotation.AnnotationTypeId);
        }
    }
}
