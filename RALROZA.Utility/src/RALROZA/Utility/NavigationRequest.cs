/*
 * Describes one navigation target. Type says which fields matter, and each static To helper sets
 * the type plus only the fields it uses, leaving the rest at the parameterless defaults. IsEqualTo
 * compares every field except IsReplay, and it compares NavigationRange by value.
 */
using RALROZA.Utility.Enums;
using System;

namespace RALROZA.Utility
{
    public class NavigationRequest
    {
        public NavigationRequestType Type { get; set; }
        public int HeadId { get; set; }
        public int AnnoId { get; set; }
        public HitDirection HitDirection { get; set; }
        public int FavId { get; set; }
        public int RelativeOffset { get; set; }
        public string ContentSelector { get; set; }
        public NavigationRange NavigationRange { get; set; }
        public bool IsReplay { get; set; } // Used when populating navigation from the NavigationMemory

        /// <summary>
        /// Defaults are an Unspecified type, zero ids and offset, an Undefined hit direction, an
        /// empty selector and no range.
        /// </summary>
        public NavigationRequest()
            : this(NavigationRequestType.Unspecified, 0, 0, HitDirection.Undefined, 0, 0, String.Empty, null)
        {
        }

        /// <summary>
        /// The Mark argument fills AnnoId and the favourite argument fills FavId.
        /// </summary>
        public NavigationRequest(NavigationRequestType type, int headId, int Mark, HitDirection hitDirection, int favourite, int relativeOffset, string selector, NavigationRange navigationRange)
        {
            Type = type;
            HeadId = headId;
            AnnoId = Mark;
            HitDirection = hitDirection;
            FavId = favourite;
            RelativeOffset = relativeOffset;
            ContentSelector = selector;
            NavigationRange = navigationRange;
        }

        /// <summary>
        /// Returns false when other is null. IsReplay is left out, so a replayed request equals the
        /// same request made fresh. ContentSelector is compared with string ==, which compares by
        /// value.
        /// </summary>
        public bool IsEqualTo(NavigationRequest other)
        {
            return (other != null &&
                    (Type == other.Type &&
                        HeadId == other.HeadId &&
                        AnnoId == other.AnnoId &&
                        HitDirection == other.HitDirection &&
                        FavId == other.FavId &&
                        RelativeOffset == other.RelativeOffset &&
                        ContentSelector == other.ContentSelector &&
                        RangesEqual(NavigationRange, other.NavigationRange)
                    ));
        }

        /// <summary>
        /// Two null ranges count as equal and one null range does not; otherwise the four integers
        /// decide. For example, two Header requests with no range pass this check.
        /// </summary>
        private static bool RangesEqual(NavigationRange a, NavigationRange b)
        {
            if (a == null || b == null)
                return ReferenceEquals(a, b);
            return a.StartHeadId == b.StartHeadId &&
                   a.StartTermIndex == b.StartTermIndex &&
                   a.EndHeadId == b.EndHeadId &&
                   a.EndTermIndex == b.EndTermIndex;
        }

        public static NavigationRequest ToHeader(int headId)
        {
            return new NavigationRequest { HeadId = headId, Type = NavigationRequestType.Header };
        }

        public static NavigationRequest ToAnnotation(int annotationId)
        {
            return new NavigationRequest { AnnoId = annotationId, Type= NavigationRequestType.Annotation };
        }

        public static NavigationRequest ToFavourite(int favouriteId)
        {
            return new NavigationRequest { FavId = favouriteId, Type = NavigationRequestType.Favourite };
        }

        public static NavigationRequest ToRelativeOffset(int headId, int offset)
        {
            return new NavigationRequest { HeadId = headId, RelativeOffset = offset, Type = NavigationRequestType.RelativeOffset };
        }

        public static NavigationRequest ToSelector(int headId, string selector)
        {
            return new NavigationRequest { HeadId = headId, ContentSelector = selector, Type = NavigationRequestType.Selector };
        }

        /// <summary>
        /// HeadId also becomes the range's StartHeadId, so ToRange(5, 2, 7, 9) gives a range from
        /// head 5, term 2 to head 7, term 9.
        /// </summary>
        public static NavigationRequest ToRange(int headId, int startTerm, int endHead, int endTerm)
        {
            return new NavigationRequest { HeadId = headId, NavigationRange = new NavigationRange {StartHeadId = headId, StartTermIndex = startTerm, EndHeadId = endHead, EndTermIndex = endTerm}, Type = NavigationRequestType.Range };
        }

        /// <summary>
        /// Only HeadId and the direction are set, so AnnoId, FavId and RelativeOffset stay 0.
        /// </summary>
        public static NavigationRequest ToHit(int headId, HitDirection hitDirection)
        {
            return new NavigationRequest { HeadId = headId, HitDirection = hitDirection, Type = NavigationRequestType.Hit };
        }
    }
}
