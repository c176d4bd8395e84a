/*
 * Empty request; the response returns a sequence of ChatModel entries, so no input is needed.
 */
using Common.Communication;
using RALROZA.Common;
using RALROZA.Model.Professor;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO.Professor
{
    public class GetChatModels { }

    public class GetChatModelsR 
    {
        public IEnumerable<ChatModel> ChatModels { get; set; }
    }
}
