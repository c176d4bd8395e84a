namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Kind of a store product. The publisher's web store sells subscriptions only (UnifiedProduct).
    /// </summary>
    public enum PurchaseType
    {
        subscription
    }
}
