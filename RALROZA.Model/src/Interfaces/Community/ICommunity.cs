using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Communication;
using Interfaces.Model.Community;
using RALROZA.Common;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility.Enums;
using RALROZA.Utility.Interfaces;

namespace RALROZA.Model.Interfaces.Community
{
    /// <summary>
    /// The community store of a book: form submissions with their attachments, and shared (global) notes.
    /// </summary>
    public interface ICommunity : IDisposable
    {
        void Close();

        DateTime GetLastCommunitySync();

        ICommunityConfig GetCommunityConfig(CommunityConfigKey key, string defaultValue, int? versionId);

        void UpdateCommunityConfig(CommunityConfigKey key, string value);

        IEnumerable<IUserFormSubmission> GetUnuploadedSubmissions(out Dictionary<Guid, List<Guid>> submissionToTitles, out Dictionary<Guid, Guid> userFormDefinitionRef, out Dictionary<Guid, Guid> submissionToVersionRef, Guid titleRef);

        void SaveFailedSubmission(IUserFormSubmission sub, IEnumerable<IUserFormSubmissionAttachment> attachments, Guid userFormDefinitionRef, Guid versionRef);

        void SaveFailedAttachments(IUserFormSubmission sub, IEnumerable<IUserFormSubmissionAttachment> attachments);

        void PurgeUnuploadedAttachments(Guid userFormSubmissionRef);

        void PurgeUnuploadedSubmissions();

        Dictionary<Guid, List<IUserFormSubmissionAttachment>> GetUnuploadedAttachments();

        Task SaveSubmissions(IEnumerable<IUserFormSubmission> respSubmissions, IEnumerable<IUserFormDefinition> definitions, List<ISubmissionDefinitionPair> submissionDefinitionPairs, IDownloadStateInfoLocal download, IProgress<IDownloadStateInfoLocal> progress);

        void SaveAttachments(IEnumerable<IUserFormSubmissionAttachment> attachments, Guid userFormSubmissionRef);

        IEnumerable<IUserFormSubmissionViewModel> GetAllSubmissions();

        IUserFormSubmissionViewModel GetUserFormSubmission(long id);

        IEnumerable<IUserFormSubmissionAttachment> GetAttachments(Guid userFormSubmissionRef);

        void RemoveRejects(IEnumerable<IUserFormSubmission> respRejections);

        IUserFormSubmissionAttachment GetAttachment(Guid attachmentRef);

        IUserFormDefinition GetActiveUserFormDefinition(int formType);

        bool IsAnyFirstAttachmentDownloadDoneForTitle();

        void AddFirstAttachmentDownloadDone(Guid submissionRef);

        IUserFormSubmissionViewModel GetNextCriticalUserFormSubmission(Guid userFormSubmissionRef);

        void HandleGlobalNotesForVersion(IGetGlobalNotesForVersionResponse getGlobalNotesForVersion, int localVersionId, List<int> existingVersionsForTitle);

        void GetLocalGlobalNotes(int versionId, out IEnumerable<IGlobalNote> globalNotes, out IEnumerable<IGlobalNoteRange> globalNoteRanges);

        IEnumerable<IRelationalGlobalNoteRange> GetGlobalNoteRangesForHeader(int versionId, int headerId, bool canManageContentReview);

        IEnumerable<long> GlobalNotesForDoc(int headId);

        IEnumerable<IContentGlobalNote> CreateContentGlobalNotes(IEnumerable<KeyValuePair<long, bool>> result);

        IEnumerable<IIntValuePair> ResolveCommunityTermTermList(List<IQueryToken> term);

        IEnumerable<IIntValuePair> ResolveSubmissionTermList(IList<IQueryToken> term);

        IEnumerable<IMetaSubmission> GetAllSubmissionDocOccurrences(IEnumerable<int> fielding1, IEnumerable<int> fielding2, HashSet<int> tocFilter);
    }
}
