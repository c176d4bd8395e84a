using System.Collections.Generic;

namespace RALROZA.Presenters.Interfaces
{
    /// <summary>
    /// A selection of sections of a book's table of contents, used to limit a search.
    /// </summary>
    public interface ITOCFilter
    {
        /// <summary>
        /// The head ids selected: each selected section with all the sections below it.
        /// </summary>
        HashSet<int> Filter { get; }

        /// <summary>
        /// Selects a section with everything below it, or removes it with everything below it.
        /// </summary>
        void ModifySelections(int headId, bool selected);

        /// <summary>
        /// Empties the selection.
        /// </summary>
        void Clear();
    }
}
