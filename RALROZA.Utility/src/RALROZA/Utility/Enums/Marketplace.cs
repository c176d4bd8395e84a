namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Store a purchase is made in; its number is sent to the server as the store id.
    /// The branding names the markets by target (Default/Release, GooglePlay/GooglePlayProduction),
    /// the purchase presenter by store (…Stage/…PROD): the same markets.
    /// </summary>
    public enum Marketplace
    {
        Undefined = 0,
        ItunesPROD,
        ItunesTestFlightBeta,
        ItunesMacStore,
        ItunesTestFlightBetaMacStore,
        ProLibroPROD,
        Release = ProLibroPROD,
        ProLibroStage,
        Default = ProLibroStage,
        GooglePlayPROD,
        GooglePlayProduction = GooglePlayPROD,
        GooglePlayStage,
        GooglePlay = GooglePlayStage
    }
}
