/*
 * Contract for class-level transform steps, which receive the object and the object that holds it.
 */
namespace RALROZA.Communication
{
	internal interface IComTransformClass
	{
		void TransformStep(object target, object parent);
    }
}
