using System.Collections.Generic;
using System.Linq;
using RALROZA.Search.Interfaces;

namespace RALROZA.Search.Implementation
{
    /// <summary>
    /// How one header scored in a search. Merging adds the other header data's positions, notes
    /// (a note already held is kept once), score and hit term count; ComplexToken trims the merged
    /// positions and notes afterwards.
    /// </summary>
    public class ScoreData : IScoreData
    {
        public HashSet<int> HitIndexes { get; set; } = new HashSet<int>();

        public List<ScorableNote> Notes { get; set; } = new List<ScorableNote>();

        public double Score { get; set; }

        public int HitTermCount { get; set; }

        public void AddPosition(IEnumerable<int> positions)
        {
            HitIndexes.UnionWith(positions);
        }

        public void AddNote(int noteId, int anchorTerm, IEnumerable<int> content, IEnumerable<int> hitIndexes)
        {
            Notes.Add(new ScorableNote(noteId, anchorTerm, content, hitIndexes));
        }

        public void MergeWith(IScoreData other)
        {
            if (other == null) return;
            HitIndexes.UnionWith(other.HitIndexes);
            foreach (var note in other.Notes)
            {
                if (!Notes.Any(x => x.NoteId == note.NoteId))
                {
                    Notes.Add(note);
                }
            }
            Score += other.Score;
            HitTermCount += other.HitTermCount;
        }

        /// <summary>
        /// A deep copy: the position set and the note list are new, and each note keeps copies of
        /// its arrays.
        /// </summary>
        public object Clone()
        {
            return new ScoreData
            {
                HitIndexes = new HashSet<int>(HitIndexes),
                Notes = Notes.Select(x => new ScorableNote(x.NoteId, x.AnchorTerm, x.Content, x.HitIndexes)).ToList(),
                Score = Score,
                HitTermCount = HitTermCount
            };
        }
    }
}
