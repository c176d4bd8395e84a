/*
 * Helpers for the text date format used on the wire, and an entry point that runs the
 * attribute-driven transforms on an object.
 */
using RALROZA.Common;
using System;

namespace RALROZA.Communication
{
    public class Utils
    {
		public static string ToDateString(DateTime dt)
		{
            // No offset or Kind is written, and parsing gives an Unspecified Kind, so both sides
            // must agree on the time zone.
            return dt.ToString("yyyy-MM-dd HH:mm:ss.ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo);
		}
		public static DateTime FromDateString(string s)
		{
			// Null or empty text maps to DateTime.MinValue rather than throwing.
			if (string.IsNullOrEmpty(s))
				return DateTime.MinValue;
			return DateTime.ParseExact(s, "yyyy-MM-dd HH:mm:ss.ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo);
		}
        public static T Transform<T>(T target)
        {
            if (target == null)
                return target;

            return (T)ComTransformAttribute.ApplyTo(target);
        }
    }
}
