using System.Collections.Generic;
using RALROZA.Common.Professor;

namespace RALROZA.Model
{
    /// <summary>
    /// An AI chat request as the page sends it over a socket: the model, the messages so far and the title.
    /// </summary>
    public interface ISocketChatRequest
    {
        ICogniAIModel Model { get; }

        IEnumerable<IChatMessage> Messages { get; }

        ICogniAITitle Title { get; }
    }
}
