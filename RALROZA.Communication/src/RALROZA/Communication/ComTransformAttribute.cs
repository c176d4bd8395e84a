/*
 * Walks an object graph by reflection and applies per-property transforms declared as attributes.
 * ApplyTo starts at an object whose class carries this attribute. TransformStep visits every
 * public property, recursing into the items of any collection that is not a string. Other
 * properties are handed to each IComTransformProperty attribute placed on them. Classes without
 * this attribute are skipped, so marking a class opts its properties in.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;

namespace RALROZA.Communication
{
	[AttributeUsage(AttributeTargets.Class)]
	internal class ComTransformAttribute : Attribute
	{
		public ComTransformAttribute() { }

		public void TransformStep(object target, object parent)
		{
			// Stops an item that is the parent object itself from being visited again. Longer
			// cycles are not caught here.
			if (target == parent) return;
            if(target.GetType().GetCustomAttributes(typeof(ComTransformAttribute),true).Length == 0)
                return;
			foreach (PropertyInfo ov in target.GetType().GetProperties())
			{
				// Strings are IEnumerable too, so they are excluded here and treated as plain
				// values.
				if (ov.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(ov.PropertyType))
				{
					foreach (object item in (IEnumerable)ov.GetValue(target, null) ?? new object[0])
						this.TransformStep(item, target);
				}
				else
				{
					// Each property attribute receives the owning object and the PropertyInfo, so
					// it can read and write the value itself.
					foreach (dynamic attrib in ov.GetCustomAttributes(true))
						if (attrib is IComTransformProperty)
							(attrib as IComTransformProperty).TransformStep(target, ov);
					//ProtoBuf is special... all classes overidde get methods
					//therefore, this is needed to see their special attributes.
					object value = ov.GetValue(target, null);
					if (value != null)
						foreach (dynamic attrib in value.GetType().GetCustomAttributes(true))
							if (attrib is IComTransformClass)
								(attrib as IComTransformClass).TransformStep(value, target);
				}
			}
		}

        public static object ApplyTo(object target)
        {
            // One step runs for each ComTransformAttribute found, inherited ones included. The
            // same object is returned, changed in place.
            dynamic[] transforms = target.GetType().GetCustomAttributes(typeof(ComTransformAttribute), true);
            foreach (ComTransformAttribute transform in transforms)
            {
                transform.TransformStep(target, null);
            }
            return target;
        }
    }
}
