/*
 * Request names a version by Guid; the response returns a VersionRef Guid with its
 * ProfessorProcessingState.
 */
using Common.Utility;
using System;

namespace RALROZA.Controllers.DTO.Professor
{
    public class GetChatTitleProcessingState 
    {
        public Guid VersionRef { get; set; }
    }

    public class GetChatTitleProcessingStateR
    {
        public Guid VersionRef { get; set; }

        public ProfessorProcessingState ProfessorProcessingState { get; set; }
    }
}
