namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Outcome of a store purchase, as the store returns it in the "result" number of its reply.
    /// </summary>
    public enum PurchaseResult
    {
        Success = 0,
        Declined = 1,
        Error = 2
    }
}
