using System;
using System.Collections.Generic;
using RALROZA.Common;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Utility;
using RALROZA.Utility.Enums;

namespace RALROZA.Presenters.Interfaces
{
	/// <summary>
	/// A migration of user content from an older version of a book to a newer one, under way.
	/// </summary>
	public interface IActiveMigration
	{
		Dictionary<MigratingBook, HashSet<Guid>> UCIdentifiers { get; set; }

		Dictionary<MigratingBook, int> VersionIds { get; set; }

		Dictionary<MigratingBook, int> SpineIdFirst { get; set; }

		Dictionary<MigratingBook, int> SpineIdLast { get; set; }

		List<int> SortedConflicts { get; set; }

		Dictionary<int, ConflictType> UniversalConflictHolder { get; set; }

		Dictionary<int, KeyValuePair<TableRef, IModel>> UniversalModelHolder { get; set; }

		HashSet<int> DeletedHeadIds { get; set; }

		HashSet<int> InsertedHeadIds { get; set; }

		HashSet<int> ModifiedHeadIds { get; set; }

		Dictionary<int, IEnumerable<IAnnotationRange>> UpdatedAnnotationRanges { get; set; }

		Dictionary<int, int[]> UpdatedFavouriteOffset { get; set; }

		Stack<InsertionLocation> InsertionLocations { get; set; }

		int CurrentGlobalId { get; set; }

		bool IsCurrentAnnotation { get; }

		bool IsCurrentFavourite { get; }

		void SetCurrent(int globalId);

		IModel GetCurrentModel();

		void UpdateNewAnnotationRanges(IAnnotation annotation, IEnumerable<IAnnotationRange> ranges);

		void UpdateNewFavourite(IFavourite favourite, int[] heightYOffsetAndDocId);

		void UpdateNewFavourite(IFavourite favourite, int docHeight, int yOffset, int docId);

		int GetGlobalIdAtIndex(int index);

		int GetIndexOfGlobalId(int globalId);

		int GetFirstConflict();

		int GetLastConflict();

		int GetNextConflict(int fromGlobalId);

		int GetPreviousConflict(int fromGlobalId);

		IMigrationSet ToMigrationSet(int userId);
	}
}
