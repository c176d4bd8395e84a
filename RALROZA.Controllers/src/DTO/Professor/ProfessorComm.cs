/*
 * Message tagged by a ProfessorCommType, with an object payload that readers must cast.
 */
namespace RALROZA.Controllers.DTO.Professor
{
    public class ProfessorComm
    {
        public ProfessorCommType CommType { get; set; }

        public object ProfessorPayload { get; set; }
    }
}
