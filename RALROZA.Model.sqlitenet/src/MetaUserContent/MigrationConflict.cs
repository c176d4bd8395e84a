/*
 * Carries everything needed to show one migration conflict: its global id, its conflict state and
 * the counters used for paging, and the annotation or favourite model involved. It also holds
 * paired From and To values for anchors, top documents, preview segments, popups and titles. It
 * has no behaviour; callers fill and read the properties.
 */
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Utility.Enums;
using System.Collections.Generic;


namespace RALROZA.Model.sqlitenet.MetaUserContent
{
    public class MigrationConflict
    {
        
        public int GlobalId { get; set; }  
        public int UnresolvedConflicts { get; set; }
        public int TotalConflicts { get; set; }
        public int CurrentPage { get; set; }
        public ConflictType ConflictState { get; set; }

         public string ModelName { get; set; }

        //annotations
        public IAnnotation AnnotationModel { get; set; }
        public IAnnotationType AnnotationTypeModel { get; set; }
        public IFavourite FavouriteModel { get; set; }
        public string Location { get; set; }
        public int FromAnchor { get; set; }
        public int ToAnchor { get; set; }

        public int FromTopDoc { get; set; }
        public int ToTopDoc { get; set; }

        public IEnumerable<IContentSegment> FromPreview { get; set; }
        public IEnumerable<IContentSegment> ToPreview { get; set; }

        public IContentSegment FromPopup { get; set; }
        public IContentSegment ToPopup { get; set; }


        /// <summary>
        /// Both titles are nullable and may be left unset.
        /// </summary>
        public string? FromTitle { get; set; }
        
        public string? ToTitle { get; set; }
    }
}
