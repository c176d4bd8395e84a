using System;

namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// What a title's licence lets the reader do with its text (TitleLicense.ContentPermissions, a short
    /// holding these bits). LibraryHandler reads them as Print/Copy, PrintCopyHandler as CanPrint/CanCopy.
    /// </summary>
    [Flags]
    public enum SubscriptionContentPermissions
    {
        Print = 1,
        CanPrint = Print,
        Copy = 2,
        CanCopy = Copy
    }
}
