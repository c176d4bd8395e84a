/*
 * Contract for property-level transform steps, which receive the owning object and the property to
 * change.
 */
using System.Reflection;

namespace RALROZA.Communication
{
	internal interface IComTransformProperty
	{
		void TransformStep(object target, PropertyInfo targetProperty);
	}
}
