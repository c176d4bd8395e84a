namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Result of asking whether a book version may be opened or downloaded.
    /// The model, presenter and handlers spell some results differently: OK is Success,
    /// OfflineSuccess is Granted (the local checks passed), OfflineLoginsExhausted is OfflineLoginLimitReached,
    /// OfflineTimeExpired is Expired (the licence's offline access duration has run out).
    /// </summary>
    public enum AccessResult
    {
        OK,
        Success = OK,
        OfflineSuccess,
        Granted = OfflineSuccess,
        OfflineLoginsExhausted,
        OfflineLoginLimitReached = OfflineLoginsExhausted,
        OfflineTimeExpired,
        Expired = OfflineTimeExpired,
        NotDownloaded,
        NotOwned,
        NoMoreLicencesUsable,
        Revoked,
        AccessDenied,
        RequestAccess,
        SubscriptionActionNeeded,
        SubscriptionNeeded,
        SubscriptionWarning,
        FailZeroBalance,
        OfflineLoginFailure,
        CurrentlyUpdating,
        MigrationAvailable,
        WorkingStart,
        LibraryClosed
    }
}
