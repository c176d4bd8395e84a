/*
 * Exposes the current ApplicationSession and a parameterless Commit method that returns nothing.
 */
namespace RALROZA.Controllers.Interfaces;

public interface IRouteContext
{
    ApplicationSession Session { get; }

    void Commit();
}
