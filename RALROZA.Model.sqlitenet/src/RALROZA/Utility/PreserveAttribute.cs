/*
 * Declares an attribute with no members that marks classes such as SpineDoc.
 */
namespace RALROZA.Utility;

public class PreserveAttribute : Attribute
{
    public PreserveAttribute()
    {
    }
}
