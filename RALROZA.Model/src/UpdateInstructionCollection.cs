/*
 * Keeps update instructions in separate insert, delete and modify lists, which protobuf serializes
 * as fields 1 to 3. Callers add entries with AddAction and read them back by action through the
 * indexer, or filtered by table flags through Fetch.
 */
using ProtoBuf;
using RALROZA.Common;
using System.Collections.Generic;
using System.Linq;

namespace RALROZA.Model
{
    [ProtoContract]
    public class UpdateInstructionCollection : IUpdateInstructionCollection
    {
        [ProtoMember(1)]
        private List<UpdateInstruction> _insertions;        
        [ProtoMember(2)]
        private List<UpdateInstruction> _deletions;
        [ProtoMember(3)]
        private List<UpdateInstruction> _modifications;

        /// <summary>
        /// Returns a lazily evaluated view of the list for the action; any other UpdateAction value
        /// yields null.
        /// </summary>
        public IEnumerable<IUpdateInstruction> this[UpdateAction index] {
            get {
                switch (index)
                {
                    case UpdateAction.Delete:
                        return _deletions.OfType<IUpdateInstruction>();
                
                    case UpdateAction.Insert:
                        return _insertions.OfType<IUpdateInstruction>();

                    case UpdateAction.Modify:
                        return _modifications.OfType<IUpdateInstruction>();
                
                    default:
                        return null;
                }
            }
        }

        public UpdateInstructionCollection()
        {
            // All three lists start empty, so the indexer and the counts work on a freshly
            // constructed collection.
            _insertions = new();            
            _deletions = new();
            _modifications = new();
        }

        /// <summary>
        /// Builds one instruction from the row ids and table reference and appends it to the list
        /// for the action. An unknown action drops it silently, and duplicates are not checked.
        /// </summary>
        public void AddAction(UpdateAction action, int targetRowId, int targetSourceId, TableRef tableRef)
        {
            var ui = new UpdateInstruction {
                rowSourceId = targetSourceId,
                rowTargetId = targetRowId,
                TableId = tableRef
            };

            switch (action)
            {
                case UpdateAction.Delete:
                    _deletions.Add(ui);
                    break;

                case UpdateAction.Insert:
                    _insertions.Add(ui);
                    break;

                case UpdateAction.Modify:
                    _modifications.Add(ui);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Writes how many insertions, deletions and modifications the collection holds.
        /// </summary>
        public void AppendToStringBuilder(System.Text.StringBuilder sb)
        {
            sb.AppendFormat("{{ Insertions:{0}, Deletions:{1}, Modifications:{2} }}", _insertions.Count, _deletions.Count, _modifications.Count);
        }

        public IEnumerable<IUpdateInstruction> Fetch(UpdateAction action, TableRef table)
        {
            // Keeps instructions whose TableId shares at least one bit with table, then copies
            // them into an array. For example, if two TableRef flags were 1 and 2, passing 3 would
            // match instructions tagged with either one, while an AND result of 0 excludes an
            // instruction.
            return this[action].Where(ui => (ulong)(((ICommonUpdateInstruction)ui).TableId & table) > 0).Select(ui => ui).ToArray();
        }
    }
}
