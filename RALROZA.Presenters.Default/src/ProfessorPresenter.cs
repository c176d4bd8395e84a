/*
 * Forwards chat and book-processing requests to the sync manager and turns failures into fallback
 * values instead of exceptions. The chat title and model lists come back empty unless the response
 * exists, reports OK and carries a list. Processing-state lookups map any exception to FAILED.
 * Posting a chat passes the injected HTTP client to the sync manager, logs any failure and returns
 * a null stream together with a status.
 */
using Common.Communication;
using Common.Utility;
using RALROZA.Common;
using RALROZA.Common.Professor;
using RALROZA.Communication;
using RALROZA.Interfaces;
using static RALROZA.Interfaces.Service;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.Professor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ChatTitle = RALROZA.Model.Professor.ChatTitle;


namespace RALROZA.Presenters.Default
{
    public class ProfessorPresenter
    {
        private readonly IBookClass book;
        private readonly ISyncManager syncManager;
        private readonly IConfiguration configuration;
        private readonly System.Net.Http.HttpClient professorClient;

        public ProfessorPresenter(IBookClass newBook, ISyncManager syncManager, IConfiguration config, System.Net.Http.HttpClient professorClient)
        {
            book = newBook;
            configuration = config;
            this.syncManager = syncManager;
            this.professorClient = professorClient;
        }

        public IEnumerable<ChatTitle> GetChatTitles()
        {
            var response = syncManager.GetChatTitles();
            // All three checks must pass. A null response, a non-OK status or a null list each
            // yield an empty list, so callers can enumerate the result without a null check.
            if (response is not null && response.Status == StatusCode.OK && response.ChatTitles is not null)
            {
                return response.ChatTitles.Cast<ChatTitle>();
            }
            return new List<ChatTitle>();
        }

        public IEnumerable<ChatModel> GetChatModels()
        {
            var response = syncManager.GetChatModels();
            if (response is not null && response.Status == StatusCode.OK && response.ChatModels is not null)
            {
                return response.ChatModels.Cast<ChatModel>();
            }
            return new List<ChatModel>();
        }

        public ProfessorProcessingState GetChatTitleProcessingState(Guid versionRef)
        {
            try
            {
                // Any exception, including the NullReferenceException from a null state response,
                // is reported as FAILED instead of propagating.
                return syncManager.GetChatTitleState(versionRef).ProfessorProcessingState;
            }
            catch
            {
                return ProfessorProcessingState.FAILED;
            }
        }

        public async Task<(Stream? result, StatusCode status)> PostChat(IChatRequest data)
        {
            // This stays NO_ATTEMPT if the sync call throws before returning, so the catch can
            // tell a call that never completed from one that reported an error.
            var postStatus = StatusCode.NO_ATTEMPT;
            try
            {
                (var result, var status) = await syncManager.PostChat(data, this.professorClient);
                postStatus = status;

                if (result is not null && status == StatusCode.OK)
                {
                    return (result, status);
                }
                throw new Exception($"Error posting chat.  StatusCode: {status}");
            }
            catch (Exception E)
            {
                Log.Error(E);
                // An OK status here can only mean the stream came back null, so it is reported as
                // NO_ATTEMPT rather than OK. For example, (null, OK) becomes (null, NO_ATTEMPT),
                // while any other status is passed through unchanged.
                return (result: null, status: postStatus == StatusCode.OK ? StatusCode.NO_ATTEMPT : postStatus);
            }
        }

        public IPostProcessBookR? ProcessBook(Guid versionRef)
        {
            return syncManager.ProcessBook(versionRef);
        }
    }
}
