// Stand-in for the publisher's server: the AI "professor" chat, without any model. A version is "prepared"
// (PostProcessBook: processing, then processed); a question is answered with the book's own sentences that
// share the most words with it (BookFiles.Answer), streamed as text/event-stream lines
// `data: {"content":"..."}` and a last `data: [DONE]`.
using System.Net;
using System.Text;
using System.Text.Json;
using Common.Utility;
using Communication.DTO;

namespace PublisherServer
{
    public static class Professor
    {
        public const string ModelId = "book-text";
        static readonly JsonSerializerOptions Relaxed = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public static readonly Guid ModelGuid = new("6b6f6f62-2d74-6578-742d-6d6f64656c31");

        public static void Prepare(Store store, VersionRec version)
        {
            version.ProfessorState = ProfessorProcessingState.Processing;
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                lock (store.Sync)
                {
                    // Preparing is reading the text: a version whose text cannot be read fails.
                    try
                    {
                        version.ProfessorState = BookFiles.Chapters(store, version).Count > 0 ? ProfessorProcessingState.Processed : ProfessorProcessingState.FAILED;
                    }
                    catch (IOException)
                    {
                        version.ProfessorState = ProfessorProcessingState.FAILED;
                    }
                    store.Save();
                }
            });
        }

        /// <summary>Answers one PostChatRequest as a streamed reply.</summary>
        public static async Task Stream(Store store, PostChatRequest request, HttpListenerResponse response)
        {
            var chat = request?.ChatRequest;
            VersionRec version = null;
            if (chat?.Title != null && Guid.TryParse(chat.Title.VersionId, out var versionRef))
                lock (store.Sync)
                    version = store.Version(versionRef).version;
            if (version == null)
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }

            var question = chat.Messages?.LastOrDefault(m => string.Equals(m.Role, "user", StringComparison.OrdinalIgnoreCase))?.Content
                           ?? chat.Messages?.LastOrDefault()?.Content ?? chat.Prompt ?? "";
            string answer;
            lock (store.Sync)
                answer = version.ProfessorState == ProfessorProcessingState.Processed
                    ? BookFiles.Answer(store, version, question)
                    : "This book has not been prepared for questions yet.";
            if (chat.MaxTokens > 0)
            {
                var words = answer.Split(' ');
                if (words.Length > chat.MaxTokens)
                    answer = string.Join(' ', words.Take(chat.MaxTokens));
            }

            response.StatusCode = 200;
            response.ContentType = "text/event-stream";
            response.SendChunked = true;
            response.Headers["Cache-Control"] = "no-cache";
            var output = response.OutputStream;
            var pieces = answer.Split(' ');
            for (int i = 0; i < pieces.Length; i += 4)
            {
                var part = string.Join(' ', pieces.Skip(i).Take(4)) + (i + 4 < pieces.Length ? " " : "");
                var line = "data: " + JsonSerializer.Serialize(new { content = part }, Relaxed) + "\n\n";
                var bytes = Encoding.UTF8.GetBytes(line);
                await output.WriteAsync(bytes);
                await output.FlushAsync();
                await Task.Delay(20);
            }
            var done = Encoding.UTF8.GetBytes("data: [DONE]\n\n");
            await output.WriteAsync(done);
            response.Close();
        }
    }
}
