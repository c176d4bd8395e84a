/*
 * Serializable record of one content item in a book, holding a head id, a spine id, an optional
 * height and optional text, and it sorts and hashes by its spine id. Every constructor ends in the
 * five-argument one, which fills a missing height with 0 and missing content with null. That
 * constructor also stores the first and last spine ids of the range. The first and last flags are
 * derived only when SpineId is assigned, so an object built by a constructor alone has both flags
 * false until SpineId is set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RALROZA.Views.Interfaces;

namespace RALROZA.Presenters.Default
{
    [DataContract]
    public class ReaderStat : IReaderStat, IComparable<IReaderStat>, IComparable<String>, IComparable<int>, IComparable<ReaderStat>
    {
        public const int DEFAULT_INT = 0;
        public const int DEFAULT_FLOAT = 0;
        public const String DEFAULT_STRING = null;

        /// <summary>
        /// These are the bounds compared against SpineId on each assignment. They are fixed at
        /// construction.
        /// </summary>
        private int _firstContent;
        private int _lastContent;

        [DataMember]
        public int HeadId { get; set; }

        /// <summary>
        ///     Content id, each content id should be unique (in the "Modules" scope/table),
        ///     so each item (typically a html) in a book is assigned it own id ( <see cref="SpineId" />)
        /// </summary>
        private int _SpineId;

        [DataMember]
        public int SpineId
        {
            get { return _SpineId; }
            set
            {
                _SpineId = value;
                // Both flags are recomputed on every assignment. With first=3 and last=9, setting
                // SpineId to 3 makes IsFirstContent true and IsLastContent false, and setting it
                // to 9 does the reverse. When first equals last, both flags become true together.
                IsFirstContent = _SpineId == _firstContent;
                IsLastContent = _SpineId == _lastContent;
            }
        }

        public float Height { get; set; }

        [DataMember]
        public String Content { get; set; }

        [DataMember]
        public Boolean IsFirstContent { get; set; }

        [DataMember]
        public Boolean IsLastContent { get; set; }

        public IEnumerable<int> Annotations { get; set; }

        public IEnumerable<long> GlobalNotes { get; set; }

        public ReaderStat(int newHeadId, int firstContent, int lastContent) : this(newHeadId, DEFAULT_FLOAT, firstContent, lastContent)
        {
        }

        public ReaderStat(int newHeadId, float newHeight, int firstContent, int lastContent)
            : this(newHeadId, newHeight, DEFAULT_STRING, firstContent, lastContent)
        {
        }

        public ReaderStat(int newHeadId, String newContents, int firstContent, int lastContent) : this(newHeadId, DEFAULT_FLOAT,
            newContents, firstContent, lastContent)
        {
        }

        public ReaderStat(String newContents, int newHeadId, int firstContent, int lastContent)
            : this(newHeadId, DEFAULT_FLOAT, newContents, firstContent, lastContent)
        {
        }

        public ReaderStat(int newHeadId, float newHeight, String newContents, int firstContent, int lastContent)
        {
            _firstContent = firstContent;
            _lastContent = lastContent;
            HeadId = newHeadId;
            Height = newHeight;
            Content = newContents;
            // Annotations starts as an empty array, while GlobalNotes stays null until it is
            // assigned.
            Annotations = new int[0];
        }

        public int CompareTo(ReaderStat target)
        {
            // A null target sorts before this one.
            if (target == null) return 1;

            return SpineId.CompareTo(target.SpineId);
        }

        public int CompareTo(IReaderStat target)
        {
            if (target == null) return 1;
            return SpineId.CompareTo(target.SpineId);
        }

        public int CompareTo(string other)
        {
            // Compares the text content, not the spine id, unlike the other overloads. A null
            // Content sorts before any non-null string.
            return String.Compare(Content, other);
        }

        public int CompareTo(int other)
        {
            return SpineId.CompareTo(other);
        }

        public override int GetHashCode()
        {
            // The spine id doubles as the hash, so items with equal spine ids share a bucket.
            return SpineId;
        }
    }
}
