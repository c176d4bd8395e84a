/*
 * Routes professor chat and book-processing requests for one book to a ProfessorPresenter built in
 * Initialize, so Initialize must run before any route method. Chat returns the presenter's chat
 * stream directly as an HTTP event-stream response. SocketChat returns a socket id at once and
 * relays the same kind of stream line by line over that socket on a background task. The models,
 * titles, processBook and title-processing-state routes each reply with an empty response right
 * away, then report their real result later through the session's professor socket keyed by the
 * book's VersionId. A static semaphore makes socket chats across all handler instances run one at
 * a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using RALROZA.Common;
using RALROZA.Common.Professor;
using RALROZA.Controllers.DTO;
using RALROZA.Controllers.DTO.Professor;
using RALROZA.Controllers.Interfaces;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using static RALROZA.Interfaces.Service;
using RALROZA.Model.Professor;
using RALROZA.Presenters.Default;
using RALROZA.Utility;
using RALROZA.Utility.Enums;
using ChatRequest = RALROZA.Model.Professor.ChatRequest;
using PostProcessBook = Communication.DTO.PostProcessBook;
using PostProcessBookR = Communication.DTO.PostProcessBookR;
using ProfessorProcessingState = Common.Utility.ProfessorProcessingState;

namespace RALROZA.Controllers.ViewHandlers
{
    public class ProfessorHandler : BookRouteHandler
    {
        /// <summary>
        /// Shared by every handler instance with a count of one, so only one socket chat reads a
        /// presenter stream at a time. Others wait in WaitAsync until the Release in the finally
        /// block.
        /// </summary>
        private static readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        private ProfessorPresenter Presenter;

        public override void Initialize(IRequest request)
        {
            base.Initialize(request);
            var commonFactory = ReaderApplication.Current.CommonFactory;
            var conf = commonFactory.CreateConfiguration(AuthorizedSession?.User);
            var uid = Guid.Empty;
            // If there is no session or user, or SessionUID is not a valid GUID, TryParse leaves
            // uid as Guid.Empty, and the sync manager is created with that value.
            Guid.TryParse(AuthorizedSession?.User?.SessionUID, out uid);
            // The first argument tells the sync manager whether the app is running on Android.
            var sync = App.CommonFactory.CreateSyncManager(ReaderApplication.Current.Platform == Platform.Android, uid);

            // Presenter is assigned only here, and every route below dereferences it.
            Presenter = new ProfessorPresenter(Book, sync, conf, App.ProfessorClient);
        }

        [ViewRoute("professor/chat", AuthorizationLevel.Dynamic, AuthorizationLevel.Dynamic)]
        public async Task<HttpResponseMessage> Chat(Request<ChatRequest> request)
        {
            // Call the Chat method and receive both the stream and the result code
            var (stream, resultCode) = await Presenter.PostChat(request.Data);

            // Create the HttpResponseMessage with the appropriate status code
            var response = new HttpResponseMessage();
            // Any result code other than Success becomes 500, even when a stream came back.
            response.StatusCode = resultCode == StatusCode.Success ? System.Net.HttpStatusCode.OK : HttpStatusCode.InternalServerError;

            // Set the content of the response with the text stream
            response.Content = stream != null ? new StreamContent(stream) : null;
            // The null-conditional skips the header when there is no stream, which leaves a
            // response with no body.
            response.Content?.Headers.Add("Content-Type", "text/event-stream");
            return response;
        }

        [ViewRoute("professor/socketChat", AuthorizationLevel.None, AuthorizationLevel.Dynamic)]
        public Response SocketChat(Request<ChatRequest> request)
        {
            AuthorizedSession.Sockets.TryGetValue(request.Data.SocketId, out var resSocket);
            // An existing socket with the requested id is reused; otherwise a new one named
            // ChatSocket is created. Guid.Parse throws if SocketId is not a GUID.
            var socket = resSocket ?? AuthorizedSession.CreateSocket(Guid.Parse(request.Data.SocketId), "ChatSocket", int.MaxValue);

            // The task is not awaited, so the response carrying the socket id returns before any
            // chat data is sent, and the client listens on that socket.
            Task.Factory.StartNew(async () =>
            {
                await semaphore.WaitAsync();
                try
                {
                    var (stream, code) = await Presenter.PostChat(request.Data);
                    // A null stream is replaced by Stream.Null, so the loop ends at once and only
                    // the end-of-stream message is sent.
                    using (var reader = new StreamReader(stream ?? Stream.Null))
                    {
                        string line;
                        // Reading stops at the end of the stream or as soon as the socket reports
                        // a disconnect.
                        while ((line = reader.ReadLine()) != null && !socket.IsDisconnected)
                        {
                            // Only server-sent-event data lines are forwarded and all other lines
                            // are dropped. CRLF is added back because ReadLine strips the line
                            // ending.
                            if (line.StartsWith("data:"))
                            {
                                var llmData = line + "\r\n";
                                socket.Send(new ChatPayload() { Message = llmData, EndOfStream = false }, Status.Success);
                            }
                        }
                        // Sent after the loop even if the socket disconnected. EndOfStream lets
                        // the client stop listening.
                        socket.Send(new ChatPayload() { Message = "\r\n", EndOfStream = true }, Status.Success);
                    }
                }
                finally
                {
                    // Released in finally so that an exception from PostChat or Send does not
                    // block later chats.
                    semaphore.Release();
                }
            });
            return request.Response(new ChatR() { SocketId = socket.SocketId });
        }

        [ViewRoute("professor/models", AuthorizationLevel.Dynamic, AuthorizationLevel.Dynamic)]
        public Response GetModels(Request<GetChatModels> request)
        {

            try
            {
                // This is fire-and-forget: the presenter call and the socket report run on the
                // thread pool, and the route returns Empty immediately.
                Task.Run(() =>
                {
                    IEnumerable<ChatModel> models = null;
                    models = Presenter.GetChatModels();
                    // Indexing ProfessorSockets throws if no professor socket exists for this
                    // book's VersionId. That faults the task and reaches the OnlyOnFaulted logging
                    // continuation, not the catch below.
                    AuthorizedSession.ProfessorSockets[Book.VersionId].GetProgress().Report(new ProfessorComm()
                    {
                        CommType = ProfessorCommType.GetModels,
                        ProfessorPayload = new GetChatModelsR()
                        {
                            ChatModels = models
                        }
                    });
                }
                ).ContinueWith(task => Log.Error(task.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception e)
            {
                // This catches only failures in starting the task, because faults inside it are
                // logged by the continuation.
                Log.Error(e);
            }
            return request.Response(new Empty());

        }

        [ViewRoute("professor/titles", AuthorizationLevel.Dynamic, AuthorizationLevel.Dynamic)]
        public Response GetTitles(Request<GetChatTitles> request)
        {

            try
            {
                // Follows the same fire-and-forget pattern as GetModels, but reports chat titles
                // with CommType GetTitles.
                Task.Run(() =>
                {
                    IEnumerable<ChatTitle> titles = null;
                    titles = Presenter.GetChatTitles();
                    AuthorizedSession.ProfessorSockets[Book.VersionId].GetProgress().Report(new ProfessorComm()
                    {
                        CommType = ProfessorCommType.GetTitles,
                        ProfessorPayload = new GetChatTitlesR()
                        {
                            ChatTitles = titles
                        }
                    });
                }
                ).ContinueWith(task => Log.Error(task.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            return request.Response(new Empty());

        }


        [ViewRoute("professor/processBook", AuthorizationLevel.Dynamic, AuthorizationLevel.Dynamic)]
        public Response ProcessBook(Request<PostProcessBook> request)
        {
            try
            {
                Task.Run(() =>
                {
                    var status = StatusCode.None;
                    global::Common.Communication.IPostProcessBookR? processBookResult  = Presenter.ProcessBook(request.Data.VersionRef);
                    // A null result from the presenter is reported as InvalidInputParameter;
                    // otherwise the presenter's own status is forwarded.
                    if(processBookResult != null)
                    {
                        status = processBookResult.Status;
                    }
                    else
                    {
                        status = StatusCode.InvalidInputParameter;
                    }

                    AuthorizedSession.ProfessorSockets[Book.VersionId].GetProgress().Report(new ProfessorComm()
                    {
                        CommType = ProfessorCommType.ProcessResponse,
                        ProfessorPayload = new PostProcessBookR()
                        {
                            Status = status
                        }
                    });
                }
                ).ContinueWith(task => Log.Error(task.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            return request.Response(new Empty());

        }

        [ViewRoute("professor/getTitleProcessingState", AuthorizationLevel.Dynamic, AuthorizationLevel.Dynamic)]
        public Response GetTitleProcessingState(Request<GetChatTitleProcessingState> request)
        {
            try
            {
                Task.Run(() =>
                {
                    ProfessorProcessingState titleProcessingState = Presenter.GetChatTitleProcessingState(request.Data.VersionRef);

                    // The socket is chosen by the handler's Book.VersionId. The request's
                    // VersionRef is echoed in the payload so the client can tell which title the
                    // state belongs to.
                    AuthorizedSession.ProfessorSockets[Book.VersionId].GetProgress().Report(new ProfessorComm()
                    {
                        CommType = ProfessorCommType.GetTitleProcessingState,
                        ProfessorPayload = new GetChatTitleProcessingStateR()
                        {
                            ProfessorProcessingState = titleProcessingState,
                            VersionRef = request.Data.VersionRef
                        }
                    });
                }
                ).ContinueWith(task => Log.Error(task.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            return request.Response(new Empty());

        }

    }
}
