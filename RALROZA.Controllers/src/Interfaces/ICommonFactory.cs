/*
 * Declares factory methods for a user's IConfiguration, an ISyncManager and an IActiveMigration,
 * so callers depend only on these interfaces.
 */
namespace RALROZA.Controllers.Interfaces;

using RALROZA.Communication;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Presenters.Interfaces;

using System;
using System.Collections.Generic;

public interface ICommonFactory
{
    IConfiguration CreateConfiguration(
        IUser user);

    ISyncManager CreateSyncManager(
        bool memoryOnlySaving,
        Guid session = default(Guid));

    /// <summary>
    /// Takes the old and new IBookClass, sets of deleted, modified and inserted head ids, and old
    /// and new Guid identifier sets. Passing them as HashSet gives average constant-time membership
    /// checks.
    /// </summary>
    IActiveMigration CreateActiveMigration(
        IConfiguration config,
        IBookClass oldBook,
        IBookClass newBook,
        HashSet<int> deletedHeadIds,
        HashSet<int> modifiedHeadIds,
        HashSet<int> insertedHeadIds,
        HashSet<Guid> oldIdentifiers,
        HashSet<Guid> newIdentifiers);
}
