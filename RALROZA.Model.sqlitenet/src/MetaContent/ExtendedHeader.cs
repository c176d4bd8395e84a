/*
 * Adds a SpineId to a Header so that a header row can point to a spine record. The copying
 * constructor takes each listed header field from an existing Header and takes the Id from the
 * spine. Clone builds a new ExtendedHeader with the same values, SpineId included.
 */
using RALROZA.Utility;
using RALROZA.Model.Interfaces;

using RALROZA.Model.Interfaces.MetaContent;
using SQLite;
using System.Diagnostics.CodeAnalysis;

namespace RALROZA.Model.sqlitenet.MetaContent
{
    public class ExtendedHeader : Header, IExtendedHeader
    {
        public ExtendedHeader() : base()
        { }

        public ExtendedHeader(Header iHeaderData, Spine spine) : base()
        {
            this.ChildCount = iHeaderData.ChildCount;
            this.ChildrenHitCount = iHeaderData.ChildrenHitCount;
            this.HitCount = iHeaderData.HitCount;
            this.Id = iHeaderData.Id;
            this.IsHit = iHeaderData.IsHit;
            this.Parent = iHeaderData.Parent;
            this.Rank = iHeaderData.Rank;
            this.Score = iHeaderData.Score;
            // A null spine does not throw: SpineId is set to 0, so a header with no spine stores
            // 0.
            if (spine != null)
            {
                this.SpineId = spine.Id;
            }
            else
            {
                this.SpineId = 0;
            }
            this.Value = iHeaderData.Value;
        }

        public int SpineId { set; get; }

        /// <summary>
        /// The result is typed as object, so callers have to cast it back to ExtendedHeader.
        /// </summary>
        public object Clone()
        {
            return new ExtendedHeader()
            {
                ChildCount = this.ChildCount,
                ChildrenHitCount = this.ChildrenHitCount,
                HitCount = this.HitCount,
                Id = this.Id,
                IsHit = this.IsHit,
                Parent = this.Parent,
                Rank = this.Rank,
                Score = this.Score,
                SpineId = this.SpineId,
                Value = this.Value
            };
        }
    }
}
