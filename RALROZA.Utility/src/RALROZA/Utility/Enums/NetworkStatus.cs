namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Reachability of the server. Unreachable is NotReachable and WifiCapable is
    /// ReachableViaWiFiNetwork (the same states under the presenters' names).
    /// </summary>
    public enum NetworkStatus
    {
        NotReachable = 0,
        Unreachable = NotReachable,
        ReachableViaWiFiNetwork = 1,
        WifiCapable = ReachableViaWiFiNetwork,
        Reachable_Cellular = 2,
        HighSpeedInternet = 3,
        ProxyAuthenticationRequired = 4,
        Unknown = 5,
        Invalid = 6
    }
}
