/*
 * A small map from table reference to a byte array, plus an id. The map is kept as two parallel
 * lists that protobuf-net writes as fields 1 and 2. The indexer keeps the lists aligned, so a
 * key's position in _Keys is the position of its bytes in _Values.
 */
using System;
using ProtoBuf;
using System.Collections.Generic;
using RALROZA.Common;

namespace RALROZA.Communication 
{
	/// <summary>
	/// Represents document ids and their associated table.
	/// </summary>
	[ProtoContract]
	public class CorrelatedIds : ICorrelatedIds, IDisposable
	{
		[ProtoMember(1)]
		public List<byte[]> _Values;
		[ProtoMember(2)]
		public List<TableRef> _Keys;

		public void Dispose()
		{
			Dispose(true);
		}

		~CorrelatedIds()
		{
			Dispose(false);
		}

		/// <summary>
		/// After this runs, any use of the indexer throws, since it reads _Keys directly.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			_Keys = null;
			_Values = null;
		}

		public CorrelatedIds()
		{
			_Keys = new List<TableRef>();
			_Values = new List<byte[]>();
			Id = 0;
		}

		public CorrelatedIds(int id, byte[] data, TableRef table)
		{
			_Keys = new List<TableRef>();
			_Values = new List<byte[]>();
			Id = id;
			this[table] = data;
		}
		
		[ProtoMember(3)]
		public int Id { get; set; }

		/// <summary>
		/// Lookup is a linear IndexOf scan, and a missing table gives null. Setting a table that is
		/// already present replaces its bytes in place, so each table appears once. For example,
		/// setting Annotation twice leaves one key holding the second array.
		/// </summary>
		public byte[] this[TableRef tableReference]
		{
			get
			{
				int index;
                if ((index = _Keys.IndexOf(tableReference)) == -1) return null;
                return _Values[index];
			}
			set
			{
				int index;
				if((index = _Keys.IndexOf(tableReference)) == -1) 
				{
                    _Keys.Add(tableReference);
                    _Values.Add(value);
                    return;
				}
                _Values[index] = value;
			}
		}
	}
}
