using System;
using System.Collections.Generic;
using RALROZA.Search.Implementation;

namespace RALROZA.Search.Interfaces
{
    /// <summary>
    /// How one header scored in a search: its score, how many hit terms it has, the positions of its
    /// hits and the user notes the search hit in it.
    /// </summary>
    public interface IScoreData : ICloneable
    {
        HashSet<int> HitIndexes { get; set; }

        List<ScorableNote> Notes { get; set; }

        double Score { get; set; }

        int HitTermCount { get; set; }

        void AddPosition(IEnumerable<int> positions);

        void AddNote(int noteId, int anchorTerm, IEnumerable<int> content, IEnumerable<int> hitIndexes);

        void MergeWith(IScoreData other);
    }
}
