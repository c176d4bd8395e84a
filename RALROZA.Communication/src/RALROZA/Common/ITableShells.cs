using System.Collections.Generic;

namespace RALROZA.Common
{
    /// <summary>
    /// The tables of a download with their highest row numbers.
    /// </summary>
    public interface ITableShells
    {
        IEnumerable<ITableShell> Infos { get; set; }

        void Add(TableRef table, int MaxValue);
    }
}
