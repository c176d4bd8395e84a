/*
 * Holds one stretch of document text together with the highlighting gathered for it, and writes
 * that highlighting as an HTML span around the text. Merge(IRange) folds a single annotation,
 * shared note, hit, hit connector or link range into the zone's classes, CSS properties and id
 * sets. Merge(IHighlightZone) unions a whole other zone into this one and marks where they
 * overlap. WriteStartFormatting writes the opening span from the collected state and
 * WriteEndFormatting writes the closing tag, so callers place the zone's text between the two
 * calls. Clone builds a copy by merging into an empty zone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RALROZA.Common;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Presenters.Interfaces;
using RALROZA.Utility;
using Interfaces.Model.Community;
using RALROZA.Model.Interfaces.Community;

namespace RALROZA.Presenters.Default
{
    public class HtmlHighlightZone : ContentRange, IHighlightZone
    {
        /// <summary>
        /// Maps CSS property names to values, which are written as the style attribute;
        /// Merge(IHighlightZone) swaps in a new dictionary, so a reference taken earlier from
        /// Attributes stops seeing later changes.
        /// </summary>
        private Dictionary<string, string> cssAttributes;
        public Dictionary<string, string> Attributes { get { return cssAttributes; } }

        /// <summary>
        /// Written as data-key="value" pairs; WriteStartFormatting also stores the annotation and
        /// shared note id lists here, so those entries remain after the first write.
        /// </summary>
        private Dictionary<string, string> dataAttributes;
        public Dictionary<string, string> DataAttributes { get { return dataAttributes; } }

        /// <summary>
        /// Joined into the class attribute; Merge(IHighlightZone) replaces this set as well.
        /// </summary>
        private HashSet<string> cssClasses;
        public HashSet<string> Classes { get { return cssClasses; } }

        /// <summary>
        /// Ids taken from annotation ranges, written as a comma-separated data-anno attribute.
        /// </summary>
        private HashSet<int> annotationIds = new HashSet<int>();
        public HashSet<int> AnnotationIds { get { return annotationIds; } }

        private HashSet<int> hitIds = new HashSet<int>();
        public HashSet<int> HitIds { get { return hitIds; } }

        /// <summary>
        /// Ids taken from shared note ranges, written as a data-globalNote attribute.
        /// </summary>
        private HashSet<long> globalNoteIds = new HashSet<long>();
        public HashSet<long> GLobalNoteIds { get { return globalNoteIds; } }


        private bool isHighlightFirstOccurrence;
        public bool IsHighlightFirstOccurrence 
        { 
            get 
            {
                return isHighlightFirstOccurrence;
            }

            set
            {
                isHighlightFirstOccurrence = value;
            }
        }

        private const string ANNOTATION_ATTRIB = "anno";
        private const string GLOBALNOTE_ATTRIB = "globalNote";
        private const string CLASS_NOTE = "SEXINOTE";
        private const string CLASS_MULTIPLENOTE = "SEXINOTE MULTI";
        public const string CLASS_HIT = "HIT";
        public const string CLASS_HITOVERLAP = "MULTIZONE";
        private const string CLASS_HITCONNECTOR = "HIT_CONNECTOR";
        public const string CLASS_ANNOVERLAP = "ANN_OVERLAP";
        public const string CLASS_LINK = "LINK";

        private const string HIGHLIGHT_STARTTAG = "<span";
        private const string HIGHLIGHT_STARTTAG_END = ">";
        private const string HIGHLIGHT_ENDTAG = "</span>";
        private const string HIGHLIGHT_CLASS_ATTRIB = " class=\"{0}\"";
        private const string HIGHLIGHT_STYLE_ATTRIB = " style=\"{0}\"";
        private const string HIGHLIGHT_DATA_ATTRIB = " data-{0}=\"{1}\"";

        private const string HIGHLIGHT_ANNOTATIONHOTSPOT_ATTRIB = "";
        private const string HIGHLIGHT_CSS_FOREGROUND_COLOR = "color";
        public const string HIGHLIGHT_CSS_BACKGROUND_COLOR = "background-color";
        private const string HIGHLIGHT_CSS_OVERLAP_ATTRIBUTE = "border-top";
        private const string HIGHLIGHT_CSS_OVERLAP_STYLE = "black double 3px";

        
        public HtmlHighlightZone() : this(new Position(), new Position())
        {
        }


        /// <summary>
        /// Starts with empty class, style and data collections, so a zone that has no merged ranges
        /// writes no span at all.
        /// </summary>
        public HtmlHighlightZone(Position start, Position end)
        {
            Start = start;
            End = end;
            cssAttributes = new Dictionary<string, string>();
            cssClasses = new HashSet<string>();
            dataAttributes = new Dictionary<string, string>();
        }


        /// <summary>
        /// Lists the collected annotation and hit ids and the two positions; annotation ids 3 and
        /// 7, for example, show as Annotations = 3,7.
        /// </summary>
        public override String ToString()
        {
            return string.Format("HtmlHighlightZone: [ Annotations = {0}; Hits = {1}]; [Start = {2}]; [End = {3}];", string.Join(",", this.AnnotationIds), string.Join(",", this.HitIds), this.Start, this.End);
        }


        /// <summary>
        /// Overlap marks are set before the union, because after it both sides would share the same
        /// keys: two hit zones add MULTIZONE, and two zones that both carry a background color add
        /// ANN_OVERLAP. Where CSS properties or data attributes share a key, the merged zone's
        /// value wins, because it comes last in the concatenation.
        /// </summary>
        public void Merge(IHighlightZone zone)
        {
            if (zone == null)
            {
                return;
            }

            if (Classes.Contains(CLASS_HIT) && zone.Classes.Contains(CLASS_HIT))
            {
                cssClasses.Add(CLASS_HITOVERLAP); 
            }

            if (cssAttributes.ContainsKey(HIGHLIGHT_CSS_BACKGROUND_COLOR) && zone.Attributes.ContainsKey(HIGHLIGHT_CSS_BACKGROUND_COLOR))
            {
                cssClasses.Add(CLASS_ANNOVERLAP);
            }

            cssClasses = new HashSet<string>(cssClasses.Concat(zone.Classes));
            // This only takes the last value with a key since it sounds nonsensical to have duplicate CSS keys of the same type.
            cssAttributes = cssAttributes.Concat(zone.Attributes).GroupBy(kvp => kvp.Key, kvp => kvp.Value).ToDictionary(grp => grp.Key, grp => grp.Last());
            dataAttributes = dataAttributes.Concat(zone.DataAttributes).GroupBy(kvp => kvp.Key, kvp => kvp.Value).ToDictionary(grp => grp.Key, grp => grp.Last());
            
            // Ids are taken only from another HtmlHighlightZone; any other IHighlightZone adds
            // only its classes and attributes.
            var hz = zone as HtmlHighlightZone;
            if (hz != null)
            {
                this.annotationIds = new HashSet<int>(this.AnnotationIds.Concat(hz.AnnotationIds));
                this.hitIds = new HashSet<int>(this.HitIds.Concat(hz.HitIds));
                this.globalNoteIds = new HashSet<long>(this.GLobalNoteIds.Concat(hz.GLobalNoteIds));
            } 
        }


        /// <summary>
        /// Checks the kind of range in a fixed order and handles only the first match, returning
        /// right after it, so a range that implements several of these interfaces is treated as the
        /// first of them. A null range, or an annotation range that lacks its annotation or its
        /// type, changes nothing.
        /// </summary>
        public void Merge(IRange range)
        {
            if (range != null)
            {
                if (range is IRelationAnnotationRange)
                {
                    IRelationAnnotationRange annotationRange = range as IRelationAnnotationRange;
                    if (annotationRange.Annotation != null && annotationRange.AnnotationType != null)
                    {
                        if (!this.Attributes.ContainsKey(HIGHLIGHT_CSS_BACKGROUND_COLOR))
                        {
                            // A later annotation overwrites the background color and adds
                            // ANN_OVERLAP, so the color of the last annotation merged is the one
                            // shown; red followed by blue, for example, leaves
                            // background-color:blue !important.
                            this.Attributes.Add(HIGHLIGHT_CSS_BACKGROUND_COLOR, annotationRange.AnnotationType.Color + " !important");
                        }
                        else
                        {
                            this.Attributes[HIGHLIGHT_CSS_BACKGROUND_COLOR] = annotationRange.AnnotationType.Color + " !important";
                            this.Classes.Add(CLASS_ANNOVERLAP);
                        }

                        if (!this.AnnotationIds.Contains(annotationRange.AnnoId))
                        {
                            this.AnnotationIds.Add(annotationRange.AnnoId);
                        }
                    }
                    return;
                }

                if (range is IRelationalGlobalNoteRange)
                {
                    IRelationalGlobalNoteRange gnRange = range as IRelationalGlobalNoteRange;
                    if (gnRange.GlobalNote != null)
                    {
                        if (!this.Attributes.ContainsKey(HIGHLIGHT_CSS_BACKGROUND_COLOR))
                        {
                            // Shared notes use the same background property as annotations, so a
                            // note over an annotation replaces its color and marks the overlap.
                            this.Attributes.Add(HIGHLIGHT_CSS_BACKGROUND_COLOR, "#000000 !important");
                        }
                        else
                        {
                            this.Attributes[HIGHLIGHT_CSS_BACKGROUND_COLOR] = "#000000 !important";
                            this.Classes.Add(CLASS_ANNOVERLAP);
                        }

                        // The state class is chosen only while the globalNote class is absent: a
                        // note in review adds globalNoteReview, a public note adds globalNote, and
                        // any other state adds neither.
                        if (!this.Classes.Contains(GLOBALNOTE_ATTRIB))
                        {
                            if (gnRange.GlobalNote.FriendlyNoteState == GlobalNoteState.IN_REVIEW)
                            {
                                this.Classes.Add("globalNoteReview");                                 
                            }

                            if (gnRange.GlobalNote.FriendlyNoteState == GlobalNoteState.PUBLIC)
                            {
                                this.Classes.Add(GLOBALNOTE_ATTRIB);
                            }
                        }

                        if (!this.GLobalNoteIds.Contains(gnRange.GlobalNote.TableId))
                        {
                            this.GLobalNoteIds.Add(gnRange.GlobalNote.TableId);
                        }
                    }

                    return;
                }

                if (range is IHitRange)
                {
                    // The first hit sets HIT, and any further hit on the same zone adds MULTIZONE
                    // to mark the overlap.
                    if (!this.Classes.Contains(CLASS_HIT))
                    {
                        this.Classes.Add(CLASS_HIT);
                    }
                    else
                    {
                        this.Classes.Add(CLASS_HITOVERLAP);
                    }

                    IHitRange hitRange = range as IHitRange;
                    if (!this.HitIds.Contains(hitRange.ItemId))
                    {
                        this.HitIds.Add(hitRange.ItemId);
                    }

                    return;
                }
                
                // Connectors and links only add their class and record no ids.
                if (range is IHitConnectorRange)
                {
                    if (!this.Classes.Contains(CLASS_HITCONNECTOR))
                    {
                        this.Classes.Add(CLASS_HITCONNECTOR);
                    }

                    return;
                }

                if (range is ILinkRange)
                {
                    if (!this.Classes.Contains(CLASS_LINK))
                    {
                        this.Classes.Add(CLASS_LINK);
                    }
                }
            }
        }

        
        /// <summary>
        /// Writes nothing when the zone has no classes, styles or data attributes, which leaves the
        /// text unwrapped. Otherwise it writes &lt;span, then the class, style and data attributes
        /// in that order, then the closing &gt;.
        /// </summary>
        public void WriteStartFormatting(TextWriter writer)
        {
            StringBuilder cssStyle = new StringBuilder();
            foreach (string key in cssAttributes.Keys)
            {
                cssStyle.AppendFormat("{0}:{1};", key, cssAttributes[key]);
            }

            // HIT is always appended and every other class is put in front, so HIT always ends up
            // last; enumerating HIT, LINK, ANN_OVERLAP, for example, gives "ANN_OVERLAP LINK HIT".
            var strClasses = new StringBuilder();
            foreach (var cssClass in cssClasses)
            {
                if (cssClass == CLASS_HIT)
                {
                    if (strClasses.Length > 0)
                    {
                        strClasses.Append(" ");
                    }
                    strClasses.Append(cssClass);
                }
                else
                {
                    if(strClasses.Length > 0)
                    {
                        strClasses.Insert(0, " ");
                    }
                    strClasses.Insert(0, cssClass);
                }
            }

            // Ids are copied into the data attributes when the tag is written; annotation ids 3
            // and 7, for example, give data-anno="3,7".
            if (annotationIds.Count > 0)
            {
                dataAttributes[ANNOTATION_ATTRIB] = string.Join(",", this.annotationIds.Select(e => e.ToString()).ToArray());
            }

            if (globalNoteIds.Count > 0)
            {
                dataAttributes[GLOBALNOTE_ATTRIB] = string.Join(",", globalNoteIds.Select(e => e.ToString()).ToArray());
            }

            if (strClasses.Length > 0 || cssStyle.Length > 0 || dataAttributes.Count > 0)
            {
                writer.Write(HIGHLIGHT_STARTTAG);
                if (strClasses.Length > 0)
                {
                    writer.Write(HIGHLIGHT_CLASS_ATTRIB, strClasses.ToString());
                }

                if (cssStyle.Length > 0)
                {
                    writer.Write(HIGHLIGHT_STYLE_ATTRIB, cssStyle.ToString());
                }

                if (dataAttributes.ContainsKey(ANNOTATION_ATTRIB) && !string.IsNullOrEmpty(dataAttributes[ANNOTATION_ATTRIB]))
                {
                    writer.Write(HIGHLIGHT_ANNOTATIONHOTSPOT_ATTRIB);
                }

                // Entries with null or empty values are skipped, so a key that is present but
                // empty produces no attribute.
                foreach (var attrKey in dataAttributes.Keys)
                {
                    if (!string.IsNullOrEmpty(dataAttributes[attrKey]))
                    {
                        writer.Write(HIGHLIGHT_DATA_ATTRIB, attrKey, dataAttributes[attrKey]);
                    }
                }
                
                writer.Write(HIGHLIGHT_STARTTAG_END);
            }
        }

        /// <summary>
        /// Tests the collections rather than what was written, so it matches WriteStartFormatting
        /// only when called after it: the start call copies ids into DataAttributes, and it writes
        /// a span when one of these collections has entries.
        /// </summary>
        public void WriteEndFormatting(TextWriter writer)
        {
            if (cssClasses.Count > 0 || cssAttributes.Count > 0 || dataAttributes.Count > 0)
            {
                writer.Write(HIGHLIGHT_ENDTAG);
            }
        }

        /// <summary>
        /// Merging this zone into a fresh, empty one copies classes, CSS properties, data
        /// attributes and ids into new collections without setting any overlap marks. Start and End
        /// are set from their Clone results rather than the original objects.
        /// </summary>
        public override object Clone()
        {
            HtmlHighlightZone hz = new HtmlHighlightZone();
            hz.Merge((IHighlightZone)this);
            hz.Start = Start.Clone();
            hz.End = End.Clone();
            hz.IsHighlightFirstOccurrence = isHighlightFirstOccurrence;
            return hz;
        }
    }
}
