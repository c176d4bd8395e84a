/*
 * Property attribute that forces a DateTime property's Kind to the kind passed to its constructor,
 * writing the adjusted value back into the same object; properties of any other type, including
 * nullable DateTime, are left untouched.
 */
using System;

namespace RALROZA.Model.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SpecifyDateTimeAttribute : Attribute, IModelPropertyAttribute
    {
        public DateTimeKind ExpectedKind { get; private set; }

        public SpecifyDateTimeAttribute(DateTimeKind kind)
        {
            ExpectedKind = kind;
        }

        public void Apply(object targetObject, System.Reflection.PropertyInfo targetProperty)
        {
            if (targetProperty.PropertyType == typeof(DateTime))
            {
                var v = (DateTime)(targetProperty.GetValue(targetObject));

                DateTime output;

                // An equal kind keeps the value; if either side is Unspecified only the Kind flag
                // changes and the clock digits stay the same; otherwise Utc is converted to local
                // time and Local to UTC.
                if (v.Kind == ExpectedKind) output = v;
                else
                if (v.Kind == DateTimeKind.Unspecified || ExpectedKind == DateTimeKind.Unspecified) output = DateTime.SpecifyKind(v, ExpectedKind);
                else
                if (v.Kind == DateTimeKind.Utc) output = v.ToLocalTime();
                else
                    output = v.ToUniversalTime();

                targetProperty.SetValue(targetObject, output);
            }
        }
    }

}
