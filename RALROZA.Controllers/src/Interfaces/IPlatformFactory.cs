/*
 * Groups the construction of platform-dependent objects behind one factory, so callers receive
 * only interface types and each implementation can build its own concrete handlers. Most members
 * create a handler or connector, and the file manager is rooted at a given path.
 * TriggerNativeFileSelector stands apart because it performs the selection directly and returns a
 * string.
 */
namespace RALROZA.Controllers.Interfaces;

using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Controllers.Routing;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Presenters.Default;
using RALROZA.Presenters.Interfaces;
using RALROZA.Utility.Enums;
using RALROZA.Views.Interfaces;

using System;
using System.Diagnostics.Contracts;
using RALROZA.Utility;
using System.Text.RegularExpressions;
using global::Interfaces.Views;

public interface IPlatformFactory
{
    IFileManager CreateFileManager(
        string rootPath);

    /// <summary>
    /// Receives the presenter, a default publisher Guid, a culture code, a store root, a
    /// Marketplace, a Socket for store messages and the ISyncManager, so every dependency of the
    /// handler is passed in from outside.
    /// </summary>
    INativePurchaseHandler CreateNativePurchaseHandler(
        PurchasePresenter presenter,
        Guid defaultPublisher,
        string cultureCode,
        string storeRoot,
        Marketplace market,
        Socket storeMessageSocket,
        ISyncManager syncManager);

    ISocketConnector CreateSocketConnector();

    ICK CreateCK();

    /// <summary>
    /// This overload takes a progress sink for ExternalLinkingPayload values, a flat payload, a URL
    /// prefix and two Regex patterns; the overload that follows takes no arguments at all.
    /// </summary>
    INativeMediaHandler CreateNativeMediaHandler(
        IProgress<ExternalLinkingPayload> externalLinkProg,
        ExternalLinkingPayload flatPayload,
        string prefixUrl,
        Regex vuforia,
        Regex extLink);

    INativeMediaHandler CreateNativeMediaHandler();

    INativePrintHandler CreateNativePrintHandler();

    IShutdownHandler CreateShutdownHandler(
        string dataRedirectUrl);

    INativeSsoHandler CreateNativeSsoHandler(
        string microsoftClientId);

    INativeOptionsHandler CreateNativeOptionsHandler();

    /// <summary>
    /// Returns a plain string rather than a handler; TriggerNativeFileSelectR.SelectedFilePath uses
    /// the same type.
    /// </summary>
    string TriggerNativeFileSelector(
        string title,
        string defaultExtension,
        string filter);
}
