/*
 * Looks up one ILibrary by its string key, or returns every library as a List.
 */
namespace RALROZA.Controllers.Interfaces;

using System.Collections.Generic;

public interface IHardCodedLibraryProvider
{
    ILibrary GetLibrary(string libraryKey);

    List<ILibrary> GetAllLibraries();
}
