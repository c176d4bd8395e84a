/*
 * Keeps a list of per-table maximums as TableShell entries in a private list that protobuf stores as
 * field 1. Infos shows them as ITableShell, and Add appends new entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Model
{
    [ProtoContract]
    public class TableShells : ITableShells, IModel
    {
        /// <summary>
        /// The list is created here so that Add and the Infos getter work on a new instance.
        /// </summary>
        public TableShells() {
            _Infos = new List<TableShell>();
        }

        [ProtoMember(1)]
        private List<TableShell> _Infos;
        /// <summary>
        /// The getter yields the live entries lazily, so changes to the list show up in later
        /// enumerations.
        /// </summary>
        public IEnumerable<ITableShell> Infos { get => _Infos.OfType<ITableShell>();
            set
            {
                // A null value empties the current list in place instead of replacing it.
                if(value == null)
                {
                    _Infos.Clear();
                    return;
                }
                // TableShell instances are kept as they are; other ITableShell implementations are
                // copied into new TableShell entries.
                _Infos = value.OfType<ITableShell>().Select(i => i as TableShell ?? new TableShell(i)).ToList();
            }
        }

        /// <summary>
        /// No duplicate check is made, so two calls for the same table leave two entries.
        /// </summary>
        public void Add(TableRef table, int MaxValue)
        {
            _Infos.Add(new TableShell(table, MaxValue));
        }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            throw new NotImplementedException();
        }
    }
}
