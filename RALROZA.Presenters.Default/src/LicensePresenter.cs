using RALROZA.Common;
using RALROZA.Model.Interfaces.Configuration;
using System;
using static RALROZA.Interfaces.Service;
using System.Linq;
using RALROZA.Communication;

namespace RALROZA.Presenters.Default
{
    public class LicensePresenter
    {
        private readonly ISyncManager syncManager;
        private readonly IConfiguration configuration;

        /// <summary>
        /// The date and time of the server, currently as recorded locally
        /// </summary>
        public DateTime ServerTime
        {
            get { return configuration.GetLastServerDateTime(); }
            set { configuration.SetLastServerDateTime(value); }
        }

        public LicensePresenter(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public LicensePresenter(ISyncManager syncManager, IConfiguration configuration)
        {
            this.syncManager = syncManager;
            this.configuration = configuration;
        }

        public void PutLocalActivity(int minutes, int titleId, DateTime openingTime)
        {
            if (DuplicateExists(minutes, titleId, openingTime))
                return;
            // a view time of less than a minute is pointless, but the server will just round up anyway, so have to do this to see that there's actual activity
            if (minutes == 0)
                minutes = 1;

            configuration.PutLocalActivity(openingTime, minutes, String.Empty, titleId);
        }

        /// <summary>
        /// Checks the database to see if the given activity is already a duplicate of an existing activity
        /// </summary>
        /// <param name="minutes">Duration of the activity</param>
        /// <param name="titleId">ID of the title to record activity for</param>
        /// <param name="openingTime">Time when the activity was opened</param>
        /// <returns>True if an identical activity, false if none</returns>
        public bool DuplicateExists(int minutes, int titleId, DateTime openingTime)
        {
            var currentActivities = configuration.GetCurrentActivities();

            var titRef = configuration.TitleInfo[titleId].TitleRef;

            return
                currentActivities.Any(
                    d2 =>
                        openingTime.Second == d2.StartTime.Second && openingTime.Minute == d2.StartTime.Minute &&
                        openingTime.Hour == d2.StartTime.Hour && openingTime.Day == d2.StartTime.Day &&
                        openingTime.Month == d2.StartTime.Month && openingTime.Year == d2.StartTime.Year &&
                        minutes == d2.Duration && titRef == d2.TitleRef);
        }

        public IActivity GetLastActivity()
        {
            return configuration.GetLastActivity();
        }

        /// <summary>
        /// Upload all local activities and delete them once the server has accepted them
        /// </summary>
        public void UploadActivities()
        {
            try
            {
                var currentActivities = configuration.GetCurrentActivities();

                if (currentActivities == null || currentActivities.Count == 0)
                    return;

                var response = syncManager.PutActivities(currentActivities, out _, out _);

                if (response.Status == StatusCode.Ok)
                    configuration.DeleteCurrentActivities();
            }
            catch (Exception ex)
            {
                Log.Error("Could not submit activities. Will try again next time.", ex);
            }
        }
    }
}
