/*
 * Holds the working state while user content moves from one book edition to another: per-edition
 * version ids, spine bounds and content identifiers keyed by MigratingBook, the head ids found
 * deleted, inserted or modified, and replacement ranges or favourite offsets gathered for the new
 * edition. Conflicts are visited through SortedConflicts, an ordered list of global ids, with
 * CurrentGlobalId marking the one in view and UniversalModelHolder mapping each global id to its
 * table kind and model. The constructor does not fill SortedConflicts or UniversalModelHolder, so
 * callers must assign them before using conflict navigation or the current-model members.
 */
using RALROZA.Common;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Model.sqlitenet.Configuration;
using RALROZA.Presenters.Interfaces;
using RALROZA.Utility;
using RALROZA.Utility.Enums;

namespace RALROZA.Model.sqlitenet.MetaUserContent
{
    public class ActiveMigration :  IActiveMigration
    {
        private readonly IConfiguration config;   
  
        public Dictionary<MigratingBook, HashSet<Guid>> UCIdentifiers { get; set; }
        public Dictionary<MigratingBook, int> VersionIds { get; set; }
        public Dictionary<MigratingBook, int> SpineIdFirst { get; set; }
        public Dictionary<MigratingBook, int> SpineIdLast { get; set; }
        public List<int> SortedConflicts { get; set; }
        public Dictionary<int, ConflictType> UniversalConflictHolder { get; set; }
        public Dictionary<int, KeyValuePair<TableRef, IModel>> UniversalModelHolder { get; set; }

        public HashSet<int> DeletedHeadIds { get; set; }
        public HashSet<int> InsertedHeadIds { get; set; }
        public HashSet<int> ModifiedHeadIds { get; set; }

        public Dictionary<int, IEnumerable<IAnnotationRange>> UpdatedAnnotationRanges { get; set; }
        public Dictionary<int, int[]> UpdatedFavouriteOffset { get; set; }

        public Stack<InsertionLocation> InsertionLocations { get; set; }

        public int CurrentGlobalId { get; set; }
        

        /// <summary>
        /// The three head-id sets and both identifier sets are stored as the same instances passed
        /// in, so later changes made through either reference are seen on both sides.
        /// </summary>
        public ActiveMigration(IConfiguration config, IBookClass oldBook, IBookClass newBook, HashSet<int> deletedHeadIds, HashSet<int> modifiedHeadIds, HashSet<int> insertedHeadIds, HashSet<Guid> oldIdentifiers, HashSet<Guid>newIdentifiers)
        {
            VersionIds = new Dictionary<MigratingBook, int>
            {
                { MigratingBook.Old, oldBook.VersionId }, { MigratingBook.New, newBook.VersionId }
            };

            SpineIdFirst = new Dictionary<MigratingBook, int>
            {
                { MigratingBook.Old, oldBook.MetaContent.MinSpineId }, { MigratingBook.New, newBook.MetaContent.MinSpineId }
            };

            SpineIdLast = new Dictionary<MigratingBook, int>
            {
                { MigratingBook.Old, oldBook.MetaContent.MaxSpineId }, { MigratingBook.New, newBook.MetaContent.MaxSpineId }
            };

            UCIdentifiers = new Dictionary<MigratingBook, HashSet<Guid>>
            {
                { MigratingBook.Old, oldIdentifiers }, {  MigratingBook.New, newIdentifiers }
            };


            this.config = config;

            this.DeletedHeadIds = deletedHeadIds;
            this.InsertedHeadIds = insertedHeadIds;
            this.ModifiedHeadIds = modifiedHeadIds;

            UpdatedAnnotationRanges = new Dictionary<int, IEnumerable<IAnnotationRange>>();
            UpdatedFavouriteOffset = new Dictionary<int, int[]>();

        }

        /// <summary>
        /// Both flags compare the current entry's TableRef with their table; an id absent from the
        /// holder yields false instead of throwing.
        /// </summary>
        public bool IsCurrentAnnotation  => UniversalModelHolder.ContainsKey(CurrentGlobalId) ? UniversalModelHolder[CurrentGlobalId].Key == TableRef.Annotation : false;
        public bool IsCurrentFavourite => UniversalModelHolder.ContainsKey(CurrentGlobalId) ? UniversalModelHolder[CurrentGlobalId].Key == TableRef.Favourite : false;

        public void SetCurrent(int globalId)
        {
            CurrentGlobalId = globalId;
        }

        public IModel? GetCurrentModel()
        {
            if (UniversalModelHolder.ContainsKey(CurrentGlobalId))
            {
                return UniversalModelHolder[CurrentGlobalId].Value;
            }
            return null;
        }

        /// <summary>
        /// Looks up both ids in the configuration's version info and returns the old title as Key
        /// and the new title as Value.
        /// </summary>
        public KeyValuePair<string, string> GetVersionTitles(int oldId, int newId)
        {
            return new KeyValuePair<string, string>(config.VersionInfo[oldId].MetaInfo.Title, config.VersionInfo[newId].MetaInfo.Title);
        }


        public bool IsDeleted(int head)
        {
            return DeletedHeadIds.Contains(head);
        }

        public bool IsInserted(int head)
        {
              return InsertedHeadIds.Contains(head);
        }

        public bool IsModified(int head)
        {
                return ModifiedHeadIds.Contains(head);
        }
        



        /// <summary>
        /// Replaces any ranges stored earlier for the same annotation id, so the last call wins.
        /// </summary>
        public void UpdateNewAnnotationRanges(IAnnotation annotation, IEnumerable<IAnnotationRange> ranges)
        {
            if( UpdatedAnnotationRanges.ContainsKey(annotation.Id ))
            {
                UpdatedAnnotationRanges[annotation.Id] = ranges;
            }
            else
            {
                UpdatedAnnotationRanges.Add(annotation.Id, ranges);
            }
        }

        public void UpdateNewFavourite(IFavourite favourite, int[] heightYOffsetAndDocId)
        {
            if (UpdatedFavouriteOffset.ContainsKey(favourite.Id))
            {
                UpdatedFavouriteOffset[favourite.Id] = heightYOffsetAndDocId;
            }
            else
            {
                UpdatedFavouriteOffset.Add(favourite.Id, heightYOffsetAndDocId);
            }
        }

        /// <summary>
        /// Packs the values in the order height, y offset, document id, which is the layout the
        /// array overload stores.
        /// </summary>
        public void UpdateNewFavourite(IFavourite favourite, int docHeight, int yOffset, int docId)
        {
            UpdateNewFavourite(favourite, new[] {  docHeight, yOffset, docId});
        }

    
        /// <summary>
        /// The stored sequence is enumerated to count it, so an empty sequence counts as no
        /// suggestion.
        /// </summary>
        public bool HasSuggestedRanges(IAnnotation annotation)
        {
            return UpdatedAnnotationRanges.ContainsKey(annotation.Id) && UpdatedAnnotationRanges[annotation.Id].Count() > 0;
        }

        /// <summary>
        /// False when no entry exists, when the stored array is null, or when it has no elements.
        /// </summary>
        public bool HasSuggestedRanges(IFavourite favourite)
        {
            return UpdatedFavouriteOffset.ContainsKey(favourite.Id) && UpdatedFavouriteOffset[favourite.Id] != null && UpdatedFavouriteOffset[favourite.Id].Count() > 0;
        }


        public int GetConflictCount()
        {
            return SortedConflicts.Count;
        }

        /// <summary>
        /// Returns -1 for any index outside the list, which the next and previous lookups rely on
        /// to detect the ends.
        /// </summary>
        public int GetGlobalIdAtIndex(int index)
        {
            if( index >= 0 && index < SortedConflicts.Count)
            {
                    return SortedConflicts[index];
            }
            return -1;
        }

        public int GetIndexOfGlobalId(int globalId)
        {
            return SortedConflicts.IndexOf(globalId);
        }

        public int GetFirstConflict()
        {
            if( SortedConflicts.Count > 0 )
            {
                return SortedConflicts.First();
            }

            return -1;
        }

        public int GetLastConflict()
        {
            if (SortedConflicts.Count > 0)
            {
                return SortedConflicts.Last();

            }
            return -1;
        }

        /// <summary>
        /// Steps one place forward from the given id's position; at the last conflict it returns
        /// the same id. An id not in the list has index -1, so the step lands on index 0: with [10,
        /// 20, 30], next of 30 gives 30 and next of 99 gives 10.
        /// </summary>
        public int GetNextConflict(int fromGlobalId)
        {
            var from = GetIndexOfGlobalId(fromGlobalId);

            var found = GetGlobalIdAtIndex(++from);

            if ( found != -1 ) return found;

            return fromGlobalId;
            
        }

        /// <summary>
        /// Steps one place back, and the first conflict returns itself. An unknown id gives index
        /// -2, which is out of range, so the id comes back unchanged: with [10, 20, 30], previous
        /// of 20 gives 10 and previous of 99 gives 99.
        /// </summary>
        public int GetPreviousConflict(int fromGlobalId)
        {
            var from = GetIndexOfGlobalId(fromGlobalId);

            var found = GetGlobalIdAtIndex(--from);

            if (found != -1) return found;

            return fromGlobalId;
        }


        /// <summary>
        /// Builds the migration set from the stored old and new version ids and the given user id.
        /// </summary>
        public IMigrationSet ToMigrationSet(int userId)
        {
           return new MigrationSet(VersionIds[MigratingBook.Old], VersionIds[MigratingBook.New], userId, false);
        }
    }
}
