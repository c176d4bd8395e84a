/*
 * Contract for attributes that act on one property of a given target object through Apply.
 */
namespace RALROZA.Model.Attributes
{
    public interface IModelPropertyAttribute
    {
        void Apply(object target, System.Reflection.PropertyInfo info);
    }
}
