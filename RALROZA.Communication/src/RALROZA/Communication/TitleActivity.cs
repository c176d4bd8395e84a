/*
 * Groups the usage sessions of one title, keyed by its Guid. protobuf-net writes the concrete list
 * _Activity, while callers work with the Activity interface view.
 */
using RALROZA.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace RALROZA.Communication
{
	[ProtoContract]
	public class TitleActivity : RALROZA.Common.ITitleActivity
	{
		public TitleActivity() { }
		public TitleActivity(Guid titleRef, IEnumerable<ITitleUse> titleActivity)
		{
			Activity = titleActivity;
			TitleRef = titleRef;
		}
		[ProtoMember(1)]
		public Guid TitleRef { get; set; }
		[ProtoMember(2)]
		public List<TitleUse> _Activity { get; set; }
		public IEnumerable<ITitleUse> Activity
		{
			get { return (_Activity ?? new List<TitleUse>()).OfType<ITitleUse>(); }
			// A null value gives an empty list. Items that are not TitleUse are dropped rather
			// than copied.
			set 
			{ 
				if(value == null)
					_Activity = new List<TitleUse>();
				else
					_Activity = value.OfType<TitleUse>().ToList();
			}
		}
	}
}
