/*
 * Chat request sends a prompt and a socket id; the response returns a socket id, and ChatPayload
 * holds message text with an EndOfStream flag.
 */
using Common.Utility;
using RALROZA.Common;
using RALROZA.Model.Professor;

namespace RALROZA.Controllers.DTO.Professor
{
    public class Chat
    {
        public string Prompt { get; set; }

        public string SocketId { get; set; }
    }

    public class ChatR
    {
        public string SocketId { get; set; }
    }

    public class ChatPayload
    {
        public string Message { get; set; }

        public bool EndOfStream { get; set; }
    }
}
