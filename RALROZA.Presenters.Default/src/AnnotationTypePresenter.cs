/*
 * Keeps an in-memory cache of the loaded book's annotation types, keyed by Id, and sends every
 * add, update and delete to both this cache and the book's user content so the two stay in step.
 * LoadBook must run first because it sets the book and builds the cache, and
 * RefreshMarksTypeDictionary rebuilds the cache later from user content. A lookup that misses the
 * cache asks user content and stores what it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Common.Communication;
using RALROZA.Common;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.UserContent;

namespace RALROZA.Presenters.Default
{
    public class AnnotationTypePresenter
    {
        private IDictionary<int, IAnnotationType> annotationTypeDictionary;
        /// <summary>
        /// The setter discards any assigned value, so the dictionary is only replaced by LoadBook
        /// or RefreshMarksTypeDictionary.
        /// </summary>
        public IDictionary<int, IAnnotationType> AnnotationTypeDictionary
        {
            get
            {
                return annotationTypeDictionary;
            }
            set { }
        }

        /// <summary>
        /// Each read builds a new list from the cached values, so changing the returned list does
        /// not change the cache.
        /// </summary>
        public IList<IAnnotationType> AnnotationTypeList
        {
            get
            {
                return annotationTypeDictionary.Values.ToList();
            }
            set { }
        }

        IBookClass book;

        public AnnotationTypePresenter()
        {
        }

        public void LoadBook(IBookClass newBook)
        {
            // A null book is ignored, and any earlier book and cache stay in place.
            if (newBook == null)
            {
                return;
            }

            book = newBook;
            // ToDictionary throws if two annotation types share an Id.
            annotationTypeDictionary = book.UserContent.AnnotationTypes.ToDictionary(x => x.Id);
        }

        public void RefreshMarksTypeDictionary()
        {
            if (book != null && book.UserContent != null)
            {
                annotationTypeDictionary = book.UserContent.AnnotationTypes.ToDictionary(x => x.Id);
            }
        }

        public IAnnotationType GetAnnotationType(int index)
        {
            if (annotationTypeDictionary.ContainsKey(index))
            {
                return annotationTypeDictionary[index];
            }
            // On a cache miss, user content is asked and a found type is cached, so later calls
            // hit the dictionary. A null result is not cached, so every miss asks again.
            IAnnotationType type = book.UserContent.GetAnnotationType(index);
            if (type == null)
            {
                return null;
            }
            AnnotationTypeDictionary.Add(index, type);
            return type;
        }

        /// <summary>
        /// Adds an annotation type. The id of the type is auto-generated.
        /// </summary>
        public IAnnotationType AddAnnotationType(string name, string color, bool saveAction = true) {
            var type = book.UserContent.AddAnnotationType(name, color, saveAction);
            // The type is cached only after the store assigns its Id. Add throws if that Id is
            // already cached.
            annotationTypeDictionary.Add(type.Id, type);
            return type;
        }

        /// <summary>
        /// Updates an annotation type. The id of the type must be set.
        /// </summary>
        public void UpdateAnnotationType(IAnnotationType annotationType) {
            annotationType.LastUpdate = DateTime.Now;
            // Only an entry that is already cached is replaced. An uncached type stays out until
            // GetAnnotationType loads it.
            if (annotationTypeDictionary.ContainsKey(annotationType.Id)) {
                annotationTypeDictionary[annotationType.Id] = annotationType;
            }
            book.UserContent.UpdateAnnotationType(annotationType, true);
        }

        /// <summary>
        /// Deletes the given annotation type
        /// </summary>
        public void DeleteAnnotationType(IAnnotationType annotationType) {
            annotationTypeDictionary.Remove(annotationType.Id);
            book.UserContent.DeleteAnnotationType(annotationType, true);
        }
    }
}
