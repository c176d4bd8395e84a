using System;

namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// The local user's licence to a title: its dates, offline allowance, permissions and copy allowance.
    /// </summary>
    public interface ITitleLicense
    {
        int Id { get; set; }

        int UserId { get; set; }

        int LocalTitleId { get; set; }

        Guid TitleRef { get; set; }

        Guid PublisherRef { get; set; }

        DateTime LastUCSync { get; set; }

        DateTime OfflineTimeDurationElapsed { get; set; }

        DateTime StartDate { get; set; }

        DateTime EndDate { get; set; }

        int OfflineLogins { get; set; }

        DateTime LastViewed { get; set; }

        int InitialOfflineLogins { get; set; }

        int OfflineAccessDuration { get; set; }

        short DurationType { get; set; }

        short ContentPermissions { get; set; }

        bool AccessAfterExpiration { get; set; }

        bool IsDownloaded { get; set; }

        int CurrentVersion { get; set; }

        bool IsConditionallyLicensed { get; set; }

        DateTime LastCopyRequest { get; set; }

        int RemainingCopyTerms { get; set; }
    }
}
