/*
 * Reply carrying a status, one library configuration, its internationalization entries and its
 * about entries, all as concrete Comm types under tags 2 to 4. Get-only interface properties
 * expose these same objects without copying or filtering.
 */
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model;
using Common.Communication;

namespace Communication.DTO;

[ProtoContract]
public class GetLibraryConfigResponse : IGetLibraryConfigResponse
{
    public GetLibraryConfigResponse() { }
    /// <summary>
    /// Stores the passed objects by reference. A null argument leaves the matching interface
    /// property null.
    /// </summary>
    public GetLibraryConfigResponse(StatusCode status, LibraryConfigComm libraryConfig, List<LibraryInternationalizationComm> internationalizations, List<AboutInfoComm> aboutInfos)
    {
        Status = status;
        _LibraryConfig = libraryConfig;
        _LibraryConfigInternationalizations = internationalizations;
        _AboutInfos = aboutInfos;
    }

    [ProtoMember(1)]
    public StatusCode Status { get; set; }

    [ProtoMember(2)]
    public LibraryConfigComm _LibraryConfig { get; set; }

    [ProtoMember(3)]
    public List<LibraryInternationalizationComm> _LibraryConfigInternationalizations { get; set; }

    [ProtoMember(4)]
    public List<AboutInfoComm> _AboutInfos { get; set; }

    /// <summary>
    /// These three expression-bodied properties read the tagged members on each access, so
    /// replacing a backing member after construction changes what they return.
    /// </summary>
    public ILibraryConfig LibraryConfig => _LibraryConfig;
    public IEnumerable<ILibraryInternationalization> LibraryConfigInternationalizations => _LibraryConfigInternationalizations;
    public IEnumerable<IAboutInfo> AboutInfos => _AboutInfos;
}
