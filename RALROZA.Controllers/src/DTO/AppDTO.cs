/*
 * Request and reply objects for application-wide actions: start-up, library configurations,
 * logging, update checks, external links and reordering libraries. Each reply class carries the R
 * suffix.
 */
using global::Common.Communication;
using RALROZA.Model.sqlitenet.Configuration;
using RALROZA.Utility.Enums;
using System;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO
{
public class AddLibraryConfig { public string BrandKey { get; set; } }
public class AddLibraryConfigR { public ILibraryConfig Config { get; set; } }

public class Initialize
{
public Int32 Width { get; set; }
public Int32 Height { get; set; }
}
public class InitializeR
{
public IEnumerable<LibraryR> Libraries { get; set; }
public AppSettings Settings { get; set; }
public Common.SettingsTarget CurrentConfig { get; set; }
public Common.SettingsTarget OriginalConfig { get; set; }
public string AppBrandKey { get; set; }
public string ExternalLinkSocketId { get; set; }
public UpdateCheckR UpdateCheck { get; set; }
public string HeldArgUrl { get; set; }

/// <summary>
/// Libraries starts as an empty list, so a reply with no libraries serializes as an empty array
/// instead of null.
/// </summary>
public InitializeR()
{
this.Libraries = new List<LibraryR>();
}
}
/// <summary>
/// The state of one library at start-up: its login result and the downloads, open versions and
/// migrations running in it.
/// </summary>
public class LibraryR
{

public LoginLoginR Login { get; set; }
public IEnumerable<LibraryDownloadVersionR> RunningDownloads { get; set; }
public IEnumerable<LibraryOpenVersionR> OpenVersions { get; set; }
public IEnumerable<ExecuteMigrationR> CurrentMigrations { get; set; }

}
public class LogInfo
{
public string Info { get; set; }
public LogType Type { get; set; }
}
public class LogInfoR { }
public class ApplicationShutdown
{
public string RedirectUrl { get; set; }
}

public class UpdateCheck { }

public class UpdateCheckR
{
public bool IsAvailable { get; set; }

public bool IsRequired { get; set; }

public string UpdatePath { get; set; }
}

public class AppSendLogs
{
public string Comments { get; set; }
}
public class AppSendLogsR { }

public class DeleteLibraryConfig
{
public string BrandKey { get; set; }
}
public class DeleteLibraryConfigR { }

/// <summary>
/// A string id paired with the session it belongs to.
/// </summary>
public class StringId
{
public string Id { get; set; }
public Guid Session { get; set; }
}

/// <summary>
/// A payload with no fields, for requests that need none.
/// </summary>
public class Empty { }

public class GetLibraryConfigs { public string BrandKey { get; set; } }
/// <summary>
/// foundLibraryConfig keeps its lower-case name, so it serializes under that name unless a naming
/// setting changes it.
/// </summary>
public class GetLibraryConfigsR
{
public IEnumerable<ILibraryConfig> UserConfigs { get; set; }
public IEnumerable<ILibraryConfig> InstalledConfigs { get; set; }
public ILibraryConfig foundLibraryConfig { get; set; }
public IEnumerable<ILibraryInternationalization> InstalledInternationalizations { get; set; }
public IEnumerable<IAboutInfo> InstalledAboutInfos { get; set; }
}

public class QueryCompanionUrl
{
public string TitleRef { get; set; }
public string BrandKey { get; set; }
}
public class QueryCompanionUrlR
{
/// <summary>
/// A public field rather than a property. Newtonsoft.Json serializes public fields too, so it still
/// reaches the front end.
/// </summary>
public string Url;
}

public class ReportExternalLink
{
public string Url;
}
public class ReportExternalLinkR { }

/// <summary>
/// Two library keys with their positions, used to swap the order of two libraries.
/// </summary>
public class SwapLibraryRequest
{
public string Key1 { get; set; }

public string Key2 { get; set; }

public int Pos1 { get; set; }

public int Pos2 { get; set; }
}

public class SwapLibraryRequestR
{
}
}
