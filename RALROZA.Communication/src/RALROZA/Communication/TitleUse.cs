/*
 * One usage session of a title: a start time, a length in whole minutes and an IP address held as
 * text.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
	[ProtoContract]
	public class TitleUse : ITitleUse
	{
		/// <summary>
		/// A new session starts now in UTC, with zero minutes and an empty address.
		/// </summary>
		public TitleUse()
		{
			StartTime = DateTime.UtcNow;
			DurationMinutes = 0;
			IPAddr = string.Empty;
		}
		public TitleUse(DateTime startTime, int durationMinutes, string ipAddr)
		{
			StartTime = startTime;
			DurationMinutes = durationMinutes;
			IPAddr = ipAddr;
		}
		[ProtoMember(1)]
		public DateTime StartTime { get; set; }
		[ProtoMember(2)]
		public int DurationMinutes { get; set; }
		[ProtoMember(3)]
		public string IPAddr { get; set; }
	}
}
