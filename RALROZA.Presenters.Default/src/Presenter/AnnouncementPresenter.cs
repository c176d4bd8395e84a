/*
 * Moves announcements and their comments, ratings, scores and attachments between the sync manager
 * and the local configuration store. DownloadNewAnnouncements drives the main flow. It downloads
 * everything since the stored sync time, picks what to notify about before saving, stores
 * announcements, tags and comments, advances the sync time and drops rejections. It then pulls
 * scores and attachments, whose failures are only logged. Changes made by the reader, such as
 * comments, ratings and read receipts, go to the server first and are then written locally.
 */
#nullable disable
using RALROZA.Communication;
using RALROZA.Common;
using RALROZA.Utility;
using RALROZA.Utility.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROZA.Model.Interfaces.Configuration;
using Common.Announcement;
using Common.Communication;
using Interfaces.Model.Announcement;
using Model.Announcement;
using RALROZA.Interfaces;

namespace Presenter
{
	public class AnnouncementPresenter
	{
		private IConfiguration configuration;
        /// <summary>
        /// Used by every server call except the announcement download itself, which uses the
        /// syncManager parameter of DownloadNewAnnouncements; the FetchScores and
        /// DownloadAttachments calls inside that method still go through this field.
        /// </summary>
        private ISyncManager syncManager;

        /// <summary>
        /// Taken by the announcement downloads and the reader's changes to announcements: all sessions of a user save on one
        /// database connection, and a download between a change's send and its save would undo or double it.
        /// </summary>
        public static readonly object SaveLock = new object();

        public AnnouncementPresenter(IConfiguration config, ISyncManager sync)
        {
	        configuration = config;
	        syncManager = sync;
        }

        /// <summary>
        /// Returns null when the server reports a failure status and an empty list when the
        /// response is null or any step throws. Otherwise it returns the announcements chosen for
        /// notification.
        /// </summary>
        public IEnumerable<IAnnouncement>? DownloadNewAnnouncements(ISyncManager syncManager, Guid publisher)
        {
            try
            {
                DateTime lastSync = configuration.GetLastAnnouncementSync();
                IGetAnnouncementsResponse? response = syncManager.DownloadAnnouncements(lastSync, publisher);

                if (response == null)
                {
                    Service.Log.Error("Could not download announcements. Response was null.");
                    return new List<IAnnouncement>();
                }

                // Missing collections are replaced with empty ones so the later save and remove
                // calls never receive null.
                if (response.Announcements == null)
                {
                    response.Announcements = new List<IAnnouncement>();
                }

                if (response.Rejections == null)
                {
                    response.Rejections = new List<IAnnouncement>();
                }

                if (response.Status != StatusCode.Success)
                {
                    Service.Log.Error($"Could not download announcements. Comm status was {response.Status}");
                    return null;
                }

                // Worked out before SaveAnnouncements, so the store is compared as it stood before
                // this batch was written.
                var notify = GetAnnouncementsToNotify(response.Announcements);
                
                configuration.SaveAnnouncements(response.Announcements);
                // The next download starts from this moment in local UTC time, written in
                // round-trip "o" format, not from a time sent by the server.
                configuration.UpdateAnnouncementConfig(AnnouncementConfigKey.LastAnnouncementSync, DateTime.UtcNow.ToString("o"));
                configuration.RemoveRejectedAnnouncements(response.Rejections);

                if (response.Tags != null)
                {
	                configuration.SaveTags(response.Tags);
                }

                if (response.Comments != null)
                {
	                configuration.SaveComments(response.Comments);
	                // Every comment is saved first, then those in the Rejected state are removed
	                // again.
	                configuration.RemoveRejectedComments(response.Comments.Where(c => c.CommentState == (int)AnnouncementCommentState.Rejected));
                }

                // A score failure, including the exception FetchScores throws on a bad status, is
                // logged as a warning and does not stop the attachment downloads or the result.
                try
                {
	                FetchScores(publisher);
                }
                catch (Exception e)
                {
	                Service.Log.Warn("Could not fetch announcement scores.", e);
                }

                // One attachment request per downloaded announcement; DownloadAttachments logs its
                // own failures, so one bad announcement does not stop the rest.
                foreach (var announcement in response.Announcements)
                {
	                DownloadAttachments(announcement.TableGuid);
                }

                return notify;
            }
            catch (Exception ex)
            {
                Service.Log.Error(ex);
                return new List<IAnnouncement>();
            }
        }

		public IEnumerable<IAnnouncement> GetAnnouncementsToNotify(IEnumerable<IAnnouncement> announcements)
		{
			return configuration.GetAnnouncementsToNotify(announcements);
		}

        public IEnumerable<IAnnouncementViewModel> GetAllAnnouncements(Guid publisherRef)
        {
			// The list is materialised first, then only items that are AnnouncementViewModel or
			// derive from it are kept; any other IAnnouncementViewModel from the store is dropped.
			return configuration.GetAllAnnouncements(publisherRef).ToList().OfType<AnnouncementViewModel>();
        }

        public IEnumerable<IAnnouncementComment> GetComments(long announcementId)
        {
	        return configuration.GetAnnouncementComments(announcementId).ToList().OfType<IAnnouncementComment>();
        }

        public void SaveComment(string comment, long announcementId)
        {
	        // The comment is sent first, and the comment from the server response, not the local
	        // text, is saved.
	        IPutAnnouncementCommentUploadResponse response = syncManager.SaveComment(comment, announcementId);
	        configuration.SaveComment(response.Comment);
        }

        public bool SubmitRating(short rating, Guid announcementRef, string userUID, Guid publisherRef)
        {
	        // The local store decides first; when it returns false, nothing is sent and the score
	        // is left unchanged.
	        if (!configuration.SubmitAnnouncementRating(userUID, announcementRef))
	        {
		        return false;
	        }
	        
	        // Server first, then the local score; the short rating is widened to int for the
	        // store.
	        syncManager.SubmitAnnouncementRating(rating, announcementRef);
            configuration.UpdateAnnouncementScore((int)rating, announcementRef, publisherRef);
            return true;
        }

        public IEnumerable<IAnnouncementAttachment> GetAttachments(Guid announcementRef)
        {
            return configuration.GetAttachments(announcementRef);
        }

        public void FetchScores(Guid publisherRef)
        {
	        IGetAnnouncementScoresResponse response = syncManager.FetchAnnouncementScores(publisherRef);
	        // A failure status throws, so callers must catch it, as DownloadNewAnnouncements does;
	        // a null score map is saved as empty.
	        if (response.Status != StatusCode.Success)
		        throw new Exception($"Could not download announcement scores. Comm status was {response.Status}");

	        if (response.AnnouncementScores == null)
		        response.AnnouncementScores = new Dictionary<Guid, int>();
	        
	        configuration.SaveScores(response.AnnouncementScores, publisherRef);
        }
        
        public void DownloadAttachments(Guid announcementRef)
        {
            try
            {
                IGetAnnouncementAttachmentsResponse response  = syncManager.DownloadAnnouncementAttachments(announcementRef);
                // Every failure, including a bad status, ends in the catch below and is only
                // logged as a warning.
                if (response.Status != StatusCode.Success)
	                throw new Exception($"Could not download attachments. Comm status was {response.Status}");

                if (response.Attachments == null)
	                response.Attachments = new List<IAnnouncementAttachment>();

                configuration.SaveAttachments(response.Attachments, announcementRef);
            }
            catch (Exception e)
            {
                Service.Log.Warn("Could not fetch announcement attachments.", e);
            }
        }

        public void MarkAnnouncementAsRead(Guid announcementRef)
        {
	        try
	        {
		        // The local read mark is stored only after the receipt upload returns; if the
		        // upload throws, the local mark is skipped and the error is logged.
		        syncManager.UploadAnnouncementReadReceipt(announcementRef);
		        configuration.MarkAnnouncementAsRead(announcementRef);
	        }
	        catch (Exception ex)
	        {
		        Service.Log.Error(ex);
	        }
        }

        public IAnnouncementAttachment GetAttachment(Guid attachmentRef)
        {
	        return configuration.GetAttachment(attachmentRef);
        }
	}
}
