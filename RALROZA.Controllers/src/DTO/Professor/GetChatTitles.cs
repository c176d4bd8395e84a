/*
 * Empty request; the response returns a sequence of ChatTitle entries, so no input is needed.
 */
using Common.Communication;
using RALROZA.Common;
using RALROZA.Model.Professor;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO.Professor
{
    public class GetChatTitles { }

    public class GetChatTitlesR 
    {
        public IEnumerable<ChatTitle> ChatTitles { get; set; }
    }
}
