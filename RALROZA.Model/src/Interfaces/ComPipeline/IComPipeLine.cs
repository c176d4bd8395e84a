using RALROZA.Common;
using RALROZA.Model;

namespace RALROZA.Model.Interfaces.ComPipeline
{
    public interface IComPipeLine : IDisposable
    {
        bool CheckDatabaseIntegrity();
        bool CheckDatabaseData();
        bool TableHasRows(TableRef table);
        IEnumerable<IResource> GetResourcesByType(ResourceType resourceType);
        IEnumerable<IResource> GetAboutResources(IEnumerable<int> ids);
        void RekeyDatabse(string newKey, string oldKey);
        void DeleteDatabase();
        HashSet<int> SetConflictedRows(TableRef table, IEnumerable<ICorrelatedIds> rowDatas);
        void SetPanRows(TableRef tab, IDictionary<string, int> docIds);
        HashSet<int> SetRows(TableRef table, IEnumerable<ICorrelatedIds> rowDatas);
        HashSet<int> UpdateRows(TableRef table, IEnumerable<ICorrelatedIds> rowDatas);
        int DeleteRows(IEnumerable<IUpdateInstruction> rowDatas);
        void ClearLastPositions();
        void ClearTable(TableRef table);
        /// <summary>
        /// Packs downloaded rows of one table into the bytes of a rows response, to be stored in a
        /// file and written into the database later (see the sync manager's stitching).
        /// </summary>
        byte[] ExecuteLazyUpdate(TableRef table, IEnumerable<ICorrelatedIds> rows, int count, ITableShell tableShell);
    }
}
