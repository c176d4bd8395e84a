using RALROZA.Common;

namespace RALROZA.Utility
{
    /// <summary>
    /// Represents a range with start and end positions (global). 
    /// </summary>
    public class ContentRange : IRange
    {
        /// <summary>
        /// Holds the Starting Position object.
        /// </summary>
        private Position startPosition = new Position();

        /// <summary>
        /// Holds the Ending Position object.
        /// </summary>
        private Position endPosition = new Position();


        /// <summary>
        /// Initializes a new instance of the ContentRange class.
        /// </summary>
        public ContentRange()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ContentRange class.
        /// </summary>
        /// <param name="startingPosition">Starting position of the content range.</param>
        /// <param name="endingPosition">Ending position of the content range.</param>
        public ContentRange(Position startingPosition, Position endingPosition)
        {
            this.startPosition = startingPosition;
            this.endPosition = endingPosition;
        }


        /// <summary>
        /// Get and set the starting range line position.
        /// </summary>
        public Position Start
        {
            get { return this.startPosition; }
            set { this.startPosition = value; }
        }

        /// <summary>
        /// Get and set the ending range position.
        /// </summary>
        public Position End
        {
            get { return this.endPosition; }
            set { this.endPosition = value; }
        }

        #region IRange Members

        /// <summary>
        /// Compare the two IRange objects based on their starting position
        /// </summary>
        /// <param name="other">IRange to compare starting position of</param>
        /// <returns>-1 if this comes before others, 1 if this comes after others, 0 if they are both equal</returns>
        public int CompareTo(IRange other)
        {
            // If the other is null, then I am greater because any object is greater
            // than null
            if (other == null || other.Start == null)
            {
                return 1;
            }

            // If I am null, then the other compared to me will always be -1
            if (this.Start == null)
            {
                return -1;
            }

            return this.Start.CompareTo(other.Start);
        }

        #endregion

        #region ICloneable Members


        /// <summary>
        /// Create a copy of a ContentRange
        /// </summary>
        /// <returns>A new copy of ContentRange</returns>
        public virtual object Clone()
        {
            ContentRange c = new ContentRange();
            c.Start = (this.Start != null) ? this.Start.Clone() : Position.AbsoluteStart.Clone();
            c.End = (this.End != null) ? this.End.Clone() : Position.AbsoluteEnd.Clone();
            return c;
        }

        #endregion
    }
}
