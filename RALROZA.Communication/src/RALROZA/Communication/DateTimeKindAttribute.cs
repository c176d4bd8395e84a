/*
 * Property attribute that relabels a DateTime value with a fixed Kind during the transform walk.
 */
using System;
using System.Reflection;

namespace RALROZA.Communication
{
	[AttributeUsage(AttributeTargets.Property)]
	internal class DateTimeKindAttribute : Attribute, IComTransformProperty
	{
		public DateTimeKind Kind { get; private set; }

		public DateTimeKindAttribute(DateTimeKind kind)
		{
			Kind = kind;
		}

		#region IComTransformProperty Members

		public void TransformStep(object target, PropertyInfo targetProperty)
		{
			// Properties of other types are ignored. Only the Kind label changes and the ticks are
			// kept, so 12:00 Unspecified becomes 12:00 Utc, not a shifted time.
			if (targetProperty.PropertyType == typeof(DateTime))
			{
                DateTime dt =((DateTime)targetProperty.GetValue(target, null));
				if (dt.Kind != this.Kind)
					targetProperty.SetValue(target, new DateTime(dt.Ticks, Kind), null);
			}
		}
		#endregion
	}
}
