/*
 * Reply to an update request, repeating the session and version pair and carrying instruction sets
 * as byte arrays. The arrays are serialized through the tagged _InstructionSets list, while
 * InstructionSets gives callers an IEnumerable view over it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using RALROZA.Common;


namespace RALROZA.Communication
{
	[ProtoContract]
	public class RequUpdateR : IRequestUpdateResponse
	{
		public RequUpdateR()
		{
		}
		public RequUpdateR(StatusCode status, int protocolId, Guid sessionRef, Guid startingVersionRef, Guid resultingVersionRef, IEnumerable<byte[]> instructions)
		{
			Status = status;
			ProtocolId = protocolId;
			SessionRef = sessionRef;
			StartingVersionRef = startingVersionRef;
			ResultingVersionRef = resultingVersionRef;
			InstructionSets = instructions;
		}

		#region IRequestUpdateResponse Members

		[ProtoMember(1)]
		public StatusCode Status
		{
			get;
			set;
		}

		[ProtoMember(2)]
		public int ProtocolId
		{
			get;
			set;
		}

		[ProtoMember(3)]
		public Guid SessionRef
		{
			get;
			set;
		}

		[ProtoMember(4)]
		public Guid StartingVersionRef
		{
			get;
			set;
		}

		[ProtoMember(5)]
		public Guid ResultingVersionRef
		{
			get;
			set;
		}

		[ProtoMember(6)]
		public List<byte[]> _InstructionSets
		{
			get;
			set;
		}
		/// <summary>
		/// The getter returns null when the list is unset, as on a default-constructed instance,
		/// and otherwise a lazy view. The setter stores null as an empty list and drops null
		/// arrays, so {a, null, b} becomes two entries.
		/// </summary>
		public IEnumerable<byte[]> InstructionSets
		{
			get
			{
				List<byte[]> s = _InstructionSets;
				if (s == null) return null;
				return s.OfType<byte[]>();
			}
			set
			{
				if (value == null)
					_InstructionSets = new List<byte[]>();
				else
					_InstructionSets = value.OfType<byte[]>().ToList();
			}
		}
		#endregion
	}
}
